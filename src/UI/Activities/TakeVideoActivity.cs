/*
 * Records a video for one horse with the device camera, moves it to the public Movies folder and
 * can upload it. OnCreate looks up the horse and registers as the preview surface's callback.
 * SurfaceCreated and OnResume call PrepareRecorder, which opens the camera, starts the preview and
 * sets up a MediaRecorder that writes to a temp file. Stopping moves that file to a named file in
 * Movies and marks the recorder unprepared, so the next recording starts fresh. Pausing or losing
 * the surface releases the camera, and the menu plays the saved file or uploads it through
 * SaveVideo.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Provider;
using AldeTro.Util;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Take Video", ScreenOrientation = ScreenOrientation.Landscape)]
    public class TakeVideoActivity : AldeTroActivity, ISurfaceHolderCallback
    {
        public static class Args
        {
            public const string HorseId = "HorseId";
        }

        public static void Start(Context context, int horseId)
        {
            var i = new Intent(context, typeof(TakeVideoActivity));
            i.PutExtra(Args.HorseId, horseId);
            context.StartActivity(i);
        }

        /// <summary>
        /// Horse found in OnCreate; its name forms the saved file name and its ID goes with the
        /// upload.
        /// </summary>
        private Horse Horse;
        /// <summary>
        /// Path of the last stopped recording; empty until one finishes, which play and save both
        /// check.
        /// </summary>
        private string FileLocation;
        /// <summary>
        /// Output of the recording in progress, moved to FileLocation on stop.
        /// </summary>
        private string TempFileName;
        private MediaRecorder Recorder;
        private Camera Cam;
        /// <summary>
        /// True once Recorder.Prepare succeeded; cleared on stop, on surface loss and when the
        /// camera is released, so PrepareRecorder builds a new recorder next time.
        /// </summary>
        private bool IsRecorderPrepared;
        private bool IsRecording;
        private bool HasSurface;
        private ISurfaceHolder SurfaceHolder;
        /// <summary>
        /// Passed to SetVideoEncodingBitRate, in bits per second.
        /// </summary>
        const int BitRate = 400000;
        /// <summary>
        /// Width and Height replace the frame size of the high-quality profile and are also sent
        /// with the upload.
        /// </summary>
        const int Width = 640;
        const int Height = 480;
        ImageButton RecordButton;
        ImageButton StopButton;

        /// <summary>
        /// Characters replaced by '_' in the horse name before it is used as a file name, space
        /// included.
        /// </summary>
        static char[] ILLEGAL_CHARACTERS = { '/', '\n', '\r', '\t', '\0', '\f', '`', '?', '*', '\\', '<', '>', '|', '\"', ':', ' ' };

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TakeVideoScreen);
            int horseId = this.Intent.GetIntExtra(Args.HorseId, 0);
            this.Horse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == horseId);
            if (Horse == null)
            {
                // Thrown when no horse has the passed ID; a missing extra reads as 0.
                throw new System.ArgumentException("HorseId is 0");
            }

            RecordButton = FindViewById<ImageButton>(Resource.Id.RecordButton);
            StopButton = FindViewById<ImageButton>(Resource.Id.StopButton);
            RecordButton.Click += (_, e) =>
            {
                StartRecording();
            };
            StopButton.Click += (_, e) =>
            {
                StopRecording();
                MessageBox.Show("Recording Saved!");
            };
            // Stop is visible only while recording; StartRecording and StopRecording swap the two
            // buttons.
            StopButton.Visibility = ViewStates.Invisible;

            var surfaceView = this.FindViewById<SurfaceView>(Resource.Id.VideoView);
            SurfaceHolder = surfaceView.Holder;
            SurfaceHolder.AddCallback(this);
            SurfaceHolder.SetType(SurfaceType.PushBuffers);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // DisposeCamera also clears IsRecorderPrepared, so OnResume builds a new recorder.
            DisposeCamera();
        }

        /// <summary>
        /// The camera released on pause is opened again while the preview surface still exists.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // HasSurface stays false until SurfaceCreated first runs, and that callback then does
            // the preparing.
            if (HasSurface)
                PrepareRecorder();
        }

        private void StartRecording()
        {
            // Does nothing if a prepared recorder already exists; if preparing fails, the start is
            // skipped.
            PrepareRecorder();
            if (IsRecorderPrepared)
            {
                if (!IsRecording)
                {
                    Recorder.Start();
                    IsRecording = true;
                    RecordButton.Visibility = ViewStates.Invisible;
                    StopButton.Visibility = ViewStates.Visible;
                }
            }
        }

        private void StopRecording()
        {
            if (IsRecording)
            {
                Recorder.Stop();
                IsRecording = false;
                RecordButton.Visibility = ViewStates.Visible;
                StopButton.Visibility = ViewStates.Invisible;

                string title = Horse.Name;
                // A name "A b/c" becomes "A_b_c", and the file is then "A_b_c_" plus a 14-digit
                // year-to-second timestamp and ".mp4".
                foreach (char c in title.Where(c => ILLEGAL_CHARACTERS.Contains(c)))
                {
                    title = title.Replace(c, '_');
                }
                string fileName = title + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".mp4";
                var directory = Android.OS.Environment.DirectoryMovies;
                var externalDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(directory);
                FileLocation = Path.Combine(externalDirectory.Path, fileName);
                // The temp path is left empty, and PrepareRecorder asks for a new temp file for
                // the next recording.
                File.Move(this.TempFileName, FileLocation);

                // Makes the next StartRecording build a new recorder and output file.
                IsRecorderPrepared = false;
            }
        }

        private void PrepareRecorder()
        {
            if (!IsRecorderPrepared)
            {
                // Releases the previous recorder before replacing it.
                if (Recorder != null)
                {
                    Recorder.Release();
                }
                Recorder = new MediaRecorder();
                try
                {
                    if (Cam == null)
                    {
                        // The camera is kept across preparations and reopened only after
                        // DisposeCamera has cleared it.
                        Cam = Camera.Open();
                    }
                    Cam.SetPreviewDisplay(SurfaceHolder);
                    Cam.StartPreview();

                    Recorder.SetPreviewDisplay(SurfaceHolder.Surface);
                    // The camera must be unlocked before MediaRecorder can take it over;
                    // DisposeCamera locks it again before releasing.
                    Cam.Unlock();

                    Recorder.SetCamera(Cam);

                    // The profile's resolution is replaced with 640 by 480; the sources must be
                    // set before SetProfile, and the frame rate and bit rate set after it replace
                    // the profile's values.
                    CamcorderProfile Profile = CamcorderProfile.Get(CamcorderQuality.High);
                    Profile.VideoFrameHeight = Height;
                    Profile.VideoFrameWidth = Width;
                    Recorder.SetAudioSource(AudioSource.Default);
                    Recorder.SetVideoSource(VideoSource.Camera);
                    Recorder.SetProfile(Profile);
                    Recorder.SetVideoFrameRate(30);
                    Recorder.SetVideoEncodingBitRate(BitRate);

                    TempFileName = Path.GetTempFileName();
                    Recorder.SetOutputFile(TempFileName);

                    Recorder.Prepare();
                    IsRecorderPrepared = true;
                }
                catch (Exception)
                {
                    // Any failure in opening or configuring leaves IsRecorderPrepared false, so
                    // StartRecording does not start.
                    AldeTro.MessageBox.Show("Camera not ready");
                }
            }
        }

        private void DisposeCamera()
        {
            try
            {
                // Only a non-null camera is released; errors here are written to the console and
                // not rethrown, so pause and stop carry on.
                var tryingCam = Cam;
                if (tryingCam != null)
                {
                    tryingCam.Lock();
                    tryingCam.StopPreview();
                    tryingCam.Release();
                    Cam = null;
                    IsRecorderPrepared = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Uploads the recorded file under the given title; the empty-path and empty-file checks
        /// return early, and finally still dismisses the spinner. The upload runs on a worker
        /// thread while the stream stays open, and success shows a message and closes the activity.
        /// </summary>
        private async void SaveVideo(string title)
        {
            var progress = new ProgressDialog(this);
            progress.SetMessage("Saving...");
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            try
            {
                if (string.IsNullOrEmpty(FileLocation))
                {
                    UIUtil.ShowAlert(this, "Please record a video!");
                    return;
                }

                using (var fs = File.OpenRead(FileLocation))
                {
                    if (fs.Length == 0)
                    {
                        UIUtil.ShowAlert(this, "File Empty");
                        return;
                    }

                    await Task.Run(() =>
                    {
                        DocumentAndPhotoActivity.SaveMedia(Horse.HorseID, title, ".mp4", "Video", new StreamOrBytes(fs), Height, Width); 
                    });
                }

                MessageBox.Show("Video Successfully Uploaded!");
                Finish();
            }
            catch (Exception ex)
            {
                UIUtil.ShowAlert(this, "Error Saving Video, Please check your internet and try again\n" + ex.ToString());
            }
            finally
            {
                progress.Dismiss();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.TakeVideoMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_play:
                    if (string.IsNullOrEmpty(FileLocation))
                    {
                        MessageBox.Show("Please record a video!");
                    }
                    else
                    {
                        Intent intent = new Intent(Intent.ActionView);
                        // Hands the saved file to an external viewer as video/mp4.
                        Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(FileLocation));
                        intent.SetDataAndType(uri, "video/mp4");
                        this.StartActivity(intent);
                    }
                    break;

                case Resource.Id.action_save:
                    // Asks for a title and passes the entered value to SaveVideo.
                    UIUtil.PromptStringSingle(this, "Title", "", value =>
                    {
                        SaveVideo(value);
                    });
                    break;

                default:
                    return base.OnOptionsItemSelected(item);

            }
            return true;
        }

        protected override void OnStop()
        {
            // A recording in progress is finished and moved to Movies before the camera and
            // recorder are released.
            if (IsRecording)
            {
                StopRecording();
            }
            DisposeCamera();
            if (Recorder != null)
            {
                Recorder.Release();
            }
            base.OnStop();
        }

        #region ISurfaceHolderCallback
        public void SurfaceChanged(ISurfaceHolder surfaceHolder, Android.Graphics.Format format, int width, int height)
        {
        }

        public void SurfaceCreated(ISurfaceHolder surfaceHolder)
        {
            // The preview can only be shown once the surface exists, so preparing starts here and
            // not in OnCreate.
            HasSurface = true;
            PrepareRecorder();
        }

        public void SurfaceDestroyed(ISurfaceHolder surfaceHolder)
        {
            HasSurface = false;
            // The recorder was bound to the destroyed surface, so it must be prepared again once a
            // new surface appears.
            IsRecorderPrepared = false;
            DisposeCamera();
        }
        #endregion ISurfaceHolderCallback


    }
}
