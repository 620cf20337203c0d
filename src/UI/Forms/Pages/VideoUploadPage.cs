/*
 * Lists locally stored pending videos grouped by day, lets the user play, retitle, change quality,
 * remove or toggle intro/outro for each one, and uploads them all to the server. FillTable
 * rebuilds the whole TableView from App.Data.Local.PendingVideos when the page appears and after
 * every edit. HorsePendingVideo pairs each stored video with its resolved horses and leaves out
 * videos with no known horse. The publish buttons call PublishAsync, which compresses each video
 * to a temp MP4, uploads one copy per horse, optionally sends owner notes, then deletes the entry
 * and rebuilds the table. A static semaphore marks an upload in progress, and rows and buttons
 * check it before acting.
 */
using Android.Content;
using AldeTro.Bundling.Handlers;
using AldeTro.Composites;
using AldeTro.Services.CloudStorage;
using Talroto;
using Talroto.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;
using Environment = Android.OS.Environment;


namespace AldeTro.UI.Forms.Pages
{
    public class VideoUploadPage : ContentPage
    {
        /// <summary>
        /// Set by the constructor and restored by OnPublishFinished after an upload has changed the
        /// title.
        /// </summary>
        private const string DefaultPageTitle = "Upload Videos";

        /// <summary>
        /// A single view whose Root FillTable replaces wholesale; SetPublishButtonEnabled walks
        /// whatever Root is current.
        /// </summary>
        readonly TableView TableView;
        /// <summary>
        /// Renewed at the start of every FillTable call; its token is checked after each awaited
        /// size estimate.
        /// </summary>
        CancellationTokenSource FillTableCancellationTokenSource;
        /// <summary>
        /// Renewed by PublishAsync and reset in OnDisappearing; PublishAsync checks its token only
        /// after each video's compression finishes.
        /// </summary>
        CancellationTokenSource UploadCancellationTokenSource;

        /// <summary>
        /// Static with a count of 1, so it is shared by every instance of this page and at most one
        /// upload holds it; a CurrentCount of 0 means an upload is running.
        /// </summary>
        static readonly SemaphoreSlim UploadSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Returns a new path in the app's external tmp folder; the GUID name keeps every
        /// compression output distinct, and the caller owns deleting the file.
        /// </summary>
        private string GetTempFile(string extension)
        {
            var folder = Environment.ExternalStorageDirectory.Path + "/Android/data/aldetro.client.androidapp/tmp";
            // CreateDirectory does nothing when the folder already exists, so calling it on every
            // request is fine.
            Directory.CreateDirectory(folder);

            return Path.Combine(folder, $"{Guid.NewGuid()}.{extension}");
        }

        /// <summary>
        /// Pairs a stored pending video with the horse records its IDs resolve to; instances come
        /// only from TryCreate, so Horses always has at least one entry.
        /// </summary>
        class HorsePendingVideo
        {
            public static bool TryCreate(PendingVideo pendingVideo, out HorsePendingVideo horsePendingVideo)
            {
                // Resolve horse IDs to actual horse objects.  If all are found, return a new HorsePendingVideo that wraps the given pending video.
                var horseIDs = pendingVideo.HorseIDs;
                // With no IDs, or none that Find resolves, TryCreate returns false; the video then
                // gets no row and is not uploaded, yet stays in local storage.
                if (horseIDs.Length != 0)
                {
                    // Resolve horse IDs to actual horse objects. A distinct list is used to
                    // avoid using a video more than once when a horse is specified more than
                    // once.
                    var vcs = new HashSet<Horse>();
                    foreach (var horseID in horseIDs)
                    {
                        var horse = App.Data.TalrotoSql.Horses.Find(horseID);
                        if (horse != null) { vcs.Add(horse); }
                    }

                    if (vcs.Count != 0)
                    {
                        // Sorting by name makes Horses[0] the alphabetically first horse, which
                        // FillTable uses as its secondary sort key; e.g. IDs resolving to "Rex"
                        // and "Ash" give [Ash, Rex].
                        horsePendingVideo = new HorsePendingVideo(pendingVideo, vcs.OrderBy(h => h.Name).ToArray());
                        return true;
                    }
                }

                horsePendingVideo = null;
                return false;
            }

            private HorsePendingVideo(PendingVideo pendingVideo, Horse[] horses)
            {
                Video = pendingVideo;
                Horses = horses;
            }

            public PendingVideo Video { get; }
            public Horse[] Horses { get; }
        }
        /// <summary>
        /// Label cell used for the publish buttons; SetPublishButtonEnabled finds them by this
        /// type.
        /// </summary>
        class PublishButtonCell : LabelCell
        {
            protected override void OnPropertyChanged(string propertyName = null)
            {
                base.OnPropertyChanged(propertyName);
                // Mirrors IsEnabled in the text colour: black when enabled, grey when disabled.
                if (string.Equals(propertyName, nameof(IsEnabled)))
                {
                    Label.TextColor = this.IsEnabled ? Color.Black : Color.Gray;
                }
            }

            public PublishButtonCell(string text)
                : base(text)
            {
                if (Label != null)
                {
                    // Default appearance is centered text.
                    Label.HorizontalTextAlignment = TextAlignment.Center;
                }
            }
        }

        /// <summary>
        /// HasUnevenRows lets each two-line TextCell size to its detail text; rows are filled later
        /// by FillTable when the page appears.
        /// </summary>
        public VideoUploadPage()
        {
            BackgroundColor = Color.White;
            Title = DefaultPageTitle;

            TableView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Menu,
                BackgroundColor = Color.White
            };

            Content = TableView;
        }

        /// <summary>
        /// Rebuilds the table every time the page is shown, so changes made in local storage since
        /// the last visit appear.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await FillTable();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only the upload token source is reset here; a running PublishAsync notices its token
            // only after the current compression.
            Cancellation.Reset(ref UploadCancellationTokenSource);
        }

        /// <summary>
        /// Builds a complete new TableRoot and assigns it to the view only at the end, so a run
        /// that returns early on cancellation leaves the previous table in place. Called on
        /// appearing, after every row edit and after each uploaded video.
        /// </summary>
        async Task FillTable()
        {
            // Fills the table with the current list of pending videos.
            var cancellationToken = Cancellation.Renew(ref this.FillTableCancellationTokenSource);

            var table = new TableRoot();

            // Build list of pending videos that come along with a horse objects
            // for all the horses that we know about.
            var pendingVideos = new List<HorsePendingVideo>();
            foreach (var pendingVideo in App.Data.Local.PendingVideos)
            {
                if (HorsePendingVideo.TryCreate(pendingVideo, out HorsePendingVideo hpv))
                {
                    pendingVideos.Add(hpv);
                }
            }

            // Orders by day, then by first horse name; GroupBy keeps first-occurrence order, so
            // sections run oldest day first and rows within a day are ordered by horse name.
            pendingVideos = pendingVideos
                .OrderBy(pv => pv.Video.Date)
                .ThenBy(pv => pv.Horses[0].Name)
                .ToList();

            // Build a table section for each day with incompleteVideos
            foreach (var group in pendingVideos.GroupBy(pv => pv.Video.Date))
            {
                // Section header is the date in the current culture's short date format.
                var tableSection = new TableSection(group.Key.ToShortDateString());
                foreach (var fullPendingVideo in group)
                {
                    var pendingVideo = fullPendingVideo; // Don't capture iterator!
                    string titlePart = String.IsNullOrEmpty(pendingVideo.Video.Title) ? "(Untitled)" : pendingVideo.Video.Title;

                    string originalVideoPath = pendingVideo.Video.GetAdjustedFullFilePath();
                    string videoQuality = pendingVideo.Video.Quality.ToString().ToLower();
                    string detailPart = $"{titlePart}: {videoQuality} quality";

                    try
                    {
                        // Each estimate is awaited in turn, so rows are built one video at a time;
                        // e.g. an estimate of 1234.56 appends " (1,234.6 MB)" to the detail.
                        var estimatedSizeMb = await new VideoCompressor(originalVideoPath).GetEstimatedSizeInMbAsync(pendingVideo.Video.Quality);

                        // If this token has been cancelled during the await, the run returns
                        // without assigning TableView.Root.
                        if(cancellationToken.IsCancellationRequested) { return; }

                        // Four outcomes for the detail: null adds "cannot estimate size", -1 adds
                        // nothing, any other value adds the formatted size, and an exception adds
                        // "unable to estimate size".
                        if (estimatedSizeMb != null)
                        {
                            if(estimatedSizeMb != -1)
                            {
                                // -1 indicates an estimate could not be made for formats supported by the video quality. MP4 is the only format supported at present.
                                detailPart += $" ({estimatedSizeMb:###,###,##0.#} MB)";
                            }
                        }
                        else
                        {
                            detailPart += " (cannot estimate size)";
                        }
                    }
                    catch(Exception)
                    {
                        detailPart += " (unable to estimate size)";
                    }

                    // The returned success flags are ignored; only a positive ID counts as a
                    // configured intro or outro, both for the detail text and for which toggle
                    // buttons the row's menu offers.
                    FileSetting.TryGetIntegerSettingValue("VideoIntroID", App.Settings.BusinessID, out var videoIntroID);
                    FileSetting.TryGetIntegerSettingValue("VideoOutroID", App.Settings.BusinessID, out var videoOutroID);

                    if(videoIntroID > 0 && !pendingVideo.Video.SkipIntro)
                    {
                        detailPart += " - intro video included";
                    }

                    if (videoOutroID > 0 && !pendingVideo.Video.SkipOutro)
                    {
                        detailPart += " - outro video included";
                    }

                    // Row title lists the horse names comma-separated in name order; a null name
                    // shows as empty text.
                    var cell = new TextCell
                    {
                        Text = string.Join(", ", pendingVideo.Horses.Select(h => h.Name ?? "")),
                        TextColor = Color.Black,
                        Detail = detailPart,
                        DetailColor = UIConstants.SlateGrayForms,
                        BindingContext = pendingVideo
                    };

                    cell.Tapped += (a, b) =>
                    {
                        // The row menu is suppressed while any upload holds the semaphore, so
                        // entries cannot be edited or removed mid-upload.
                        if (UploadSemaphore.CurrentCount == 0) { return; }

                        var actionDialog = new PopUpDialog { Title = "Action" };

                        actionDialog.Buttons.Add("Play", () =>
                        {
                            // Plays the original, uncompressed file through an external viewer,
                            // declaring it as MP4.
                            Android.Net.Uri uri = Android.Net.Uri.Parse(originalVideoPath);
                            Intent intent = new Intent(Intent.ActionView);
                            intent.SetDataAndType(uri, "video/mp4");
                            AldeTroApplication.TopLevelActivity.StartActivity(intent);
                        });

                        actionDialog.Buttons.Add("Change title", () =>
                        {
                            // Stores the entered title in local storage, then rebuilds the table
                            // so the row's detail shows it.
                            UIUtil.PromptStringSingle(AldeTroApplication.TopLevelActivity, "Title", "", async newTitle =>
                            {
                                pendingVideo.Video.Title = newTitle;
                                App.Data.Local.PendingVideos.Update(pendingVideo.Video);
                                await FillTable();
                            });
                        });

                        actionDialog.Buttons.Add("Change quality", async () =>
                        {
                            var newVideoQuality = await VideoUI.PromptForQualityAsync(originalVideoPath);

                            // A null result means no quality was chosen; nothing is stored in that
                            // case.
                            if (newVideoQuality != null)
                            {
                                pendingVideo.Video.Quality = newVideoQuality.Value;
                                App.Data.Local.PendingVideos.Update(pendingVideo.Video);
                                await FillTable();
                            }
                        });

                        actionDialog.Buttons.Add("Remove from list", async () =>
                        {
                            App.Data.Local.PendingVideos.Delete(pendingVideo.Video);
                            await FillTable();
                        });

                        if (videoIntroID > 0)
                        {
                            // The label reflects the current state, e.g. SkipIntro false shows
                            // "Skip intro video"; tapping flips the flag, stores it and rebuilds
                            // the table.
                            actionDialog.Buttons.Add(pendingVideo.Video.SkipIntro ? "Include intro video" : "Skip intro video", async () =>
                            {
                                pendingVideo.Video.SkipIntro = !pendingVideo.Video.SkipIntro;
                                App.Data.Local.PendingVideos.Update(pendingVideo.Video);
                                await FillTable();
                            });
                        }

                        if (videoOutroID > 0)
                        {
                            actionDialog.Buttons.Add(pendingVideo.Video.SkipOutro ? "Include outro video" : "Skip outro video", async () =>
                            {
                                pendingVideo.Video.SkipOutro = !pendingVideo.Video.SkipOutro;
                                App.Data.Local.PendingVideos.Update(pendingVideo.Video);
                                await FillTable();
                            });
                        }

                        actionDialog.Show();
                    };

                    tableSection.Add(cell);
                }

                table.Add(tableSection);
            }



            // Add button to publish the videos.
            var publishSection = new TableSection("Publish");

            // The e-mailing button exists only when the config allows note entry and has auto
            // comms.
            if (App.Data.Config.NoteEntryAllowed && App.Data.Config.HasAutoComms)
            {
                // At this point table holds only the date sections, so the button starts enabled
                // only when at least one pending video has a row.
                var publishAndSendButton = new PublishButtonCell("Upload video(s) and e-mail owners") { IsEnabled = table.Count != 0 };
                publishAndSendButton.Tapped += async (a, b) =>
                {
                    if (UploadSemaphore.CurrentCount == 0)
                    {
                        MessageBox.Show("Upload already in progress.");
                        return;
                    }

                    // True when any listed video has SkipIntro or SkipOutro set to false;
                    // answering "No" returns before anything is uploaded.
                    if(pendingVideos.Any(pv => !pv.Video.SkipIntro || !pv.Video.SkipOutro))
                    {
                        // Any videos that contain an intro and outro will have notes missing if sent out from here. The notes will have to be created afterward.
                        if(!await DisplayAlert("Video merge", "You have videos to upload that contain either an intro or outro. Notes will need to be created for these separately after processing. Continue?", "Yes", "No"))
                        {
                            return;
                        }
                    }
                    
                    // Disabled for the run and re-enabled in finally even when PublishAsync
                    // throws; the exception message is shown in a message box.
                    publishAndSendButton.IsEnabled = false;
                    try
                    {
                        await PublishAsync(true);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Upload failed: " + ex.Message);
                    }
                    finally
                    {
                        publishAndSendButton.IsEnabled = true;
                    }
                };
                publishSection.Add(publishAndSendButton);
            }

            // Always added; it calls PublishAsync(false), which skips the note step.
            var publishWithoutSendingButton = new PublishButtonCell("Upload video(s) (without e-mailing them out)") { IsEnabled = table.Count != 0 };
            publishWithoutSendingButton.Tapped += async (a, b) =>
            {
                if (UploadSemaphore.CurrentCount == 0)
                {
                    MessageBox.Show("Upload already in progress.");
                    return;
                }

                publishWithoutSendingButton.IsEnabled = false;
                try
                {
                    await PublishAsync(false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Upload failed: " + ex.Message);
                }
                finally
                {
                    publishWithoutSendingButton.IsEnabled = true;
                }
            };
            publishSection.Add(publishWithoutSendingButton);

            table.Add(publishSection);

            // Show the new view.
            TableView.Root = table;
        }

        /// <summary>
        /// Re-reads local storage rather than the rows on screen and processes every video that
        /// resolves to a horse. For each: compress to a temp file, then per horse upload, optional
        /// cloud transfer and optional notes; then the temp file is deleted, the entry removed and
        /// the table rebuilt. The finally block releases the semaphore, re-enables buttons and
        /// restores the title.
        /// </summary>
        async Task PublishAsync(bool createAndSendNotes)
        {
            // Send each video to the server and create notes for the horses'
            // owners telling them the video has been deposited.
            var cancellationToken = Cancellation.Renew(ref this.UploadCancellationTokenSource);

            // Need a semaphore for the case when we are uploading but the
            // user hits the PUBLISH button again.
            if (!UploadSemaphore.Wait(0)) { return; }
            try
            {
                OnPublishStarted(createAndSendNotes);
                // Disables the publish buttons in the current table; FillTable rebuilds during the
                // run create fresh enabled buttons, so their tap handlers' semaphore check is what
                // refuses a second upload.
                SetPublishButtonEnabled(false);

                // Get the storage info.
                var cloudStorageInfo = await Task.Run(() =>
                    App.Data.WebApi.CloudStorageInfo(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion));

                var pendingVideosTemp = App.Data.Local.PendingVideos;

                List<HorsePendingVideo> pendingVideos = new List<HorsePendingVideo>();

                foreach (var pendingVideo in pendingVideosTemp)
                {
                    HorsePendingVideo hpv;

                    if (HorsePendingVideo.TryCreate(pendingVideo, out hpv))
                    {
                        pendingVideos.Add(hpv);
                    }
                }

                foreach (var pendingVideo in pendingVideos)
                {
                    int videoIntroID;
                    int videoOutroID;

                    // Read again for each video; a positive ID means an intro or outro is
                    // configured, which governs the note step below.
                    FileSetting.TryGetIntegerSettingValue("VideoIntroID", App.Settings.BusinessID, out videoIntroID);
                    FileSetting.TryGetIntegerSettingValue("VideoOutroID", App.Settings.BusinessID, out videoOutroID);

                    var originalVideoPath = pendingVideo.Video.GetAdjustedFullFilePath();
                    // Get the quality from the pending video entry.
                    var quality = VideoCompressor.VideoQualityMap[pendingVideo.Video.Quality];

                    // Compress video
                    var tempVideoPath = GetTempFile("mp4");
                    var compressor = new VideoCompressor(originalVideoPath);

                    // Note: vidsize parameter in ffmpeg is handled by its own class via a VideoQuality parameter.
                    await compressor.CompressAsync(tempVideoPath, quality);

                    if (cancellationToken.IsCancellationRequested) { break; }

                    // One upload per horse, so a video tagged with three horses is sent three
                    // times and yields three photo records.
                    foreach (var horse in pendingVideo.Horses)
                    {
                        // Upload video and create a photo object.
                        var photo = await Task.Run(() =>
                            App.Data.WebApi.UploadPhoto(
                                App.Data.Config.UserID, App.Data.Config.Password,
                                entityID: horse.HorseID, entityType: "Horse",
                                photoDate: pendingVideo.Video.Date,
                                extension: ".mp4",
                                fileType: "Video",
                                title: pendingVideo.Video.Title ?? "",
                                originalFileName: DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".mp4",
                                fromID: App.Settings.BusinessID,
                                width: null, height: null,
                                fileContents: cloudStorageInfo.Enabled ? null : Convert.ToBase64String(File.ReadAllBytes(tempVideoPath)),
                                clientVersion: App.ClientVersion, saleID: null)
                            );

                        // Upload video to cloud.
                        if (cloudStorageInfo.Enabled)
                        {
                            // With cloud storage the photo record is created without contents
                            // first; the file is then streamed under the returned PhotoID and
                            // extension, and UnexpirePhoto is called with the token the upload
                            // returns.
                            var cloudClient = new TalrotoPremierCloudStorageV2Client();
                            string cloudToken;
                            using (var stream = File.OpenRead(tempVideoPath))
                            {
                                cloudToken = await Task.Run(() =>
                                    cloudClient.Upload(
                                        App.Data.Config.ServiceProviderID,
                                        photo.PhotoID,
                                        photo.ImageExtn,
                                        stream)); // This is slow.
                            }
                            await Task.Run(() =>
                                App.Data.WebApi.UnexpirePhoto(
                                    App.Data.Config.UserID, App.Data.Config.Password,
                                    photo.PhotoID, cloudToken, App.ClientVersion)
                                );

                        }


                        // Create Notes - may choose to disable this via app settings.
                        if (createAndSendNotes)
                        {

                            try
                            {
                                // Avoid adding notes for intro/outro unless skipping them
                                if ((videoIntroID == 0 || pendingVideo.Video.SkipIntro) &&
                                    (videoOutroID == 0 || pendingVideo.Video.SkipOutro))
                                {
                                    foreach (var owner in App.Data.TalrotoSql.GetOwnerFields(horseID: horse.HorseID, parentBusinessID: App.Settings.BusinessID).Owners)
                                    {
                                        var note = NoteBundleMessageHandler.CreateVideoDepositedNote(horse, owner, quality);
                                        // One note per owner of each horse, each sent in its own
                                        // InsertNotes call through WebApiServices.Call.
                                        WebApiServices.Call(() => App.Data.WebApi.InsertNotes(App.Data.Config.UserID, App.Data.Config.Password, new[] { note }, App.ClientVersion));
                                    }
                                }
                            }
                            catch
                            {
                                // Errors caught by WebApiService
                            }
                        }
                    }

                    try
                    {
                        // Deleted only after every horse's upload and notes have run.
                        File.Delete(tempVideoPath);                      // Delete temp file with new name.
                    }
                    finally
                    { }

                    // Remove this pending upload - platform independent because we are using file system.
                    App.Data.Local.PendingVideos.Delete(pendingVideo.Video);
                    // Update this activity's view of the file system.
                    await this.FillTable();
                }
            }
            finally
            {
                // Released before the buttons are re-enabled and the title restored.
                UploadSemaphore.Release();
                this.SetPublishButtonEnabled(true);
                this.OnPublishFinished();
            }
        }

        /// <summary>
        /// Sets IsEnabled on every PublishButtonCell in all sections, and the text colour follows
        /// through OnPropertyChanged; does nothing before a table has been built.
        /// </summary>
        private void SetPublishButtonEnabled(bool enabled)
        {
            // Enable the publish buttons.
            if (TableView.Root != null)
            {
                foreach (var section in TableView.Root)
                {
                    foreach (var button in section.OfType<PublishButtonCell>())
                    {
                        button.IsEnabled = enabled;
                    }
                }
            }
        }

        void OnPublishStarted(bool createAndSendNotes)
        {
            // The title shows which mode is running until OnPublishFinished restores the default.
            Title = createAndSendNotes ? "Uploading and sending videos" : "Uploading videos";
        }

        void OnPublishFinished()
        {
            Title = DefaultPageTitle;
        }
    }
}
