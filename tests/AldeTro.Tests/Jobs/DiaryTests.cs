/*
 * Walks the diary as the vet user, first opening a day twelve days back and stepping a day forward
 * and back. On a day two days ahead, it copies a procedure, edits it and deletes it, checking the
 * month's unapproved count after each change. A random note marks the new item so it can be told
 * apart from others. The item must be absent on the server until Upload Changes Only is tapped;
 * afterwards it is there for horse 252, with quantity 2, marked expired. Do and OnServer come from
 * ProcedureEntryTests through a static using.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static AldeTro.Tests.Jobs.ProcedureEntryTests;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The month's counts, a day's procedures, the days either side, and a pending item
    /// edited and deleted from the day, queued for a Deferred-sync user until the upload.
    /// </summary>
    public class DiaryTests
    {
        /// <summary>
        /// Reads the number in the TextView with the given id. For example, a line containing
        /// totalCountText TextView "7" gives 7. If the id is absent, the group value is empty and
        /// int.Parse throws.
        /// </summary>
        static int Count(string screen, string id) => int.Parse(Regex.Match(screen, id + " TextView \"(\\d+)\"").Groups[1].Value);

        /// <summary>
        /// Builds the day screen's title from the short date and the weekday name, both in the
        /// current culture.
        /// </summary>
        static string Title(DateTime day) => "DiaryDayActivity \"" + day.ToShortDateString() + " (" + day.DayOfWeek + ")\"";

        [Fact]
        public void DaysShowTheirProceduresAndPendingItemsAreEditedAndDeleted()
        {
            var note = "Diary " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var past = DateTime.Today.AddDays(-12);
            var pending = DateTime.Today.AddDays(2);
            Session.LogIn("vet", "river10");
            try
            {
                Do("tap Diary");
                Do("type calendar " + past.ToString("yyyy-MM-dd"));
                var screen = Do("menu Show day");
                Assert.Contains(Title(past), screen);
                Assert.Contains("-- Procedures --", screen);
                Assert.Contains("River Star | Scope - clear", screen);
                Assert.Contains(Title(past.AddDays(1)), Do("menu Next day"));
                Assert.Contains("River Star | Scope - clear", Do("menu Previous day"));
                Do("back");

                screen = Do("type calendar " + pending.ToString("yyyy-MM-dd"));
                var unapproved = Count(screen, "unapprovedCountText");
                // The month's total is the approved procedures plus the unapproved items.
                Assert.Equal(unapproved + Count(screen, "proceduresCountText"), Count(screen, "totalCountText"));
                Assert.Contains("Quiet Achiever | Scope - clear", Do("menu Show day"));
                Do("hold Quiet Achiever");
                Do("choose Copy");
                Do("tap Comments");
                Do("type Comments " + note);
                Do("choose OK");
                Assert.Contains("Toast: Saved!", Do("menu Save"));
                Do("back");
                // Two backs leave the day and return to the month, whose unapproved count has
                // gained the copy.
                Assert.Equal(unapproved + 1, Count(Do("back"), "unapprovedCountText"));

                Do("menu Show day");
                Do("tap Scope - clear " + note);
                Do("tap Qty");
                Do("type Input 2");
                Do("choose OK");
                Do("menu Save");
                // The edited item is checked after leaving the day and returning to it, not on the
                // screen where it was saved.
                Do("menu Next day");
                Assert.Contains("Quiet Achiever | 2 x Scope - clear " + note, Do("menu Previous day"));
                Do("hold 2 x Scope - clear " + note);
                Do("choose Delete");
                Assert.DoesNotContain(note, Do("choose Yes"));
                Assert.Equal(unapproved, Count(Do("back"), "unapprovedCountText"));

                Assert.DoesNotContain(OnServer(), p => p.Comments == note);
                Do("back");
                Do("tap Upload Changes Only");
                var uploaded = OnServer().Single(p => p.Comments == note);
                // The deleted pending item still reaches the server at the upload, as a row with
                // Expired set and the edited quantity.
                Assert.Equal((252, 2m, true), (uploaded.HorseID, uploaded.Qty, uploaded.Expired));
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
