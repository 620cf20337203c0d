/*
 * Records a voice note for one horse, moves the audio into the app's external files directory and
 * stores a VoiceNote row for it, and steps to the previous or next horse from lists the caller
 * passes. Start packs the IDs and note type into the intent, OnCreate reads them, and
 * ReloadVoiceNotesScreen loads the horse and sets the arrows. Record runs StartRecording,
 * PrepareRecorder and Recorder.Start; Stop runs StopRecording, which names the file and calls
 * Save. The IsRecorderPrepared and IsRecording flags, TempFileName, FileLocation and VoiceNote
 * carry state between these steps.
 */
using System;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

using AldeTro.Composites;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Record Voice")]
    public class RecordVoiceNotesActivity : AldeTroActivity, ISurfaceHolderCallback
    {
        /// <summary>
        /// Intent extra keys; HorseId matches the literal key that Start and OnCreate use.
        /// </summary>
        public static class Args
        {
            public const string HorseId = "HorseId";
            public static string VoiceNoteType = "VoiceNoteType";
            public static string NominationID = "NominationID";
            public static string PrevAndNextHorseIds = "PrevAndNextHorseIds";
            public static string PrevAndNextNomIds = "PrevAndNextNomIds";
        }
        public static class NoteTypes
        {
            public static string Progress = "progress";
            public static string PreRace = "prerace";
            public static string PostRace = "postrace";
        }

        const int REQUEST_COARSE_WRITE_STORAGE = 1;
        const int REQUEST_COARSE_AUDIO = 1;

        /// <summary>
        /// Loaded from the local store by HorseID in ReloadVoiceNotesScreen; its Name feeds the
        /// file name and its HorseID goes into the saved note.
        /// </summary>
        private Horse Horse = null;
        int NominationID { get; set; }
        NoteSubType NoteType = NoteSubType.Progress;
        /// <summary>
        /// Final path of the last recording, set in StopRecording; DiscardRecording uses it to tell
        /// whether anything was recorded.
        /// </summary>
        string FileLocation;
        /// <summary>
        /// Path from Path.GetTempFileName that MediaRecorder writes to until Save moves the file.
        /// </summary>
        string TempFileName;
        /// <summary>
        /// Parallel navigation arrays: entry i of one belongs with entry i of the other. Either may
        /// be null.
        /// </summary>
        int[] PrevAndNextHorseIds;
        int[] PrevAndNextNomIds;
        /// <summary>
        /// Changed by prev/next navigation before the screen reloads.
        /// </summary>
        public int HorseID { get; private set; }
        /// <summary>
        /// Row from the last successful Save; DiscardRecording clears it.
        /// </summary>
        public VoiceNote VoiceNote { get; private set; }

        MediaRecorder Recorder;
        /// <summary>
        /// True from a successful Prepare until the recording stops, so each new recording builds a
        /// fresh MediaRecorder.
        /// </summary>
        bool IsRecorderPrepared = false;
        bool IsRecording = false;

        ImageButton RecordButton;
        ImageButton StopButton;
        ImageButton PlayButton;

        public TextView HorseName;
        public TextView HorseSireDam;
        public TextView HorseDetail;

        private TextView TextTimer;
        /// <summary>
        /// Ticks once a second on a thread-pool thread to drive TextTimer.
        /// </summary>
        private System.Timers.Timer timer;

        private int Mins;
        private int Secs;

        /// <summary>
        /// Nomination overload: no navigation arrays are passed, so both arrows stay hidden.
        /// </summary>
        public static void Start(Context context, int horseId, NoteSubType voiceNoteType, int NominationID)
        {
            Start(context, horseId, voiceNoteType, NominationID, null, null);
        }

        /// <summary>
        /// Horse-list overload: nomination ID 0, with navigation by horse ID.
        /// </summary>
        public static void Start(Context context, int horseId, NoteSubType voiceNoteType, int[] prevAndNextHorseIds)
        {
            Start(context, horseId, voiceNoteType, 0, prevAndNextHorseIds, null);
        }

        /// <summary>
        /// A null array is stored as a null extra and read back as null in OnCreate, which hides
        /// the arrows.
        /// </summary>
        public static void Start(Context context, int horseId, NoteSubType voiceNoteType, int NominationID, int[] prevAndNextHorseIds, int[] prevAndNextNominationIds)
        {
            Intent intent = new Intent(context, typeof(RecordVoiceNotesActivity));
            intent.PutExtra("HorseId", horseId);
            intent.PutExtra(Args.VoiceNoteType, (int)voiceNoteType);
            intent.PutExtra(Args.NominationID, NominationID);
            intent.PutExtra(Args.PrevAndNextHorseIds, prevAndNextHorseIds);
            intent.PutExtra(Args.PrevAndNextNomIds, prevAndNextNominationIds);
            context.StartActivity(intent);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.RecordVoiceNotes);


            HorseID = Intent.GetIntExtra("HorseId", 0);
            NominationID = Intent.GetIntExtra(Args.NominationID, 0);
            // A missing type extra reads as 0; any value other than the three handled types throws
            // below.
            NoteType = (NoteSubType)Intent.GetIntExtra(Args.VoiceNoteType, 0);
            PrevAndNextHorseIds = Intent.GetIntArrayExtra(Args.PrevAndNextHorseIds);
            PrevAndNextNomIds = Intent.GetIntArrayExtra(Args.PrevAndNextNomIds);

            if (NoteType == NoteSubType.Progress)
            {
                Title = "Progress Voice Note";
            }
            else if (NoteType == NoteSubType.PreRace)
            {
                Title = "Pre-Race Voice Note";
            }
            else if (NoteType == NoteSubType.PostRace)
            {
                Title = "Post-Race Voice Note";
            }
            else
                throw new Exception("Invalid voice note type passed in");

            RecordButton = FindViewById<ImageButton>(Resource.Id.btnRecord);
            StopButton = FindViewById<ImageButton>(Resource.Id.btnStop);
            PlayButton = FindViewById<ImageButton>(Resource.Id.btnPlay);

            HorseName = FindViewById<TextView>(Resource.Id.textViewHorse);
            HorseSireDam = FindViewById<TextView>(Resource.Id.textViewHorseSireDam);
            HorseDetail = FindViewById<TextView>(Resource.Id.textViewHorseDetail);

            RecordButton.Click += (_, e) => StartRecording();
            StopButton.Click += (_, e) =>
            {
                StopRecording();

            };
            // Only Record shows at first; Stop appears while recording and Play after a stop.
            PlayButton.Visibility = ViewStates.Invisible;
            StopButton.Visibility = ViewStates.Invisible;

            // Buttons
            Button prev = FindViewById<Button>(Resource.Id.buttonprevious);
            Button next = FindViewById<Button>(Resource.Id.buttonnext);

            prev.Click += (sender, e) => {

                ShowPrevHorse();
            };

            next.Click += (sender, e) => {

                ShowNextHorse();
            };
            // Loads the horse and sets the arrows; it needs the text views found above.
            ReloadVoiceNotesScreen();

        }




        /// <summary>
        /// Without the microphone permission, this tap only asks for it and records nothing; the
        /// user must tap Record again after granting.
        /// </summary>
        void StartRecording()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Granted)
            {
                PlayButton.Visibility = ViewStates.Invisible;

                TextTimer = FindViewById<TextView>(Resource.Id.txttimer);
                Mins = 0;
                Secs = 0;
                // A fresh one-second timer for each recording, with minutes and seconds reset to
                // zero.
                timer = new System.Timers.Timer();
                timer.Interval = 1000;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();

                PrepareRecorder();
                // Starts only after a successful Prepare, and never twice while a recording runs.
                if (IsRecorderPrepared && !IsRecording)
                {
                    Recorder.Start();
                    IsRecording = true;
                    RecordButton.Visibility = ViewStates.Invisible;
                    StopButton.Visibility = ViewStates.Visible;

                }
            }
            else
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.RecordAudio }, REQUEST_COARSE_AUDIO);
            }
        }

        /// <summary>
        /// Characters replaced by '_' in the horse name before it becomes a file name, covering
        /// path separators, control characters, wildcards and spaces; for example "A/B C" becomes
        /// "A_B_C".
        /// </summary>
        private readonly static char[] ILLEGAL_CHARACTERS = { '/', '\n', '\r', '\t', '\0', '\f', '`', '?', '*', '\\', '<', '>', '|', '\"', ':', ' ' };

        /// <summary>
        /// Play handler: hands the saved file to another app through the FileProvider registered
        /// under the package name plus ".provider", granting read access to the content URI.
        /// </summary>
        private void playingprog(object a, EventArgs e)
        {

            Android.Net.Uri fileUri = FileProvider.GetUriForFile(this.ApplicationContext, this.ApplicationContext.PackageName + ".provider", new Java.IO.File(FileLocation));
            if (fileUri != null)
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.SetDataAndType(fileUri, "audio/*");
                this.StartActivity(intent);

            }
            else
            {
                MessageBox.Show("Please record a video!");
            }
        }

        void StopRecording()
        {
            // Does nothing unless a recording is running, so both OnStop and the Stop button can
            // call it.
            if (IsRecording)
            {
                timer.Stop();

                try
                {
                    Recorder.Stop();
                }
                catch (Exception)
                {
                    // Stop throws when no audio has arrived yet, as when Stop follows Record at
                    // once. Nothing was recorded, so the temp file goes and Save reports that.
                    File.Delete(TempFileName);
                }
                IsRecording = false;
                RecordButton.Visibility = ViewStates.Visible;
                StopButton.Visibility = ViewStates.Invisible;
                PlayButton.Visibility = ViewStates.Visible;

               
                // Removing before adding keeps a single Play handler after several recordings.
                PlayButton.Click -= playingprog;
                PlayButton.Click += playingprog;

                var invalidChars = this.Horse.Name.Where(c => ILLEGAL_CHARACTERS.Contains(c));
                string validName = this.Horse.Name;
                // A character that appears twice is enumerated twice; the second Replace finds
                // nothing and changes nothing.
                foreach (char c in invalidChars) {
                    validName = validName.Replace(c, '_');
                }

                // App-specific external directory; when it is null nothing is saved and the temp
                // file stays where it is.
                var ex = this.GetExternalFilesDir(null);

               if (ex == null)
                {
                    MessageBox.Show("Unable to resolve data directory. Please restart your phone and try again.");
                    IsRecorderPrepared = false;
                    return;
                }
                // For a horse named "Sea Breeze" this gives Sea_Breeze_ followed by the local time
                // as yyyyMMddHHmmss and .mp3. Only this name goes into the row; the directory
                // comes from GetExternalFilesDir.
                string fileName = $"{validName}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.mp3";
                this.FileLocation = Path.Combine(ex.Path, fileName);
               

                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted) {
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted) {

                       Save(fileName);
                    }
                   
                } else {
                     ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage }, REQUEST_COARSE_WRITE_STORAGE);
                   
                    Save(fileName);

                }
                // Cleared so the next Record builds a new MediaRecorder with a new temp file.
                IsRecorderPrepared = false;                
            }
        }

        /// <summary>
        /// Moves the temp recording to its final path and stores a VoiceNote row for the current
        /// horse and nomination, then says so; a failure is shown instead.
        /// </summary>
        private void Save(string fileName)
        {
            try
            {
                // Throws if the temp file was deleted after a failed Stop or if the target already
                // exists; either case lands in the catch.
                File.Move(TempFileName, FileLocation);
                // NominationID is 0 for recordings started from a horse list.
                this.VoiceNote = new VoiceNote
                {
                    FileName = fileName,
                    MediaDate = DateTime.Now,
                    VoiceNoteType = this.NoteType,
                    HorseID = Horse.HorseID,
                    NominationID = NominationID,
                    Expired = false
                };
                App.Data.Local.VoiceNotes.Insert(this.VoiceNote);
                MessageBox.Show("Recording Saved!");
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to save the recording.");
            }
        }

        /// <summary>
        /// Calls run in the order MediaRecorder requires: audio source, output format, output file
        /// and encoder, then Prepare. A failure at any step leaves IsRecorderPrepared false, so
        /// StartRecording does not call Start.
        /// </summary>
        void PrepareRecorder()
        {
            if (!IsRecorderPrepared)
            {
                Recorder = new MediaRecorder();
                    
                try
                {
                    Recorder.SetAudioSource(AudioSource.Mic);
                    Recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                    // Path.GetTempFileName creates an empty, uniquely named file and returns its
                    // path.
                    TempFileName = Path.GetTempFileName();
                    Recorder.SetOutputFile(TempFileName);
                    Recorder.SetAudioEncoder(AudioEncoder.AmrNb);
                    Recorder.Prepare();
                    IsRecorderPrepared = true;

                }
                catch (Exception)
                {
                    MessageBox.Show("Voice record failed.");
                }
            }
        }



        /// <summary>
        /// Runs on a timer thread; the counters update there and only the TextView change is posted
        /// to the UI thread. Example: after 59 seconds the next tick makes Secs 60, which rolls
        /// over to 01:00.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Secs++;
            if (Secs == 60)
            {
                Mins++;
                Secs = 0;
            }

            RunOnUiThread(() =>
            {
                TextTimer.Text = Mins.ToString("00") + ":" + Secs.ToString("00");
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.note, menu);
           
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Discard is the only item handled here; anything else goes to the base class.
            if (item.ItemId == Resource.Id.item_discardnote)
            {
                DiscardRecording();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Removes the row and file only when this screen saved a note; the message shows whenever
        /// a recording path exists, even after an earlier discard.
        /// </summary>
        private void DiscardRecording()
        {
            if (!string.IsNullOrEmpty(FileLocation))
            {
                if (VoiceNote != null) {
                    App.Data.Local.VoiceNotes.Delete(VoiceNote);
                    File.Delete(FileLocation);
                    VoiceNote = null;              
                }
                MessageBox.Show("Voice note discarded.");
            }


        }

        /// <summary>
        /// Leaving the screen stops and saves an active recording, then releases the recorder's
        /// native resources.
        /// </summary>
        protected override void OnStop()
        {
            if (IsRecording)
            {
                StopRecording();
            }

            Recorder?.Release();

            base.OnStop();
        }

        public void SurfaceChanged(ISurfaceHolder surfaceHolder, Android.Graphics.Format format, int width, int height)
        {

        }

        /// <summary>
        /// When invoked as a surface callback, this prepares the recorder early; SurfaceDestroyed
        /// clears the flag so the next Record prepares a new one.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder surfaceHolder)
        {
            PrepareRecorder();
        }

        public void SurfaceDestroyed(ISurfaceHolder surfaceHolder)
        {
            IsRecorderPrepared = false;
        }



        /// <summary>
        /// Finds the current position by nomination ID when nomination IDs were passed, otherwise
        /// by horse ID, and steps one back; the horse ID always comes from the same position in
        /// PrevAndNextHorseIds. The prev arrow is hidden at position 0, which keeps the step in
        /// range.
        /// </summary>
        public void ShowPrevHorse()
        {
            bool usingNomIds = PrevAndNextNomIds != null;

            int currArrIndex = usingNomIds ? System.Array.IndexOf(PrevAndNextNomIds, NominationID) : System.Array.IndexOf(PrevAndNextHorseIds, HorseID);

            int indexToGoTo = currArrIndex - 1;

            var newHorseId = PrevAndNextHorseIds[indexToGoTo];
            var newNomId = usingNomIds ? PrevAndNextNomIds[indexToGoTo] : 0;

            ReInitScreen(newHorseId, newNomId);
        }

        /// <summary>
        /// Same lookup one step forward. Example: nomination IDs [10, 11, 12] with current 11 give
        /// position 1, so position 2 loads PrevAndNextHorseIds[2] with nomination 12.
        /// </summary>
        public void ShowNextHorse()
        {
            bool usingNomIds = PrevAndNextNomIds != null;

            int currArrIndex = usingNomIds ? System.Array.IndexOf(PrevAndNextNomIds, NominationID) : System.Array.IndexOf(PrevAndNextHorseIds, HorseID);

            int indexToGoTo = currArrIndex + 1;

            var newHorseId = PrevAndNextHorseIds[indexToGoTo];
            var newNomId = usingNomIds ? PrevAndNextNomIds[indexToGoTo] : 0;

            ReInitScreen(newHorseId, newNomId);

        }

        /// <summary>
        /// Only the IDs change; recording state and the saved VoiceNote stay as they are.
        /// </summary>
        private void ReInitScreen(int horseId, int nomId)
        {
            this.HorseID = horseId;
            this.NominationID = nomId;

            ReloadVoiceNotesScreen();
        }

        private void ReloadVoiceNotesScreen()
        {
            // A horse missing from the local store throws rather than showing an empty screen.
            this.Horse = App.Data.TalrotoSql.Horses.Where(h => h.HorseID == HorseID).FirstOrDefault();
            if (this.Horse == null)
                throw new ArgumentNullException("Horse");
            HorseName.Text = this.Horse.Name;
            HorseSireDam.Text = this.Horse.Sire + "/" + this.Horse.Dam;
            HorseDetail.Text = this.Horse.GetAgeColourSex(false);
            

            Button prev = FindViewById<Button>(Resource.Id.buttonprevious);
            Button next = FindViewById<Button>(Resource.Id.buttonnext);

            // Arrow visibility uses the same position lookup as navigation: prev hides at the
            // first position and next at the last position of PrevAndNextHorseIds, so both arrays
            // are expected to have the same length.
            if (PrevAndNextHorseIds != null || PrevAndNextNomIds != null)
            {
                bool usingNomIds = PrevAndNextNomIds != null;

                int currArrIndex = usingNomIds ? System.Array.IndexOf(PrevAndNextNomIds, NominationID) : System.Array.IndexOf(PrevAndNextHorseIds, HorseID);

                if (currArrIndex == 0)
                {
                    prev.Visibility = Android.Views.ViewStates.Invisible;
                }
                else
                {
                    prev.Visibility = Android.Views.ViewStates.Visible;
                }

                if (currArrIndex == PrevAndNextHorseIds.Length - 1)
                {
                    next.Visibility = Android.Views.ViewStates.Invisible;
                }
                else
                {
                    next.Visibility = Android.Views.ViewStates.Visible;
                }
            }
            else
            {
                // Without either array there is nothing to step through.
                next.Visibility = Android.Views.ViewStates.Invisible;
                prev.Visibility = Android.Views.ViewStates.Invisible;
            }
        }
    }
}
