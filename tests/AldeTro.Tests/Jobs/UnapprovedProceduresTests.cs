/*
 * Drives the running app through text commands passed to Do, whose returned string is the rendered
 * screen, to check the Unapproved Procedures list. Each test logs in through Session and works
 * through the screens. In finally it resets the settings it changed, on the main thread, and logs
 * off, so later tests start unfiltered. The first test covers date grouping, tap and long-press
 * actions, and the practitioner and business filters; the second covers the trainer filter.
 * OnServer, imported statically, reads server rows so the test can confirm that a delete marks a
 * row Expired.
 */
using System;
using System.Linq;
using AndroidHost;
using Xunit;
using static AldeTro.Tests.Jobs.ProcedureEntryTests;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The unapproved procedures, by date and filtered by the practitioner, business and
    /// trainer settings, with the long-press actions.
    /// </summary>
    public class UnapprovedProceduresTests
    {
        [Fact]
        public void PendingItemsByDateFilteredAndActedOn()
        {
            // A random six-character suffix makes the copy's comment unique, so the later Single
            // lookup on the server matches only this run's row.
            var note = "Copy " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Session.LogIn("jane", "grange20");
            try
            {
                var screen = Do("tap Unapproved Procedures");
                // The index of each date header sets the bounds for grouping: items after today's
                // header and before yesterday's belong to today.
                var today = screen.IndexOf("-- " + DateTime.Today.ToShortDateString() + " --");
                var yesterday = screen.IndexOf("-- " + DateTime.Today.AddDays(-1).ToShortDateString() + " --");
                // Bella Notte lies between the two headers, so it is listed under today; Silver
                // Comet comes after yesterday's header, so it falls under an earlier date.
                Assert.InRange(screen.IndexOf("Bella Notte | 1 x Trim"), today, yesterday);
                Assert.True(screen.IndexOf("Silver Comet | 1 x Weigh") > yesterday);
                // Another business's item.
                Assert.DoesNotContain("Autumn Rose", screen);

                // A plain tap opens the procedure for editing, while a long press (hold) opens the
                // action menu used below.
                Assert.Contains("ProcedureAddActivity", Do("tap Bella Notte"));
                Do("back");
                Do("hold Bella Notte");
                Assert.Contains("HorseTabActivity \"Bella Notte\"", Do("choose View horse"));
                Do("back");
                Do("hold Silver Comet");
                // Copy opens a new entry prefilled from Silver Comet's item; the unique note on
                // Comments tells the saved copy apart from the source.
                Do("choose Copy");
                Do("tap Comments");
                Do("type Comments " + note);
                Do("choose OK");
                Assert.Contains("Toast: Saved!", Do("menu Save"));
                Assert.Contains("Silver Comet | 1 x Weigh - " + note, Do("back"));
                Do("hold 1 x Weigh - " + note);
                // Delete removes the item from the list, but the server row is kept and flagged
                // Expired, as the next line checks.
                Assert.DoesNotContain(note, Do("choose Delete"));
                Assert.True(OnServer().Single(p => p.Comments == note).Expired);

                Do("back");
                Do("tap Practitioner");
                Do("choose Dr Sarah Lee");
                // List rows are prefixed "#0", "#1" and so on, so no "#0" means this practitioner
                // has no unapproved items.
                Assert.DoesNotContain("#0", Do("tap Unapproved Procedures"));
                Do("back");
                Do("tap Business");
                Do("choose Grange Veterinary Services");
                screen = Do("tap Unapproved Procedures");
                Assert.Contains("#0 Autumn Rose | 1 x Pregnancy test - 28-day scan", screen);
                // With this business chosen, Autumn Rose is the first and only row.
                Assert.DoesNotContain("#1", screen);
            }
            finally
            {
                // One chained assignment sets both IDs to 0 on the app's main thread, which clears
                // the filters the test chose.
                MainThread.Invoke(() => App.Settings.PractitionerID = App.Settings.BusinessID = 0);
                Session.LogOff();
            }
        }

        [Fact]
        public void TheTrainerFilterKeepsThatTrainersHorses()
        {
            Session.LogIn("vet", "river10");
            try
            {
                // With no trainer chosen, Quiet Achiever is listed. Choosing Kate Morgan hides it,
                // and choosing Sam Price shows it again.
                Assert.Contains("#0 Quiet Achiever | 1 x Scope - clear", Do("tap Unapproved Procedures"));
                Do("back");
                Do("tap Trainer Filter");
                Do("choose Kate Morgan");
                Assert.DoesNotContain("Quiet Achiever", Do("tap Unapproved Procedures"));
                Do("back");
                Do("tap Trainer Filter");
                Do("choose Sam Price");
                Assert.Contains("#0 Quiet Achiever | 1 x Scope - clear", Do("tap Unapproved Procedures"));
            }
            finally
            {
                // Setting TrainerID back to 0 removes the trainer filter for later tests.
                MainThread.Invoke(() => App.Settings.TrainerID = 0);
                Session.LogOff();
            }
        }
    }
}
