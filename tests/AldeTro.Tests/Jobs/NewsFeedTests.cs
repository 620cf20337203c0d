/*
 * Drives the news feed on the shared test phone: it checks that three seeded events appear in a
 * fixed order, opens a race result and a photo from the feed, then inserts a note through the web
 * API and expects it only after the menu's Refresh. The finally block expires that note again, so
 * the server data stays as seeded for later tests.
 */
using System;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The stable news feed of the user's horses, newest first, refreshed from the menu; a
    /// race event opens its field and a photo event its picture.
    /// </summary>
    public class NewsFeedTests
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        [Fact]
        public void StableNewsListsTheHorsesEventsByDateAndOpensRacesAndPhotos()
        {
            // Declared outside the try so the finally block can tell whether the insert ran; if a
            // step before it fails, the note stays null and nothing is expired.
            Note note = null;
            try
            {
                Session.LogIn("jane", "grange20");
                var screen = Do("tap Stable News");
                Assert.StartsWith("== NewsFeedActivity \"News Feed\"", screen);
                var entry = screen.IndexOf("#0 Silver Comet / Entries | R5 Highway Handicap 1400m - Randwick", StringComparison.Ordinal);
                var result = screen.IndexOf("Kingsford / Results | 5th @ R3 Maiden Plate 1200m - Scone", StringComparison.Ordinal);
                var scan = screen.IndexOf("Autumn Rose / Note | Scan / In foal to Midnight Express.", StringComparison.Ordinal);
                // IndexOf returns -1 for a missing line, so entry >= 0 together with the two
                // strict comparisons proves that all three lines are present and in this order;
                // the screen is passed as the failure message.
                Assert.True(entry >= 0 && entry < result && result < scan, screen);

                screen = Do("tap Kingsford / Results");
                Assert.StartsWith("== RunnersFieldsListActivity \"Results\"", screen);
                Assert.Contains("R3 Maiden Plate - Scone", screen);
                Assert.Contains("7. Kingsford | Finished 5th", screen);
                Do("back");

                screen = Do("tap Silver Comet after trackwork");
                Assert.StartsWith("== Browser", screen);
                Assert.Contains("/StreamFileOrRedirect?u=jane&p=grange20&fileid=7001&", screen);
                Do("back");

                // A note added on the Server shows after Refresh.
                note = App.Data.WebApi.InsertNotes("jane", "grange20", new[]
                {
                    new Note { EntityID = 205, EntityType = "Horse", NotesDate = DateTime.Now, NotesSubject = "Weaning", Notes = "Weaned today." }
                }, App.ClientVersion)[0];
                Assert.DoesNotContain("Weaned today.", Do("show"));
                // The first "show" proves the feed does not pick up a server change on its own;
                // only Refresh brings the new note in.
                Assert.Contains("Rosie / Note | Weaning / Weaned today.", Do("menu Refresh"));
            }
            finally
            {
                if (note != null)
                {
                    note.Expired = true;
                    App.Data.WebApi.UpdateNote("jane", "grange20", note, App.ClientVersion);
                }
                Session.LogOff();
            }
        }
    }
}
