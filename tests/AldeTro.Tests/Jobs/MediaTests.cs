/*
 * Tests adding, capturing, uploading and viewing a horse's media, comparing a provider with no
 * cloud storage or videos against one that has both. MediaFiles writes the files the phone picks
 * into a temporary folder made once per run. It also finds the number of a list row and reads the
 * Server's rows over plain HTTP. xUnit makes a new MediaTests for each test and disposes it
 * afterwards, so Dispose logs off after every test, failed ones included. Horses are opened
 * through the screens, and the results are checked through the web API or by streaming the stored
 * bytes back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AldeTro.Tests.Host;
using AldeTro.UI.Activities;
using AldeTro.Util;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Files the Phone hands to the file picker and camera, and reads of what reached the Server.
    /// </summary>
    static class MediaFiles
    {
        /// <summary>
        /// A folder name made from a new Guid keeps each run's files apart. It is created once,
        /// when the class is first used.
        /// </summary>
        static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aldetro-media-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Writes a file of the given name and bytes and returns its path.
        /// </summary>
        public static string Write(string name, byte[] bytes)
        {
            // Writing a name that already exists overwrites the earlier file.
            var path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// A 1 x 1 PNG image.
        /// </summary>
        public static string Png(string name) => Write(name, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));

        /// <summary>
        /// The row number ("#N") of the first list row on the screen that shows the text.
        /// </summary>
        public static string Row(string screen, string text)
        {
            // Only a line that starts with "#N " (leading spaces allowed) counts, so the same text
            // in a title or dialog is ignored. First throws if no row matches. For example, "  #2
            // Upload video(s)…" gives "#2".
            var line = screen.Split('\n').First(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*#\d+ "));
            return Regex.Match(line, @"#\d+").Value;
        }

        /// <summary>
        /// The rows a GET call of the Server's web API answers for jane.
        /// </summary>
        public static JsonArray JaneRows(string method, string query)
        {
            // Sends the credentials and the "tests" version in the query string and blocks on the
            // result. AsArray throws if the answer is not a JSON array.
            using (var http = new HttpClient())
                return JsonNode.Parse(http.GetStringAsync(App.Flavour.WebApiURL + "/" + method + "?u=jane&p=grange20&v=tests&" + query).Result).AsArray();
        }
    }

    /// <summary>
    /// Documents and images, photos, videos and recent media of a horse.
    /// </summary>
    public class MediaTests : IDisposable
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        /// <summary>
        /// Runs after each test, because xUnit makes a new instance for every test.
        /// </summary>
        public void Dispose() => Session.LogOff();

        [Fact]
        public void DocumentsListTheUploadedImageWithItsThumbnailAndRefuseALargeFileWithoutCloudStorage()
        {
            Session.LogIn("vet", "river10");
            Do("tap Horses");
            Do("tap Harbour Lights");
            Do("menu Documents");
            Do("menu Add photo");
            // Six MiB of zero bytes, over the 5 MiB + 1 byte size that SaveMedia refuses for this
            // provider (see the last test).
            Do("pick " + MediaFiles.Write("long.mp3", new byte[6 * 1024 * 1024]));
            Do("type Title Long recording");
            var screen = Do("choose OK");
            Assert.Contains("File too large. Please contact Talroto to enable cloud storage.", screen);
            Do("choose OK");

            Do("menu Add photo");
            Do("pick " + MediaFiles.Png("side.png"));
            Do("type Title Side view");
            screen = Do("choose OK");

            Assert.StartsWith("== DocumentAndPhotoActivity ", screen);
            // The PNG is listed under a numbered .jpg name, and the regex allows any date text
            // before " - Image".
            Assert.Matches(@"#0 [^\n]* - Image \| Side view / \d+\.jpg \(image\)", screen);
            // The refused file was never listed.
            Assert.DoesNotContain("Long recording", screen);
        }

        [Fact]
        public void TakePhotoUploadsTheCameraPictureThroughCloudStorage()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Horses");
            Do("tap Bella Notte");
            var screen = Do("menu Take photo");
            // Take photo goes to the camera picker, which the phone answers with the picked file.
            Assert.StartsWith("== Picker \"Camera\"", screen);
            Do("pick " + MediaFiles.Png("camera.png"));
            Do("type Title Paddock shot");
            screen = Do("choose OK");
            Assert.Contains("Toast: Photo saved.", screen);

            screen = Do("menu Documents");
            Assert.Matches(@"- Image \| Paddock shot / \d+\.jpg \(image\)", screen);
        }

        [Fact]
        public void TakeVideoRecordsAndUploadsTheVideoWithItsWidthAndHeight()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Horses");
            Do("tap Rosie");
            Do("menu Take video");
            Do("tap RecordButton");
            var screen = Do("tap StopButton");
            Assert.Contains("Toast: Recording Saved!", screen);
            // After recording, Play opens a viewer for the clip before it is saved.
            Assert.Contains("Viewer", Do("menu Play"));
            Do("back");
            Do("menu Save");
            Do("type Title First canter");
            screen = Do("choose OK");
            Assert.Contains("Toast: Video Successfully Uploaded!", screen);
            Assert.StartsWith("== HorseTabActivity \"Rosie\"", screen);

            // Reads the Server's rows as raw JSON. Single requires exactly one video with this
            // title on the horse.
            var video = MediaFiles.JaneRows("GetPhotosForEntity", "entityID=205&entityType=Horse").Single(p => (string)p["Title"] == "First canter");
            Assert.Equal("Video", (string)video["FileType"]);
            // The width and height saved with the video come from the recording, here 640 by 480.
            Assert.Equal(640, (int)video["Width"]);
            Assert.Equal(480, (int)video["Height"]);
        }

        [Fact]
        public void UploadVideosUploadsThePendingVideoAndTellsEachOwner()
        {
            Session.LogIn("jane", "grange20");
            // The same 20,000-byte file is added to both horses.
            var clip = MediaFiles.Write("clip.mp4", new byte[20000]);
            Do("tap Horses");
            foreach (var horse in new[] { "Autumn Rose", "Kingsford" })
            {
                Do("tap " + horse);
                Do("menu Documents");
                Do("menu Add photo");
                // A picked video is marked for later upload rather than sent at once.
                Assert.Contains("Toast: Marked for upload.", Do("pick " + clip));
                Do("back");
                Do("back");
            }
            Do("back");
            var screen = Do("tap Upload Videos");
            // New entries start untitled and at high quality.
            Assert.Contains("Autumn Rose | (Untitled): high quality", screen);
            Assert.Contains("Kingsford | (Untitled): high quality", screen);

            Do("tap Autumn Rose");
            // A removed entry is never uploaded: the check further down finds no video on horse
            // 202.
            screen = Do("choose Remove from list");
            Assert.DoesNotContain("Autumn Rose", screen);
            Do("tap Kingsford");
            Do("choose Change title");
            Do("type Title Beach gallop");
            Do("choose OK");
            Do("tap Kingsford");
            Do("choose Change quality");
            screen = Do("choose Low");
            Assert.Contains("Kingsford | Beach gallop: low quality", screen);

            // The upload action is itself a list row, so the test taps it by its row number.
            screen = Do("tap " + MediaFiles.Row(screen, "Upload video(s) and e-mail owners"));
            // An entry leaves the list once it is uploaded.
            Assert.DoesNotContain("Kingsford", screen);
            var api = App.Data.WebApi;
            var config = App.Data.Config;
            Assert.Contains(api.GetPhotosForEntity(config.UserID, config.Password, 206, "Horse", App.ClientVersion), p => p.Title == "Beach gallop" && p.FileType == "Video");
            Assert.DoesNotContain(api.GetPhotosForEntity(config.UserID, config.Password, 202, "Horse", App.ClientVersion), p => p.FileType == "Video");
            // The owners come from the local database. NotEmpty makes sure the loop below checks
            // at least one owner.
            var owners = App.Data.TalrotoSql.GetOwnerFields(206, App.Settings.BusinessID).Owners;
            Assert.NotEmpty(owners);
            foreach (var owner in owners)
            {
                // Each owner of the horse gets a note with the new title's horse and quality.
                Assert.Contains(api.GetNotesForEntity(config.UserID, config.Password, owner.PersonID, "Person", App.ClientVersion),
                    n => n.NotesSubject == "Video deposited" && n.Notes == "A new video of Kingsford (low quality) has been deposited.");
            }
        }

        [Fact]
        public void RecentMediaOffersTheMediaTheHorseAndANote()
        {
            Session.LogIn("jane", "grange20");
            var screen = Do("tap Recent Media");
            Assert.Matches(@"Silver Comet - Image \| Silver Comet after trackwork / comet\.png \(image\)", screen);

            Do("tap Silver Comet - Image");
            // View media opens the stream address, built with the credentials and the file id.
            Assert.Matches(@"StreamFileOrRedirect\?u=jane&p=grange20&fileid=\d+", Do("choose View media"));
            Do("back");
            Do("tap Silver Comet - Image");
            Assert.StartsWith("== HorseTabActivity \"Silver Comet\"", Do("choose View horse"));
            Do("back");
            Do("tap Silver Comet - Image");
            Assert.StartsWith("== NoteEntryActivity ", Do("choose Create note"));
        }

        [Fact]
        public async Task SaveMediaSendsFilesInlineOnlyWithoutCloudStorageAndRefusesWhatThatCannotCarry()
        {
            // Just over 5 MiB of seeded random bytes, so the content repeats from run to run and a
            // byte-for-byte comparison means something.
            var big = new byte[5 * 1024 * 1024 + 1];
            new Random(3).NextBytes(big);

            Session.LogIn("vet", "river10");
            // SaveMedia is run off the test thread, and ThrowsAsync collects the exception from
            // the task. A 10-byte video is refused too, so the refusal does not depend on size.
            var video = await Assert.ThrowsAsync<InvalidOperationException>(() => Task.Run(() => DocumentAndPhotoActivity.SaveMedia(252, "Clip", ".mp4", "Video", new StreamOrBytes(new byte[10]), null, null)));
            Assert.Equal("Cannot upload videos, please Contact Talroto to enable videos!", video.Message);
            var large = await Assert.ThrowsAsync<InvalidOperationException>(() => Task.Run(() => DocumentAndPhotoActivity.SaveMedia(252, "Big", ".mp3", "Other", new StreamOrBytes(big), null, null)));
            Assert.Equal("File too large. Please contact Talroto to enable cloud storage.", large.Message);
            // A small file is sent inline and read back byte for byte.
            await Task.Run(() => DocumentAndPhotoActivity.SaveMedia(252, "Small", ".mp3", "Other", new StreamOrBytes(new byte[] { 1, 2, 3 }), null, null));
            Assert.Equal(new byte[] { 1, 2, 3 }, await Stream("Small"));

            // Logging in as the other user switches to a provider with cloud storage, which
            // accepts the same large file.
            Session.LogIn("jane", "grange20");
            await Task.Run(() => DocumentAndPhotoActivity.SaveMedia(203, "Big", ".mp3", "Other", new StreamOrBytes(big), null, null));
            Assert.Equal(big, await Stream("Big"));
        }

        /// <summary>
        /// The bytes the Server streams for the logged-in user's photo of that title.
        /// </summary>
        static async Task<byte[]> Stream(string title)
        {
            var config = App.Data.Config;
            // For provider 10 the files went to horse 252; for the other login they went to horse
            // 203.
            var horseID = config.ServiceProviderID == 10 ? 252 : 203;
            // Single assumes this title appears only once on the horse.
            var photo = App.Data.WebApi.GetPhotosForEntity(config.UserID, config.Password, horseID, "Horse", App.ClientVersion).Single(p => p.Title == title);
            using (var http = new HttpClient())
                return await http.GetByteArrayAsync(AldeTro.UI.UIUtil.GetPhotoUrl(photo.PhotoID));
        }
    }
}
