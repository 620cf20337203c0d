/*
 * Records trackwork on the work entry page. Tapping a procedure-type button saves a pending
 * procedure for the runner's nomination, and Clear removes it. The first test reaches the page
 * from a meeting runner and follows its racing entry to the field. The second test builds the page
 * on the UI thread with two horses, steps between them with Next and Prev, and copies work from
 * the last 14 days to today. Both tests end by uploading from the main menu and expecting zero
 * changes, so cleared work must leave nothing to upload.
 */
using System;
using System.Globalization;
using System.Linq;
using AldeTro.Tests.Host;
using AldeTro.UI.Forms;
using AldeTro.UI.Forms.Pages;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The work entry page of a runner records work with the procedure-type buttons, clears
    /// it, copies past work and opens the race field of a racing entry; Prev and Next move between
    /// the page's horses.
    /// </summary>
    public class TrackworkTests
    {
        /// <summary>
        /// Checks that the screen is the main menu, then that Upload Changes Only reports zero
        /// changes; any pending item left behind by the test would make that count non-zero.
        /// </summary>
        static void UploadFromMainMenu(string screen)
        {
            Assert.Contains("== MainMenuActivity ", screen);
            screen = TestDevice.Phone.Execute("tap Upload Changes Only");
            Assert.Contains("Upload Changes Only | 0 changes will be uploaded.", screen);
        }

        [Fact]
        public void RunnerWorkIsRecordedClearedAndItsEntryOpensTheField()
        {
            try
            {
                Session.LogIn("vet", "river10");
                var phone = TestDevice.Phone;
                phone.Execute("tap Meetings");
                phone.Execute("tap Rosehill - Metropolitan");
                var screen = phone.Execute("tap #1");
                Assert.Contains("== TrackworkEntryPage \"Quiet Achiever\" ==", screen);
                // Row #1 under the race header is empty before any work is entered, and row #2
                // holds the procedure-type buttons.
                Assert.Contains("-- R6 #1 --\n    #1 \n    -- Trackwork --\n    #2 Button \"Fast work 800m\" | Button \"Slow work\"", screen);

                screen = phone.Execute("tap #2 Fast work 800m");
                Assert.Contains("-- R6 #1 --\n    #1 Button \"Fast work 800m\"\n", screen);
                // The tap writes straight to the local pending table: procedure 527 for horse 252
                // on nomination 2103, not expired.
                Assert.Contains(App.Data.TalrotoSql.ProceduresPending, pp => pp.HorseID == 252 && pp.ProcedureID == 527 && pp.NominationID == 2103 && !pp.Expired);

                phone.Execute("hold #1");
                screen = phone.Execute("choose Clear");
                Assert.Contains("-- R6 #1 --\n    #1 \n", screen);

                // The label is formatted in the invariant culture from the date three days ahead,
                // so the day and month names match the row on any machine culture.
                var entry = DateTime.Today.AddDays(3).ToString("ddd d MMM yyyy", CultureInfo.InvariantCulture) + " Rosehill";
                screen = phone.Execute("tap #0 " + entry);
                Assert.Contains("== RunnersFieldsListActivity \"Fields\" ==", screen);
                Assert.Contains("\"R6 Fillies and Mares Maiden - Rosehill ", screen);
                Assert.Contains("#0 1. Quiet Achiever | Trainer: Sam Price", screen);

                phone.Execute("back");
                phone.Execute("back");
                phone.Execute("back");
                // Four backs leave the field, the work page, the meeting and the meetings list,
                // which ends on the main menu.
                UploadFromMainMenu(phone.Execute("back"));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void PrevAndNextMoveBetweenHorsesAndPastWorkIsCopiedToTheDay()
        {
            try
            {
                Session.LogIn("vet", "river10");
                var phone = TestDevice.Phone;
                // Nothing in the app opens the page on several horses without a nomination; the
                // test opens it as the meeting page does.
                MainThread.Invoke(() =>
                {
                    // This must run on the main thread because it creates UI. The page gets the
                    // batch-entry procedure types, both horses, the first horse as the one shown,
                    // and today's date.
                    var types = App.Data.TalrotoSql.ProcedureTypes.Where(pt => pt.BatchEntry).ToArray();
                    var horses = new[] { App.Data.TalrotoSql.Horses.Find(252), App.Data.TalrotoSql.Horses.Find(251) };
                    FormsUtil.StartActivity(AldeTroApplication.TopLevelActivity,
                        new Xamarin.Forms.NavigationPage(new TrackworkEntryPage(types, horses, horses[0], DateTime.Today)));
                });
                var screen = phone.Execute("show");
                Assert.Contains("#0 Label \"Quiet Achiever\\nCapitalist / Silent Type", screen);

                screen = phone.Execute("menu Next");
                Assert.StartsWith("== TrackworkEntryPage \"River Star\"", screen);
                Assert.Contains("#0 Label \"River Star\\nPierro / Star River", screen);
                var past = DateTime.Today.AddDays(-2);
                // The past-work label is the first three letters of the day name plus "dd MMM" for
                // the day two days back, which holds this horse's fast work.
                Assert.Contains("-- Last 14 days --\n    #4 Label \"" + past.DayOfWeek.ToString().Substring(0, 3) + " " + past.ToString("dd MMM") + "\" | Label \"Fast work 800m", screen);

                phone.Execute("tap #4");
                screen = phone.Execute("choose Copy all");
                // Copy all places that past work on today's scheduled-work row.
                Assert.Contains("-- Scheduled work, " + DateTime.Today.DayOfWeek + ", " + DateTime.Today.ToShortDateString() + " --\n    #1 Button \"Fast work 800m", screen);

                phone.Execute("hold #1");
                screen = phone.Execute("choose Clear");
                Assert.Contains("--\n    #1 \n", screen);

                screen = phone.Execute("menu Prev");
                Assert.Contains("#0 Label \"Quiet Achiever\\n", screen);

                // One back returns to the main menu, and the cleared copy leaves nothing to
                // upload.
                UploadFromMainMenu(phone.Execute("back"));
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
