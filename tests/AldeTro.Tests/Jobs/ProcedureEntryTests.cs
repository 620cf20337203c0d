/*
 * Drives the phone app with text commands to enter procedures, and checks each step against the
 * screen text and against the pending procedures the Server returns for the logged-in user. The
 * first test saves one procedure for two horses as an Immediate-sync user, then edits, copies and
 * deletes it, and sees each change on the Server straight after the Save. Along the way it checks
 * the refusals for a missing horse, a missing procedure and a serve for a mare in foal, then logs
 * in again as another user to check a cleared date. The second test shows a Deferred-sync save
 * staying off the Server until the upload. Each test logs in with Session.LogIn and logs off in a
 * finally block, so the shared app is left logged off even after a failed assertion.
 */
using System;
using System.Linq;
using Xunit;
using AldeTro.Tests.Host;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// A procedure entered, edited, copied and deleted, reaching the Server at once for an
    /// Immediate-sync user and with the sync job for a Deferred-sync user.
    /// </summary>
    public class ProcedureEntryTests
    {
        /// <summary>
        /// Runs one Phone command and returns the screen after it.
        /// </summary>
        internal static string Do(string command) => TestDevice.Phone.Execute(command);

        /// <summary>
        /// The user's pending procedures as the Server holds them.
        /// </summary>
        internal static ProcedurePending[] OnServer() =>
            App.Data.WebApi.GetProceduresPending(App.Data.Config.UserID, App.Data.Config.Password, App.Data.WebApi.ClientVersion, 0, false);

        [Fact]
        public void ImmediateSaveEditCopyAndDeleteReachTheServer()
        {
            // A six-character suffix from the Guid's 32 hex digits makes the comment unique. The
            // Server queries below can then filter on it and ignore rows left by earlier runs.
            var note = "Bute " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Three days back, so the picked date differs from the default and the date checks
            // prove that the picker took effect.
            var day = DateTime.Today.AddDays(-3);
            Session.LogIn("jane", "grange20");
            try
            {
                Do("tap Entry");
                // Save is checked before anything is chosen: the horse is the first thing it asks
                // for.
                Assert.Contains("Toast: You need to select a horse/client before you press 'Save'", Do("menu Save"));
                Do("tap Date");
                Do("type datePicker " + day.ToString("yyyy-MM-dd"));
                Do("choose OK");
                // #1 is the entry row the horse choice goes into, as the "#1 2 selected" check
                // below shows.
                Do("tap #1");
                Do("menu Filter");
                Do("choose Sex");
                // Filtering on Gelding must keep Kingsford and hide Autumn Rose.
                var screen = Do("choose Gelding");
                Assert.Contains("Kingsford", screen);
                Assert.DoesNotContain("Autumn Rose", screen);
                Do("menu Filter");
                // Reset brings the full list back before the multiselect, so both horses can be
                // tapped.
                Do("choose Reset");
                Do("menu Multiselect");
                Do("tap Kingsford");
                Do("tap Silver Comet");
                Assert.Contains("#1 2 selected", Do("menu Ok"));
                // With horses chosen, Save now stops at the missing procedure.
                Assert.Contains("Toast: You need to select a procedure before you press 'Save'", Do("menu Save"));
                Do("tap #3");
                Do("tap Veterinary");
                Do("tap Phenylbutazone 5 days");
                Do("tap Qty");
                // The one quantity applies to every selected horse and is checked below as 2m on
                // each row.
                Do("type Input 2");
                Do("choose OK");
                Do("tap Comments");
                Do("type Comments " + note);
                Do("choose OK");
                Assert.Contains("Toast: Saved!", Do("menu Save"));

                // The unique note picks out this run's rows from all of the user's pending
                // procedures.
                var saved = OnServer().Where(p => p.Comments == note).ToArray();
                // Two selected horses must give two rows. The IDs are sorted so that the check
                // does not depend on the Server's order.
                Assert.Equal(new[] { 201, 206 }, saved.Select(p => p.HorseID).OrderBy(id => id));
                // The tuple puts procedure, quantity and day into one comparison;
                // ProcedureDate.Date drops any time of day.
                Assert.All(saved, p => Assert.Equal((502, 2m, day), (p.ProcedureID, p.Qty, p.ProcedureDate.Date)));

                Do("back");
                Do("tap Horses");
                Do("tap Kingsford");
                // A list row reads "Qty x Procedure | Comments", for example "2 x Phenylbutazone 5
                // days | Bute 1a2b3c".
                Assert.Contains("2 x Phenylbutazone 5 days | " + note, Do("tap Procedures"));
                Do("hold 2 x Phenylbutazone 5 days");
                Do("choose Edit");
                Do("tap Qty");
                Do("type Input 3");
                Do("choose OK");
                Assert.Contains("3 x Phenylbutazone 5 days | " + note, Do("menu Save"));
                // Single fails if the edit added a row instead of updating it, and it checks only
                // the horse opened here.
                Assert.Equal(3m, OnServer().Single(p => p.Comments == note && p.HorseID == 206).Qty);

                Do("hold 3 x Phenylbutazone 5 days");
                Do("choose Copy");
                Do("tap Date");
                // The copy gets the next day, so its date tells it apart from the row it was
                // copied from.
                Do("type datePicker " + day.AddDays(1).ToString("yyyy-MM-dd"));
                Do("choose OK");
                Do("tap Comments");
                Do("type Comments " + note + " copy");
                Do("choose OK");
                Assert.Contains("Toast: Saved!", Do("menu Save"));
                Assert.Contains("3 x Phenylbutazone 5 days | " + note + " copy", Do("back"));
                var copy = OnServer().Single(p => p.Comments == note + " copy");
                // The copy keeps the horse it came from and takes the newly picked date.
                Assert.Equal((206, day.AddDays(1)), (copy.HorseID, copy.ProcedureDate.Date));

                Do("hold " + note + " copy");
                // Delete takes the row off the screen. The Server keeps the row, found again by
                // its ProcedurePendingID, but flags it Expired.
                Assert.DoesNotContain(note + " copy", Do("choose Delete"));
                Assert.True(OnServer().Single(p => p.ProcedurePendingID == copy.ProcedurePendingID).Expired);

                // Added from the horse, the horse is cleared by the save, so a second Save is refused.
                Do("menu Add procedure");
                Do("tap #3");
                Do("tap Veterinary");
                Do("tap Phenylbutazone 5 days");
                Do("tap Comments");
                Do("type Comments " + note + " again");
                Do("choose OK");
                Assert.Contains("Toast: Saved!", Do("menu Save"));
                Assert.Contains("Toast: You need to select a horse/client before you press 'Save'", Do("menu Save"));
                // Single shows that the refused second Save added no further row.
                Assert.Single(OnServer(), p => p.Comments == note + " again");
                Do("back");

                // A serve is refused for a mare already in foal.
                Do("back");
                Do("back");
                Do("tap Entry");
                Do("tap #1");
                Do("tap Autumn Rose");
                Do("tap #3");
                Do("tap Breeding");
                Do("tap Served");
                Assert.Contains("Toast: This Mare (Autumn Rose) is already recorded as being pregnant for season 2025.", Do("menu Save"));

                // For provider 452 a bleeder's days to clear give its cleared date.
                Session.LogIn("coast", "coast602");
                Do("tap Entry");
                Do("tap #1");
                Do("tap Sea Breeze");
                Do("tap Select");
                // The expected date is today plus 90 days, printed with ToShortDateString in the
                // current culture to match how the screen prints it.
                Assert.Contains("Date Cleared | " + DateTime.Today.AddDays(90).ToShortDateString(), Do("tap Bleeder - first"));
            }
            finally
            {
                // Logging off in finally leaves the app on the login page for the next test even
                // when an assertion fails.
                Session.LogOff();
            }
        }

        [Fact]
        public void DeferredSaveIsQueuedUntilTheUpload()
        {
            var note = "Scope " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Session.LogIn("vet", "river10");
            try
            {
                Do("tap Entry");
                Do("tap #1");
                Do("tap River Star");
                Do("tap #3");
                Do("tap Veterinary");
                Do("tap Scope - clear");
                Do("tap Comments");
                Do("type Comments " + note);
                Do("choose OK");
                Assert.Contains("Toast: Saved!", Do("menu Save"));
                // The Save succeeds on the device, yet the Server has no row: the change is only
                // queued.
                Assert.DoesNotContain(OnServer(), p => p.Comments == note);

                // Back leads to the sync screen, whose count shows the one queued change.
                Assert.Contains("Upload Changes Only | 1 changes will be uploaded.", Do("back"));
                // The upload drains the queue to 0, and the row must now be on the Server.
                Assert.Contains("Upload Changes Only | 0 changes will be uploaded.", Do("tap Upload Changes Only"));
                var uploaded = OnServer().Single(p => p.Comments == note);
                // No date was picked, so the entry carries today's date.
                Assert.Equal((251, 526, DateTime.Today), (uploaded.HorseID, uploaded.ProcedureID, uploaded.ProcedureDate.Date));
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
