/*
 * Writes text notes on a horse through the note entry screen and checks them against the notes and
 * photos the Server returns for that horse, fetched with the logged-in user's credentials. Dispose
 * logs off after each test. The second test routes HTTP through a proxy on a closed port to make
 * the race load fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// A text note on a horse, with an attachment picked from its documents.
    /// </summary>
    public class TextNoteTests : IDisposable
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// logs off even after a failure.
        /// </summary>
        public void Dispose() => Session.LogOff();

        [Fact]
        public void ProgressNoteWithAnAttachmentIsSavedAndListedInTheNotesTab()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Horses");
            Do("tap Midnight Express");
            var screen = Do("menu Write note");
            Assert.StartsWith("== NoteEntryActivity \"Text Note\"", screen);
            Do("tap Text");
            Do("type \"Text Note\" Covered three mares this week");
            Do("choose OK");
            Do("tap Add Attachment");
            Do("menu Add photo");
            Do("pick " + MediaFiles.Png("stallion.png"));
            Do("type Title Stallion parade");
            Do("choose OK");
            screen = Do("tap Stallion parade");
            Assert.Contains("Image | Stallion parade", screen);
            Do("menu Save");
            screen = Do("tap Notes");

            // A Notes row reads ": SubType | text", and a text note written from the horse gets
            // the Horse progress subtype.
            Assert.Contains(": Horse progress | Covered three mares this week", screen);
            var config = App.Data.Config;
            var photo = App.Data.WebApi.GetPhotosForEntity(config.UserID, config.Password, 204, "Horse", App.ClientVersion).Single(p => p.Title == "Stallion parade");
            var note = App.Data.WebApi.GetNotesForEntity(config.UserID, config.Password, 204, "Horse", App.ClientVersion).Single(n => n.Notes == "Covered three mares this week");
            // The attachment is linked by the note's PhotoID, matched with the photo found by its
            // title.
            Assert.Equal(photo.PhotoID, note.PhotoID);
            Assert.Equal("Horse progress", note.SubType);

            // Text pasted with Windows line breaks keeps one break per line.
            Do("menu Write note");
            Do("tap Text");
            Do("type \"Text Note\" Shod all round\r\nTrimmed the colts");
            Do("choose OK");
            Do("menu Save");
            Assert.Contains(App.Data.WebApi.GetNotesForEntity(config.UserID, config.Password, 204, "Horse", App.ClientVersion), n => n.Notes == "Shod all round\r\nTrimmed the colts");
        }

        [Fact]
        public void APreRaceNoteThatCannotLoadItsRaceCanStillBeWritten()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Runners");
            Do("hold Silver Comet");
            // HttpClient.DefaultProxy is process-wide, so requests that use the default proxy go
            // to the closed port and fail until finally restores it.
            var proxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + SyncJobTests.ClosedPort());
            string screen;
            try
            {
                screen = Do("choose Pre-Race Text Note");
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }
            Assert.StartsWith("== NoteEntryActivity \"Text Note\"", screen);
            // The note screen still opens, and the failed race load only raises a toast.
            Assert.Contains("Toast: Unable to load the race.", screen);
        }
    }
}
