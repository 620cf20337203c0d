/*
 * Records voice notes on the phone's record screen and checks the rows in
 * App.Data.Local.VoiceNotes and the mp3 files in the app's external files folder. Notes are
 * published from the upload screen, and the last test calls VoiceNotesWebApiClient directly. Each
 * test removes the note rows it created in finally so the shared local store does not carry them
 * on, and Dispose logs off after every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AldeTro.Services.VoiceNotes;
using AldeTro.Tests.Host;
using AldeTro.UI.Activities;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Recording voice notes on the device and publishing them to the voice-notes API.
    /// </summary>
    public class VoiceNoteTests : IDisposable
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        /// <summary>
        /// Read on the main thread; the null type argument gives the root of the external files
        /// folder.
        /// </summary>
        static string ExternalFiles => MainThread.Invoke(() => Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath);

        public void Dispose() => Session.LogOff();

        [Fact]
        public void RecordingFromTheHorseListKeepsTheNoteOfTheHorseSteppedTo()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Horses");
            Do("hold Kingsford");
            var screen = Do("choose Progress Voice Note");
            Assert.Contains("textViewHorse TextView \"Kingsford\"", screen);
            Assert.Contains("buttonprevious Button", screen);
            // Group 1 captures the horse name shown after stepping to the next horse.
            var next = Regex.Match(Do("tap buttonnext"), "textViewHorse TextView \"([^\"]+)\"").Groups[1].Value;
            Assert.NotEqual("Kingsford", next);
            Do("tap btnRecord");
            screen = Do("tap btnStop");
            Assert.Contains("Toast: Recording Saved!", screen);

            var horse = App.Data.TalrotoSql.Horses.First(h => h.Name == next);
            // The note belongs to the horse stepped to, not to the one the screen was opened for.
            var note = App.Data.Local.VoiceNotes.Single(v => v.HorseID == horse.HorseID);
            try
            {
                Assert.Equal(NoteSubType.Progress, note.VoiceNoteType);
                // The file name is the horse name with spaces turned into underscores, then a
                // 14-digit timestamp, as in "Silver_Comet_" followed by 14 digits and ".mp3".
                Assert.Matches("^" + next.Replace(' ', '_') + @"_\d{14}\.mp3$", note.FileName);
                Assert.True(File.Exists(Path.Combine(ExternalFiles, note.FileName)));
                Assert.Contains(note.FileName + " (audio/*)", Do("tap btnPlay"));
                Do("back");
                Assert.Contains("Voice note discarded.", Do("menu Discard note"));
                Assert.Empty(App.Data.Local.VoiceNotes.Where(v => v.HorseID == horse.HorseID));
                // Discarding removes both the row and the mp3 file.
                Assert.False(File.Exists(Path.Combine(ExternalFiles, note.FileName)));
                Do("back");
                Do("back");
                Assert.DoesNotContain(next + " | Progress", Do("tap Upload Voice Notes"));
            }
            finally
            {
                // Removes the row in case the test stopped before the discard.
                App.Data.Local.VoiceNotes.Delete(note);
            }
        }

        [Fact]
        public void PublishSendsEachNoteAndMarksTheOneTheServerRefuses()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Horses");
            Do("tap Silver Comet");
            Do("menu Voice note");

            // A recording that cannot take its file name is reported and keeps no note.
            var taken = Enumerable.Range(0, 60).Select(s => Path.Combine(ExternalFiles, "Silver_Comet_" + DateTime.Now.AddSeconds(s).ToString("yyyyMMddHHmmss") + ".mp3")).ToArray();
            Directory.CreateDirectory(ExternalFiles);
            foreach (var file in taken)
                File.WriteAllText(file, "");
            Do("tap btnRecord");
            var stopped = Do("tap btnStop");
            // Deleted right after the stop so the empty files are not left in the folder.
            foreach (var file in taken)
                File.Delete(file);
            Assert.Contains("Toast: Unable to save the recording.", stopped);
            Assert.DoesNotContain("Recording Saved!", stopped);

            Do("tap btnRecord");
            Do("tap btnStop");
            // A three-byte file and a pre-race note with NominationID 999999, which the test
            // expects the Server to refuse.
            File.WriteAllBytes(Path.Combine(ExternalFiles, "refused.mp3"), new byte[] { 1, 2, 3 });
            var refused = new VoiceNote { FileName = "refused.mp3", MediaDate = DateTime.Now, VoiceNoteType = NoteSubType.PreRace, HorseID = 201, NominationID = 999999 };
            App.Data.Local.VoiceNotes.Insert(refused);
            try
            {
                Do("back");
                Do("back");
                Do("back");
                Assert.Contains("Silver Comet | Progress", Do("tap Upload Voice Notes"));
                var screen = Do("menu Publish");
                // Each row's icon shows its result: success_48 for the sent note, cancel_48 for
                // the refused one.
                Assert.Contains("Silver Comet | Progress (success_48)", screen);
                Assert.Contains("Silver Comet | Pre-race (cancel_48)", screen);

                Do("back");
                screen = Do("tap Upload Voice Notes");
                // Only the published note leaves the upload list; the refused one stays queued.
                Assert.DoesNotContain("Progress", screen);
                Assert.Contains("Silver Comet | Pre-race", screen);
                Do("back");
                Do("tap Horses");
                Do("tap Silver Comet");
                // The published progress note appears in the horse's Notes tab under its file
                // name.
                Assert.Matches(@": Progress voice note \| Voice note Silver_Comet_\d{14}\.mp3", Do("tap Notes"));
            }
            finally
            {
                App.Data.Local.VoiceNotes.Delete(refused);
            }
        }

        [Fact]
        public void ClientPostsEachKindToItsRouteWithTheUsersCredentials()
        {
            // The client is built directly with credentials, with no app login involved.
            var client = new VoiceNotesWebApiClient { Credentials = new NetworkCredential("jane", "grange20") };
            using (var audio = new MemoryStream(new byte[] { 5, 6, 7 }))
            {
                var progress = client.PublishProgressVoiceNote(206, "kingsford.mp3", audio, new DateTime(2026, 3, 4), 0, false);
                Assert.Equal(206, progress.HorseID);
                Assert.Equal("kingsford.mp3", progress.FileName);
                Assert.Equal(new DateTime(2026, 3, 4), progress.MediaDate);
            }
            using (var audio = new MemoryStream(new byte[] { 5 }))
                Assert.Equal(201, client.PublishPostRaceVoiceNote(1201, "comet.mp3", audio, DateTime.Today, 0, false).HorseID);
            using (var audio = new MemoryStream(new byte[] { 5 }))
                Assert.Equal("Salt_&_Pepper_#1.mp3", client.PublishPreRaceVoiceNote(1101, "Salt_&_Pepper_#1.mp3", audio, DateTime.Today, 0, false).FileName);

            // A nomination ID of 0 is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => client.PublishPreRaceVoiceNote(0, "x.mp3", new MemoryStream(), DateTime.Today));
            var refused = new VoiceNotesWebApiClient { Credentials = new NetworkCredential("jane", "wrong") };
            // A wrong password makes the call throw, with a message starting "HTTP (".
            var error = Assert.Throws<Exception>(() => refused.PublishProgressVoiceNote(206, "x.mp3", new MemoryStream(new byte[1]), DateTime.Today));
            Assert.StartsWith("HTTP (", error.Message);
        }
    }
}
