/*
 * Downloads a report from a URL into memory while showing percent progress. It writes the report
 * to the path AdHocReportModel gives for the report's title and can then open that file as a PDF.
 * LoadDataAsync returns a Task driven by a TaskCompletionSource that the async void worker
 * completes, cancels or faults. OpenReportAsync reads the file at Path, so it belongs after a
 * successful download. Back or any Cancel call cancels CtSource, whose token the read loop checks
 * after each chunk.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AldeTro.Models.Reports;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Console = System.Console;
using Environment = Android.OS.Environment;

namespace AldeTro.UI.Dialogues
{
    public class ReportDownloadingDialogue : ProgressDialog
    {
        private readonly CancellationTokenSource CancellationTokenSource;
        private readonly string Url;
        private readonly string Path;
        /// <summary>
        /// Created anew by each LoadDataAsync and null until then, hence the null-conditional
        /// cancels.
        /// </summary>
        private CancellationTokenSource CtSource;
        private CancellationToken Ct;



        public ReportDownloadingDialogue(Context context, AdHocReport report, string url) : base(context)
        {
            string path = AdHocReportModel.GetPath(report.Title);

            Url = url ?? throw new ArgumentNullException(nameof(url));
            Path = path ?? throw new ArgumentException("Could not resolve path");

            CancellationTokenSource = new CancellationTokenSource();
            CancelEvent += (s, e) => 
            {
                CancellationTokenSource.Cancel();
                CtSource?.Cancel();
            };

            // Unlike the data-caching dialogue this one may be canceled, and CancelEvent then
            // stops the download through CtSource.
            SetCancelable(true);
            // An empty format hides the numeric count beside the bar, leaving only the percentage.
            SetProgressNumberFormat("");
            SetIcon(2131165282);
            SetProgressStyle(ProgressDialogStyle.Horizontal);
            SetTitle("Downloading report");
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.CtSource?.Cancel();
                this.Cancel();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public Task LoadDataAsync()
        {
            var tcs = new TaskCompletionSource<object>();
            LoadDataAsyncInternal(tcs);
            return tcs.Task;
        }

        private async void LoadDataAsyncInternal(TaskCompletionSource<object> tcs)
        {
            var buffer = new Progress<DownloadBytesProgress>();
            buffer.ProgressChanged += (_, args) =>
            {
                // PercentComplete is a fraction, so 2048 of 8192 bytes gives 0.25 and the bar
                // shows 25.
                this.Progress = (int)(100 * args.PercentComplete);
            };

            CtSource = new CancellationTokenSource();
            Ct = CtSource.Token;
            await CreateDownloadTask(tcs, buffer);
            // This has no effect if the download already set the task canceled or faulted.
            tcs.TrySetResult(new object());
        }

        private async Task<int> CreateDownloadTask(TaskCompletionSource<object> tcs, IProgress<DownloadBytesProgress> progressReporter)
        {
            int receivedBytes = 0;
            WebClient client = new WebClient();
            try
            {
                using (Stream stream = await client.OpenReadTaskAsync(Url))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        try
                        {
                            byte[] buffer = new byte[4096];
                            int d;
                            // The total comes from a "file-size" response header. If it is missing
                            // or not a number, Parse throws and the outer catch faults the task.
                            int totalBytes = Int32.Parse(client.ResponseHeaders["file-size"]);

                            while ((d = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {

                                // Checked after each read, so a chunk read after cancellation is
                                // dropped and nothing is written to Path.
                                Ct.ThrowIfCancellationRequested();

                                ms.Write(buffer, 0, d);
                                receivedBytes += d;

                                if (progressReporter != null)
                                {
                                    var args = new DownloadBytesProgress(Url, receivedBytes, totalBytes);
                                    progressReporter.Report(args);
                                }
                            }

                            // The whole body is buffered and written in one call, replacing any
                            // existing file at Path.
                            File.WriteAllBytes(Path, ms.ToArray());
                        }
                        catch (Exception x) when (x is OperationCanceledException || x is TaskCanceledException)
                        {
                            tcs.TrySetCanceled();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure other than cancellation, including network and header parse errors,
                // lands here and faults the returned task.
                tcs.TrySetException(ex);
            }

            return receivedBytes;
        }

        public async Task OpenReportAsync()
        {
            // Storage permission is checked first and requested only if it is not already granted.
            // A rationale toast is shown when the plugin reports one is advised.
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    Toast.MakeText(Context, "To view files this application needs permission to access storage", ToastLength.Long).Show();
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Storage))
                    status = results[Permission.Storage];
            }

            if (status == PermissionStatus.Granted)
            {
                var file = new Java.IO.File(Path);

                var intent = new Intent(Intent.ActionView);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);
                // GetUriForFile needs a FileProvider declared under the package name plus
                // ".provider" whose paths include Path. The content URI and GrantReadUriPermission
                // let the PDF viewer read the file.
                Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(Context.ApplicationContext, Context.ApplicationContext.PackageName + ".provider", file);
                
                intent.SetDataAndType(uri, "application/pdf");
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                Context.StartActivity(intent);
            }
            else if(status != PermissionStatus.Unknown)
            {
                // Reached for any final status other than Granted or Unknown; Unknown shows no
                // message.
                Toast.MakeText(Context, "Can not access storage", ToastLength.Short).Show();
            }
        }

        public Android.Net.Uri GetUri()
        {
            return Android.Net.Uri.Parse("file:///" + Path);
        }
    }

    class DownloadBytesProgress
    {
        public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes)
        {
            this.Filename = fileName;
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
        }

        public int TotalBytes { get; }
        public int BytesReceived { get; }
        public float PercentComplete
        {
            // A fraction of the total rather than a percentage, so callers multiply by 100.
            get { return ((float)this.BytesReceived / (float)this.TotalBytes); }
        }
        public string Filename { get; }
        /// <summary>
        /// True only when the received byte count equals the header's total exactly.
        /// </summary>
        public bool IsFinished { get { return (this.BytesReceived == this.TotalBytes); } }
    }
}
