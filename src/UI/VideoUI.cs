/*
 * Adds picked videos to the local pending-upload table and offers a quality picker. A picked video
 * that isn't a plain file is first copied out of the media library into a timestamped temp file.
 * Intro and outro skipping is decided from per-business settings. The quality picker offers only
 * the qualities for which VideoCompressor gives an estimate, with each button setting the returned
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using AldeTro.Composites;
using AldeTro.Data;
using AldeTro.Data.Tables;
using AldeTro.Models;
using AldeTro.UI.ViewBy;
using Plugin.Media;
using static Android.Provider.MediaStore;

namespace AldeTro.UI
{
    public static class VideoUI
    {
        public const int VIDEO_VALID_BUT_SIZE_UNKNOWN = -1;

        public static async Task PromptUserToAddPendingVideoAsync(int[] horseIDs)
        {
            var media = await CrossMedia.Current.PickVideoAsync();
            // A null result from PickVideoAsync, such as when the picker is dismissed, ends the
            // flow with no confirmation shown.
            if (media == null)
                return;

            string title = "";
            if (await PromptUserToAddPendingVideoAsync(title, "", media.AlbumPath, horseIDs))
            {
                ShowPostPendingVideoAddConfirmation();
            }
        }

        public static async Task<bool> PromptUserToAddPendingVideoAsync(string title, string fileName, string filePath, int[] horseIDs)
        {
            // Quality is always High here; PromptForQualityAsync is not called on this path.
            VideoQuality? quality = VideoQuality.High;

            await Task.Yield();

            // Must be a media library URI not an absolute file URI.
            if (!File.Exists(filePath))
            {
                var activity = AldeTroApplication.TopLevelActivity;
                var contentUri = Android.Net.Uri.Parse(filePath);
                var contentResolver = activity.ContentResolver;
                // This value is the extension for the content's MIME type, and it becomes the temp
                // file's extension.
                var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetExtensionFromMimeType(contentResolver.GetType(contentUri));
                var extension = Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(contentUri.Path);

                var tempDirectory = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMovies).AbsolutePath, "temp");
                Directory.CreateDirectory(tempDirectory);

                string tempPath;
                // Names have one-second resolution, such as yyyyMMdd_HHmmss.mp4, so on a clash the
                // loop sleeps a second and retries until the name is free.
                while (true)
                {
                    tempPath = Path.Combine(tempDirectory, string.Format("{0:yyyyMMdd_HHmmss}.{1}", DateTime.Now, mimeType));
                    if (!File.Exists(tempPath))
                        break;

                    Thread.Sleep(1000);
                }

                // Copies the content stream into the new temp file, which then replaces filePath
                // for the pending record.
                using (var inputStream = contentResolver.OpenInputStream(contentUri))
                using (var outputStream = File.Create(tempPath))
                    inputStream.CopyTo(outputStream);

                filePath = tempPath;
            }

            // Intro and outro settings are read for the current business; SkipIntro and SkipOutro
            // become true when the resulting ID is 0.
            FileSetting.TryGetIntegerSettingValue("VideoIntroID", App.Settings.BusinessID, out int videoIntroID);
            FileSetting.TryGetIntegerSettingValue("VideoOutroID", App.Settings.BusinessID, out int videoOutroID);

            var pendingVideo = new PendingVideo
            {
                Date = DateTime.Today,
                Title = title,
                FileName = fileName,
                FilePath = filePath,
                HorseIDs = horseIDs,
                Quality = quality.Value,
                SkipIntro = videoIntroID == 0,
                SkipOutro = videoOutroID == 0,
            };

            // After the insert the method returns true on every path, so the caller always shows
            // the confirmation.
            App.Data.Local.PendingVideos.Insert(pendingVideo);

            return true;
        }

        public static void ShowPostPendingVideoAddConfirmation()
        {
            MessageBox.Show("Marked for upload. Upload from documents or go to Main Menu > Upload Videos to publish.");
        }

        public static async Task<VideoQuality?> PromptForQualityAsync(string filePath)
        {
            var dialog = new PopUpDialog { Title = "Quality" };

            VideoQuality? quality = null;

            var compressor = new VideoCompressor(filePath);
            var maxSize = double.MaxValue;

            // Trace with the shown estimates: Original gives null and is skipped; High gives -1,
            // which is below MaxValue, so a "High" button is added and maxSize becomes 0; Low
            // gives -1, which is below 0, so "Low" is added too.
            foreach (var q in new[] { VideoQuality.Original, VideoQuality.High, VideoQuality.Low })
            {
                var estimatedSize = await compressor.GetEstimatedSizeInMbAsync(q);

                if (!estimatedSize.HasValue)
                    continue;

                if (estimatedSize.Value >= maxSize)
                    continue;

                // The sentinel -1 shows just the quality name; a real estimate such as 12.3 shows
                // "High (12.3 MB)".
                var buttonText = (estimatedSize.Value == VIDEO_VALID_BUT_SIZE_UNKNOWN) ? q.ToString() : $"{q} ({estimatedSize.Value:###,###,##0.#} MB)";
                dialog.Buttons.Add(buttonText, () => quality = q);

                // Clamping at 0 keeps the -1 sentinel from blocking later options while still
                // requiring real estimates to shrink.
                maxSize = Math.Max(estimatedSize.Value, 0);
            }

            dialog.PreferSheetLayout = true;
            await dialog.ShowDialogAsync();

            // Stays null if the dialog closes without a quality button being pressed.
            return quality;
        }
    }
}
