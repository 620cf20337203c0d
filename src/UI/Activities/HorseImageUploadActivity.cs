/*
 * Lists the horse images queued in the local HorseImages table and uploads them to the web API
 * from the options menu. ReloadList builds one row per stored record, and each row keeps its
 * HorseImage. The image file lives under the app's external files directory, found by joining that
 * directory with the record's FileName. Tapping a row opens the file and long-clicking offers to
 * delete both record and file. Publishing sends each not-yet-attempted row in turn on a worker
 * thread and marks the row with a status icon as it finishes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Environment = Android.OS.Environment;
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Upload Images", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HorseImageUploadActivity : AldeTroListActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.AldeTroList);
            ReloadList();
        }

        /// <summary>
        /// Rebuilds the whole adapter from the local table, so it is also the refresh path after a
        /// delete; every rebuilt row starts as NotStarted, so earlier status icons are not kept.
        /// </summary>
        void ReloadList()
        {
            var section = new TableSection("");
            // Each queued image becomes one row, and the row keeps its HorseImage so the tap,
            // delete and publish handlers act on that record. The horse lookup expects the horse
            // to be in the local Horses table; if it is not, FirstOrDefault returns null and
            // the row gets an empty caption.
            foreach (HorseImage horseImage in App.Data.Local.HorseImages)
            {
                var horseImageItem = new HorseImageItem(
                    App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == horseImage.HorseID)?.Name ?? string.Empty,
                    horseImage.CaptureDate.ToString("dd/MM/yyyy HH:mm"),
                    horseImage);

                horseImageItem.Tapped += () =>
                    {
                        // GetExternalFilesDir returns null when external storage is unavailable,
                        // so each handler checks it before building the file path.
                        var dir = this.GetExternalFilesDir(null);
                        if (dir == null)
                        {
                            MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                            return;
                        }

                        var path = System.IO.Path.Combine(dir.AbsolutePath, horseImage.FileName);
                        UIUtil.ViewImage(this, path);
                    };

                horseImageItem.LongClick += () =>
                    {
                        var alert = new AlertDialog.Builder(this);
                        string[] options = new string[] { "Delete" };
                        // Delete is the only option, so the clicked index is not inspected.
                        alert.SetItems(options, (s, e) =>
                            {
                                var dir = this.GetExternalFilesDir(null);
                                if (dir == null)
                                {
                                    MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                                    return;
                                }

                                var path = System.IO.Path.Combine(dir.AbsolutePath, horseImage.FileName);
                                // The database record is removed first, then the file, then the
                                // list is rebuilt from the table so the row disappears.
                                App.Data.Local.HorseImages.Delete(horseImage);
                                System.IO.File.Delete(path);
                                ReloadList();
                                
                            });
                        alert.Show();
                    };
                
                section.Add(horseImageItem);
            }

            // PublishAsync later casts ListAdapter back to TableSection, so the adapter must
            // remain a single TableSection.
            ListAdapter = section;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.HorseImageUploadMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // PublishAsync is async void, so the menu handler returns true at once while the
            // upload loop carries on in later continuations.
            if (item.ItemId == Resource.Id.action_publish)
            {
                PublishAsync();
                return true;
            }
            else
                return base.OnOptionsItemSelected(item);
        }

        async void PublishAsync()
        {
            var progressDialog = new ProgressDialog(this);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            progressDialog.SetTitle("Uploading...");
            progressDialog.Show();

            var pm = (Android.OS.PowerManager)GetSystemService(PowerService);
            // The wake lock spans the whole batch; the finally block releases it and dismisses the
            // dialog on every exit, including the early return when the directory is null.
            using (var wakeLock = pm.NewWakeLock(Android.OS.WakeLockFlags.ScreenDim, "UploadVoiceNotes"))
            {
                wakeLock.Acquire();
                try
                {
                    var adapter = (TableSection)ListAdapter;
                    // Only NotStarted rows are sent, so Success and Failure rows are skipped if
                    // Publish is tapped again; the list is not rebuilt afterwards, so finished
                    // rows stay visible with their icon.
                    var itemsToProcess = adapter.Cast<HorseImageItem>().Where(i => i.UploadStatus == UploadStatus.NotStarted).ToArray();
                    var itemsToProcessCount = itemsToProcess.Length;
                    int itemsProcessedSoFar = 0;

                    foreach (var item in itemsToProcess)
                    {
                        var horseImage = item.HorseImage;
                        var dir = this.GetExternalFilesDir(null);
                        if (dir == null)
                        {
                            MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                            // Returning here abandons the remaining items, which keep their
                            // NotStarted status.
                            return;
                        }

                        var path = System.IO.Path.Combine(dir.AbsolutePath, horseImage.FileName);

                        // Reading, uploading and deleting run on a worker thread; any exception,
                        // including the missing-horse one below, faults the task and the row is
                        // marked Failure.
                        var uploadTask = Task.Run(() =>
                            {
                                var horse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == horseImage.HorseID);
                                if (horse == null)
                                    throw new InvalidOperationException("Horse not found.");

                                var imageData = File.ReadAllBytes(path);

                                App.Data.WebApi.UploadPhoto(
                                    App.Data.Config.UserID,
                                    App.Data.Config.Password,
                                    horse.HorseID,
                                    "Horse",
                                    horseImage.CaptureDate,
                                    ".jpg",
                                    "Image",
                                    horse.Name + " - " + horseImage.CaptureDate.ToShortDateString(),
                                    horseImage.FileName,
                                    App.Settings.BusinessID,
                                    (int)horseImage.Width,
                                    (int)horseImage.Height,
                                    Convert.ToBase64String(imageData),
                                    App.ClientVersion
                                );
                                // File and record are removed only after UploadPhoto returns, so a
                                // failed upload leaves both in place and they come back as
                                // NotStarted rows the next time the list is built.
                                File.Delete(path);
                                App.Data.Local.HorseImages.Delete(horseImage);
                            });

                        try
                        {
                            // Awaiting each task before starting the next uploads images strictly
                            // in sequence, and the continuation resumes on the UI thread so the
                            // row and adapter can be updated here.
                            await uploadTask;
                            item.UploadStatus = UploadStatus.Success;
                        }
                        catch (Exception)
                        {
                            // A canceled task is not faulted; its row is reset to NotStarted so a
                            // later publish picks it up.
                            if (uploadTask.IsFaulted) item.UploadStatus = UploadStatus.Failure;
                            else
                            {
                                System.Console.WriteLine("Unhandled horse image upload task status.");
                                item.UploadStatus = UploadStatus.NotStarted;
                            }
                        }
                        adapter.NotifyDataSetChanged();

                        // The counter is pre-incremented so the item just finished is counted;
                        // with four items the calls receive 1 of 4, 2 of 4, 3 of 4 and 4 of 4.
                        var progress = Talroto.Percentage.Calculate(++itemsProcessedSoFar, itemsToProcessCount);
                        progressDialog.Progress = progress;
                    }
                }
                finally
                {
                    progressDialog.Dismiss();
                    wakeLock.Release();
                }
            }
        }

        /// <summary>
        /// Drives both the row icon and which rows PublishAsync selects.
        /// </summary>
        enum UploadStatus
        {
            NotStarted,
            Success,
            Failure
        }

        class HorseImageItem : ImageTextCell
        {
            public readonly HorseImage HorseImage;

            UploadStatus _uploadStatus;
            public UploadStatus UploadStatus
            {
                get { return _uploadStatus; }
                // The icon is chosen before the field is stored, so an undefined value throws in
                // the default case and leaves the previous status and icon unchanged.
                set
                {
                    switch (value)
                    {
                        case UploadStatus.NotStarted:
                            ImageResourceID = 0;
                            break;
                        case UploadStatus.Success:
                            ImageResourceID = AldeTro.Resource.Mipmap.tick;
                            break;
                        case UploadStatus.Failure:
                            ImageResourceID = AldeTro.Resource.Mipmap.delete;
                            break;
                        default:
                            throw new InvalidOperationException("Unknown UploadStatus.");
                    }
                    _uploadStatus = value;
                }
            }

            public HorseImageItem(string caption, string value, HorseImage horseImage)
                : base(caption, value)
            {
                if (horseImage == null)
                    throw new ArgumentNullException("HorseImage");

                HorseImage = horseImage;
                // Setting through the property rather than the field gives every new row the
                // NotStarted icon value of 0.
                UploadStatus = UploadStatus.NotStarted;
            }
        }
    }
}
