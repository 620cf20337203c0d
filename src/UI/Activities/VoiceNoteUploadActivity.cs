/*
 * Lists voice notes held in local storage, grouped by recording date. The user can play or delete
 * a note, and the Publish menu item uploads the pending ones. Each row is a VoiceNoteItem carrying
 * its note and an upload status whose icon shows the outcome. PublishAsync reads the rows back
 * from the adapter that RefreshNoteList built. It uploads each row still marked NotStarted on a
 * background task, and after a successful upload it removes the note's file and local record.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AldeTro.Services.VoiceNotes;
using AldeTro.UI.ListTemplate;
using Talroto;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using IoFile = System.IO.File;
using IoPath = System.IO.Path;
using JavaFile = Java.IO.File;
using AndroidApp = Android.App.Application;

namespace AldeTro.UI.Activities {

    [Activity(Label = "Upload Voice Notes", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class VoiceNoteUploadActivity : AldeTroListActivity {

        /// <summary>
        /// Maps a note subtype to its row label; a subtype missing from the map throws
        /// KeyNotFoundException when the list is built.
        /// </summary>
        private static readonly Dictionary<NoteSubType, string> VOICE_NOTE_TYPES = new Dictionary<NoteSubType, string> {
            { NoteSubType.Progress, "Progress" },
            { NoteSubType.PreRace, "Pre-race" },
            { NoteSubType.PostRace, "Post-race" },
        };

        private class VoiceNoteItem : ImageTextCell {

            public readonly VoiceNote VoiceNote;

            private UploadStatus _uploadStatus;
            /// <summary>
            /// The setter picks the icon for the status: none for NotStarted, a success image, or a
            /// cancel image. An unknown value throws before the field is written, so the old status
            /// stays.
            /// </summary>
            public UploadStatus UploadStatus {
                get { return _uploadStatus; }
                set {
                    switch (value) {
                        case UploadStatus.NotStarted:
                            ImageResourceID = 0;
                            break;
                        case UploadStatus.Success:
                            ImageResourceID = Resource.Drawable.success_48;
                            break;
                        case UploadStatus.Failure:
                            ImageResourceID = Resource.Drawable.cancel_48;
                            break;
                        default:
                            throw new InvalidOperationException("Unknown UploadStatus.");
                    }
                    _uploadStatus = value;
                }
            }

            /// <summary>
            /// A null note is rejected, and a new row starts as NotStarted with no icon.
            /// </summary>
            public VoiceNoteItem(string caption, string value, VoiceNote voiceNote) : base(caption, value) {
                if (voiceNote == null) {
                    throw new ArgumentNullException("VoiceNote");
                }
                this.VoiceNote = voiceNote;
                this.UploadStatus = UploadStatus.NotStarted;
            }
        }

        private enum UploadStatus {
            NotStarted,
            Success,
            Failure
        }

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ListViewLayout);

            RefreshNoteList();
        }

        /// <summary>
        /// Rebuilds the whole list from local storage. Notes are grouped by the date part of
        /// MediaDate, and each date's short string becomes the section header. Because the rows are
        /// new, a rebuild resets every upload status to NotStarted.
        /// </summary>
        private void RefreshNoteList() {

            TableRoot root = new TableRoot();

            foreach (var gp in App.Data.Local.VoiceNotes.GroupBy(k => k.MediaDate.Date)) {
                
                TableSection section = new TableSection(gp.Key.ToShortDateString());

                foreach (var gpVoice in gp)
                {

                    VoiceNote voiceNote = gpVoice;

                    // First throws InvalidOperationException when no horse has the note's HorseID.
                    Horse horse = App.Data.TalrotoSql.Horses.First(h => h.HorseID == voiceNote.HorseID);
                    string voiceNoteType = VOICE_NOTE_TYPES[voiceNote.VoiceNoteType];

                    VoiceNoteItem item = new VoiceNoteItem(horse.Name, voiceNoteType, voiceNote);

                    item.Tapped += () => {
                        PlayVoiceNote(item.VoiceNote.FileName);
                    };

                    item.LongClick += () => {
                        var builder = new AlertDialog.Builder(this);
                        builder.SetItems(new[] { "Play", "Delete" }, (s, e) => {
                            switch (e.Which) {
                                case 0:
                                    PlayVoiceNote(item.VoiceNote.FileName);
                                    break;
                                case 1:
                                    // If the files directory cannot be resolved, nothing is
                                    // deleted. Otherwise the local record is removed before the
                                    // file, and the list is rebuilt so the row disappears.
                                    JavaFile externalFilesDir = GetExternalFilesDir(null);
                                    if (externalFilesDir == null) {
                                        MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                                        return;
                                    }

                                    string path = IoPath.Combine(externalFilesDir.AbsolutePath, item.VoiceNote.FileName);
                                    App.Data.Local.VoiceNotes.Delete(item.VoiceNote);
                                    IoFile.Delete(path);
                                    RefreshNoteList();
                                    break;
                            }
                        });
                        builder.Show();

                    };

                    section.Add(item);
                }
                root.Add(section);
            }

            ListAdapter = root;
                
        }

        /// <summary>
        /// Opens the note in an external audio app. The URI comes from the FileProvider registered
        /// under the package name plus ".provider", with read permission granted, so the other app
        /// can read this app's file. The method stops with a message if the files directory is
        /// unavailable.
        /// </summary>
        private void PlayVoiceNote(string fileName) {

            var intent = new Intent();
            intent.SetAction(Android.Content.Intent.ActionView);
            JavaFile externalFilesDir = GetExternalFilesDir(null);
      
            if (externalFilesDir == null)
            {
                  MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                  return;
            }
            string path = IoPath.Combine(externalFilesDir.AbsolutePath, fileName);
            var fileUri = Android.Support.V4.Content.FileProvider.GetUriForFile(this.ApplicationContext, this.ApplicationContext.PackageName + ".provider", new Java.IO.File(path));
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetDataAndType(fileUri, "audio/*");
            StartActivity(intent);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.Publish, menu);
            return true;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.Publish) {
                PublishAsync();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Being async void, it runs on the UI thread between awaits, so it can update rows and the
        /// dialog directly.
        /// </summary>
        private async void PublishAsync() {

            JavaFile dir = GetExternalFilesDir(null);
            if (dir == null) {
                MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                return;
            }

            ProgressDialog progressDialog = new ProgressDialog(this);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            progressDialog.SetTitle("Uploading...");
            progressDialog.Show();
            
            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
#pragma warning disable CA1416 // "'PowerManager.NewWakeLock(WakeLockFlags, string?)' is unsupported on: 'android' 31.0 and later
            // A full wake lock keeps the device awake during the uploads; it is released in
            // finally and disposed by the using block.
            using (PowerManager.WakeLock wakeLock = pm.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.OnAfterRelease, "UploadVoiceNotes")) {
                wakeLock.Acquire();
                try {

                    // These casts rely on RefreshNoteList having set a TableRoot whose rows are
                    // all VoiceNoteItem.
                    var root = (TableRoot)ListAdapter;

                    // Only NotStarted rows are taken, so rows that already failed are skipped
                    // until the list is rebuilt.
                    var itemsToProcess = root.Adapters.SelectMany(a => a.Cast<VoiceNoteItem>())
                        .Where(i => i.UploadStatus == UploadStatus.NotStarted).ToArray();

                    int totalItemsToProcess = itemsToProcess.Length;

                    int itemsProcessedSoFar = 0;

                    foreach (var item in itemsToProcess) {

                        VoiceNote voiceNote = item.VoiceNote;
                        string path = IoPath.Combine(dir.AbsolutePath, voiceNote.FileName);

                        var horse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == voiceNote.HorseID);
                        if (horse == null) {
                            // A missing horse ends the whole loop through the outer catch, leaving
                            // the remaining notes untried.
                            throw new InvalidOperationException("Horse not found.");
                        }

                        // Pre-race and post-race notes are published by NominationID, progress
                        // notes by HorseID, each dated today. The file and the local record are
                        // deleted only after the upload returns, so a failed upload keeps both for
                        // a later try.
                        Task task = Task.Run(async () => {

                            using (var stream = IoFile.OpenRead(path)) {
                                Console.WriteLine("About to call web service.");

                                VoiceNotesWebApiClient voiceNoteClient = new VoiceNotesWebApiClient {
                                    Credentials = new NetworkCredential(App.Data.Config.UserID, App.Data.Config.Password),
                                };

                                switch (voiceNote.VoiceNoteType) {
                                    case NoteSubType.PreRace:
                                        await Task.Run(() => voiceNoteClient.PublishPreRaceVoiceNote(voiceNote.NominationID, voiceNote.FileName, stream, DateTime.Now.Date, App.Data.Config.SignatureID, true));
                                        break;
                                    case NoteSubType.PostRace:
                                         await Task.Run(() => voiceNoteClient.PublishPostRaceVoiceNote(voiceNote.NominationID, voiceNote.FileName, stream, DateTime.Now.Date, App.Data.Config.SignatureID, true));
                                        break;
                                    case NoteSubType.Progress:
                                        await Task.Run(() => voiceNoteClient.PublishProgressVoiceNote(voiceNote.HorseID, voiceNote.FileName, stream, DateTime.Now.Date, App.Data.Config.SignatureID, true));
                                        break;
                                    default:
                                        // An unknown type faults the task, which marks the row as
                                        // Failure.
                                        throw new Exception("Unrecognized voice note type: " + voiceNote.VoiceNoteType);
                                }
                                
                            }
                            Console.WriteLine("All done. Deleting files.");
                            IoFile.Delete(path);
                            App.Data.Local.VoiceNotes.Delete(voiceNote);
                        });
                        try {
                            await task;
                            item.UploadStatus = UploadStatus.Success;
                        } catch (Exception) {
                            // A faulted task marks the row Failure; any other exception, such as a
                            // cancellation, puts it back to NotStarted. Either way the loop goes
                            // on to the next note.
                            if (task.IsFaulted) {
                                item.UploadStatus = UploadStatus.Failure;
                            } else {
                                item.UploadStatus = UploadStatus.NotStarted;
                                Console.WriteLine("Unhandled horse image upload task status.");
                            }
                        }

                        // The notify call redraws the status icons. The counter is incremented
                        // before the call, so with 4 items the calls get 1/4, 2/4, 3/4 and then
                        // 4/4.
                        root.NotifyDataSetChanged();
                        progressDialog.Progress = Percentage.Calculate(++itemsProcessedSoFar, totalItemsToProcess);

                    }
                        } catch (Exception) {
                    // The dialog is dismissed here and again in finally.
                    MessageBox.Show("Error Uploading. Please try again.");
                    progressDialog.Dismiss();
                } finally {
                    progressDialog.Dismiss(); 
                    wakeLock.Release();
                }
            }
#pragma warning restore CA1416 // "'PowerManager.NewWakeLock(WakeLockFlags, string?)' is unsupported on: 'android' 31.0 and later
        }

    } // end class
} // end namespace
