using System;
using System.Linq;
using AldeTro.Models.Vetting;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The race-day vet check. Meetings of the last six months at acceptances or later; their
    /// runners on the All, Fit, Unfit, ToDo and Check tabs; the Fit button and an unfit procedure
    /// added from a runner's context actions save procedure items for the runner's nomination.
    /// </summary>
    public class MeetingsTests
    {
        static ProcedurePending[] ServerPending() =>
            App.Data.WebApi.GetProceduresPending(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion, 0, false);

        [Fact]
        public void FitAndUnfitRunnersMoveBetweenTheTabsAndReachTheServer()
        {
            try
            {
                Session.LogIn("vet", "river10");
                var phone = TestDevice.Phone;
                var screen = phone.Execute("tap Meetings");
                Assert.Contains("#0 Rosehill - Metropolitan | Acceptances (Rosehill)", screen);
                Assert.Contains("#1 Kembla Grange - Provincial | Results (Kembla Grange)", screen);
                Assert.DoesNotContain("Caulfield", screen);

                phone.Execute("tap Kembla Grange - Provincial");
                Assert.Contains("River Star (#5)", phone.Execute("tap Check"));
                phone.Execute("back");

                screen = phone.Execute("tap Rosehill - Metropolitan");
                Assert.Contains("Tabs: [All] | Fit | Unfit | ToDo | Check", screen);
                Assert.Contains("#0 Label \"Deep Water (#7)\" | Label \"Race 4\" | Button \"Unfit\" | Button \"Fit\"", screen);

                phone.Execute("tap #0 Fit");
                screen = phone.Execute("tap Fit");
                Assert.Contains("Deep Water (#7)", screen);
                Assert.DoesNotContain("Quiet Achiever", screen);
                screen = phone.Execute("tap ToDo");
                Assert.Contains("#0 Label \"Quiet Achiever (#1)\"", screen);
                Assert.DoesNotContain("Deep Water", screen);

                // Add Procedure opens the procedure screen on the runner and its nomination.
                phone.Execute("hold #0");
                screen = phone.Execute("choose Add Procedure");
                Assert.Contains("#1 Quiet Achiever", screen);
                phone.Execute("tap #3");
                phone.Execute("tap Veterinary");
                phone.Execute("tap Unfit to race");
                phone.Execute("menu Save");
                phone.Execute("back");
                screen = phone.Execute("tap Unfit");
                Assert.Contains("#0 Label \"Quiet Achiever (#1)\"", screen);

                // Fit on an unfit runner removes its unfit procedures once confirmed.
                phone.Execute("tap #0 Fit");
                phone.Execute("choose Yes");
                phone.Execute("tap All");
                Assert.DoesNotContain("Quiet Achiever", phone.Execute("tap Unfit"));
                screen = phone.Execute("tap Fit");
                Assert.Contains("#1 Label \"Quiet Achiever (#1)\"", screen);

                // Both off again: the Server ends with expired items only.
                phone.Execute("tap #0 Fit");
                phone.Execute("tap #1 Fit");
                phone.Execute("tap All");
                phone.Execute("hold #2");
                screen = phone.Execute("choose View Horse");
                Assert.Contains("== HorseTabActivity \"River Star\" ==", screen);

                phone.Execute("back");
                phone.Execute("back");
                phone.Execute("back");
                screen = phone.Execute("tap Upload Changes Only");
                Assert.Contains("Upload Changes Only | 0 changes will be uploaded.", screen);
                var pending = ServerPending();
                Assert.Contains(pending, p => p.ProcedureID == 521 && p.HorseID == 253 && p.NominationID == 2102 && p.Expired);
                Assert.Contains(pending, p => p.ProcedureID == 522 && p.HorseID == 252 && p.NominationID == 2103 && p.Expired);
                Assert.Contains(pending, p => p.ProcedureID == 521 && p.HorseID == 252 && p.NominationID == 2103 && p.Expired);

                // Provider 452's race-club flags show right after log-in.
                Session.LogOff();
                Session.LogIn("coast", "coast602");
                phone.Execute("tap Meetings");
                Assert.Contains("Needs barrier trial", phone.Execute("tap #0"));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void ApprovedProcedureLocksItsToggle()
        {
            try
            {
                Session.LogIn("vet", "river10");
                // River Star's check after race at Kembla Grange is in the procedure history.
                var history = App.Data.TalrotoSql.ProcedureHistory.Where(ph => ph.NominationID != 0).ToArray();
                var check = VetCheck.ForNomination(251, 2201, history).CheckAfterRaceToggle;
                var fit = VetCheck.ForNomination(251, 2201, history).FitToRaceToggle;

                Assert.True(check.Value);
                Assert.False(check.Editable);
                Assert.False(check.TrySetValue(false));
                Assert.True(check.Value);
                Assert.False(fit.Value);
                Assert.True(fit.Editable);
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
