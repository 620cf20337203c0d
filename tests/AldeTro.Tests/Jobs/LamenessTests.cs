/*
 * Tests a lameness scoring from save to delete, for one provider that writes to the Server at once
 * and one that queues, and tests the description builder directly. Day formats a date relative to
 * today the same way the list rows show it. ScoreLimbsAndSave drives the touch points and returns
 * the screen after Save. ServerHistory and ServerLamenesses call the web API with the current
 * Config, so they work only while a user is logged in. The tests take the procedure-history IDs
 * before a save and compare afterwards to find the new record. The theory builds Lameness rows by
 * hand and checks the text BuildDescription returns.
 */
using System;
using System.Linq;
using AldeTro.Models.Vetting;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// A lameness scoring from a horse's menu is saved through the procedure-history and
    /// lameness managers (straight to the Server in Immediate mode, through the queue in Deferred
    /// mode), listed with its maximum score, and deleted.
    /// </summary>
    public class LamenessTests
    {
        /// <summary>
        /// Uses the current culture's short date pattern, the form the expected row text is built
        /// in.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToShortDateString();

        /// <summary>
        /// Scores the four limbs (the 17th to 20th touch points; each scored one leaves the "-"
        /// points), the first with the given slider position, and saves.
        /// </summary>
        static string ScoreLimbsAndSave(int firstGrade)
        {
            // "-@17" means the 17th element showing "-". Scoring a point removes its "-", so the
            // next unscored limb moves up to be the 17th: after the first limb, the old 18th
            // becomes the 17th.
            var phone = TestDevice.Phone;
            phone.Execute("tap -@17");
            phone.Execute("type Grade " + firstGrade);
            phone.Execute("choose Ok");
            // The other three limbs are confirmed with Ok without a grade being typed.
            for (var i = 0; i < 3; i++)
            {
                phone.Execute("tap -@17");
                phone.Execute("choose Ok");
            }
            return phone.Execute("menu Save");
        }

        /// <summary>
        /// Reads the Server directly with the logged-in user's credentials, not through the
        /// screens.
        /// </summary>
        static ProcedureHistory[] ServerHistory(int horseID) =>
            App.Data.WebApi.GetProcedureHistoryForHorse(App.Data.Config.UserID, App.Data.Config.Password, horseID, App.ClientVersion);

        /// <summary>
        /// Fetches every lameness row for the user and keeps those of one procedure history,
        /// filtering on the client.
        /// </summary>
        static Lameness[] ServerLamenesses(int procedureHistoryID) =>
            App.Data.WebApi.GetLamenesses(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion)
                .Where(l => l.ProcedureHistoryID == procedureHistoryID).ToArray();

        [Fact]
        public void ImmediateScoringReachesTheServerIsListedAndDeleted()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                var phone = TestDevice.Phone;
                phone.Execute("tap Horses");
                phone.Execute("tap Silver Comet");
                var screen = phone.Execute("menu Lameness");
                Assert.Contains("== LamenessPage \"Silver Comet\" ==", screen);
                // Before the save, an incomplete check from two days ago is row #0.
                Assert.Contains("#0 " + Day(-2) + " | New lameness check - incomplete", screen);
                // These IDs let the test find the new record by difference after the save.
                var before = ServerHistory(201).Select(h => h.ProcedureHistoryID).ToHashSet();

                screen = ScoreLimbsAndSave(3);

                // The new scoring, dated today, takes row #0 above the older check.
                Assert.Contains("#0 " + Day(0) + " | Max score: 1.5 (Right Fore)", screen);
                // Single fails if the save made no new history or more than one.
                var saved = ServerHistory(201).Single(h => !before.Contains(h.ProcedureHistoryID));
                Assert.Equal(510, saved.ProcedureID);
                // Sorted so the check does not depend on the order the Server returns the rows in.
                Assert.Equal(new[] { "LeftFore", "LeftRear", "RightFore", "RightRear" },
                    ServerLamenesses(saved.ProcedureHistoryID).Select(l => l.Joint).OrderBy(j => j));

                // A saved scoring opens again with its averages on the touch points.
                screen = phone.Execute("tap #0");
                Assert.Contains("Button \"1.5\"", screen);
                // Cancel leaves the page without saving again.
                phone.Execute("menu Cancel");

                phone.Execute("hold #0");
                screen = phone.Execute("choose Delete");
                Assert.DoesNotContain("Max score", screen);
                // In this mode the delete reaches the Server at once, so the record is gone as
                // soon as the list updates.
                Assert.DoesNotContain(ServerHistory(201), h => h.ProcedureHistoryID == saved.ProcedureHistoryID);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void DeferredScoringWaitsInTheQueueUntilUploaded()
        {
            try
            {
                // This login's provider queues its changes, so the save below stays on the phone.
                Session.LogIn("vet", "river10");
                var phone = TestDevice.Phone;
                phone.Execute("tap Horses");
                phone.Execute("tap River Star");
                phone.Execute("menu Lameness");
                var before = ServerHistory(251).Select(h => h.ProcedureHistoryID).ToHashSet();

                var screen = ScoreLimbsAndSave(4);

                Assert.Contains("#0 " + Day(0) + " | Max score: 2 (Right Fore)", screen);
                // Nothing new is on the Server yet, because the scoring waits in the queue.
                Assert.DoesNotContain(ServerHistory(251), h => !before.Contains(h.ProcedureHistoryID));

                // Deleted again before the upload, so the Server ends with an expired scoring.
                phone.Execute("hold #0");
                phone.Execute("choose Delete");
                phone.Execute("back");
                phone.Execute("back");
                // The third back reaches the main menu, which shows the upload count.
                screen = phone.Execute("back");
                // Before the upload the menu must not report zero changes, because the queue still
                // holds the scoring.
                Assert.DoesNotContain("| 0 changes will be uploaded.", screen);
                screen = phone.Execute("tap Upload Changes Only");
                Assert.Contains("Upload Changes Only | 0 changes will be uploaded.", screen);

                // The deleted scoring still reaches the Server: it is uploaded marked as expired,
                // and its four limb rows are kept.
                var uploaded = App.Data.WebApi.GetProcedureHistory(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion)
                    .Single(h => h.HorseID == 251 && !before.Contains(h.ProcedureHistoryID) && h.ProcedureID == 524);
                Assert.True(uploaded.Expired);
                Assert.Equal(4, ServerLamenesses(uploaded.ProcedureHistoryID).Length);
            }
            finally
            {
                Session.LogOff();
            }
        }

        /// <summary>
        /// Reading row four as a worked example: carpus grade 3 averages 3 / 3 = 1, and LeftRear's
        /// limb grade is also 1, yet the expected text names Right Carpus. Row three leaves the
        /// right fore's other joints unscored, so that limb counts as incomplete.
        /// </summary>
        [Theory]
        [InlineData(new[] { "RightFore:1", "LeftFore:0", "RightRear:2.5", "LeftRear:0" }, "Max score: 2.5 (Right Rear)")]
        [InlineData(new[] { "RightFore:0", "LeftFore:0", "RightRear:0", "LeftRear:0" }, "No lameness found")]
        [InlineData(new[] { "RightCarpus:3", "LeftFore:0", "RightRear:0", "LeftRear:0" }, "New lameness check - incomplete")]
        [InlineData(new[] { "RightCarpus:3", "RightCannon:0", "RightForeFetlock:0", "RightForeHoof:0", "LeftFore:0", "RightRear:0", "LeftRear:1" }, "Max score: 1 (Right Carpus)")]
        [InlineData(new[] { "RightFore:", "LeftFore:0", "RightRear:0", "LeftRear:0" }, "Invalid lameness check - incomplete")]
        public void DescriptionCoversEveryLimbAndNamesTheHighestAverage(string[] readings, string expected)
        {
            // A joint's reading is graded g with flexion and effusion 0, so its average is g / 3;
            // a limb's is its grade.
            var lamenesses = readings.Select(r => r.Split(':')).Select(r =>
            {
                // An empty grade becomes null, which gives the "Invalid" case. The invariant
                // culture means "2.5" parses the same on any machine culture.
                var grade = r[1].Length == 0 ? (decimal?)null : decimal.Parse(r[1], System.Globalization.CultureInfo.InvariantCulture);
                // JointOrLimb.Parse decides the kind of reading: joints get flexion and effusion
                // 0, while limbs leave both null.
                var joint = JointOrLimb.Parse(r[0]) is Joint;
                return new Lameness { Joint = r[0], Grade = grade, Flexion = joint ? 0 : (decimal?)null, Effusion = joint ? 0 : (decimal?)null };
            }).ToArray();

            // An empty ProcedureHistory is enough here, since only the lamenesses feed the
            // description.
            var description = LamenessModel.BuildDescription(new Composites.LamenessPackaged { ProcedureHistory = new ProcedureHistory(), Lamenesses = lamenesses });

            Assert.Equal(expected, description);
        }
    }
}
