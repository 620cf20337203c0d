/*
 * Runs the procedure wizard for vaccinations on two horses as a user whose changes wait for the
 * upload. Saving with no horse chosen is refused, the saved horses leave the list, and the server
 * gets the two procedures only after Upload Changes Only.
 */
using System;
using System.Linq;
using Xunit;
using static AldeTro.Tests.Jobs.ProcedureEntryTests;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// One procedure of a batch-entry type for the chosen horses, queued for a Deferred-sync
    /// user until the upload.
    /// </summary>
    public class ProcedureWizardTests
    {
        [Fact]
        public void SavedHorsesLeaveTheListAndTheirProceduresAreUploaded()
        {
            Session.LogIn("vet", "river10");
            try
            {
                Do("tap Procedure Wizard");
                Do("choose Vaccinations");
                Assert.Contains("Please select a horse", Do("menu Save"));
                Do("choose OK");
                Do("tap River Star");
                Assert.Contains("ProceduresGenericActivity \"2 selected\"", Do("tap Harbour Lights"));
                Do("menu Save");
                var screen = Do("tap Flu vaccination");
                Assert.Contains("Toast: Procedures Saved", screen);
                Assert.Contains("Deep Water", screen);
                Assert.DoesNotContain("River Star", screen);
                Assert.DoesNotContain("Harbour Lights", screen);
                // Before the upload the server has no procedure 530, so the save stayed local.
                Assert.DoesNotContain(OnServer(), p => p.ProcedureID == 530);

                Assert.Contains("Upload Changes Only | 2 changes will be uploaded.", Do("back"));
                Do("tap Upload Changes Only");
                var uploaded = OnServer().Where(p => p.ProcedureID == 530).ToArray();
                // The uploaded rows are sorted by horse ID before the comparison, so the order the
                // server returns them in does not matter; each row must also be dated today and
                // performed by 152.
                Assert.Equal(new[] { 251, 254 }, uploaded.Select(p => p.HorseID).OrderBy(id => id));
                Assert.All(uploaded, p => Assert.Equal((DateTime.Today, 152), (p.ProcedureDate, p.PerformedByID)));
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
