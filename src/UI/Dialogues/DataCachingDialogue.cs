/*
 * Shows a horizontal progress dialog while App.Data.RefreshAsync reloads data from the given
 * source, holding a partial wake lock for the duration. LoadDataAsync starts the work and returns
 * a Task driven by a TaskCompletionSource. The async void worker sets that task canceled, faulted
 * or completed, then dismisses the dialog. Back is routed through Cancel, whose CancelEvent
 * cancels the token passed into the refresh.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AldeTro.Composites;
using AldeTro.Data;
using AldeTro.Data.Refresh;

namespace AldeTro.UI.Dialogues
{
    public class DataCachingDialogue : ProgressDialog
    {
        public readonly AldeTroUserSettings UserSettings;
        public readonly DataRefreshSource DataRefreshSource;
        private readonly CancellationTokenSource CancellationTokenSource;

        public DataCachingDialogue(Context context, AldeTroUserSettings userSettings, DataRefreshSource dataRefreshSource) : base(context)
        {
            if (userSettings == null) throw new ArgumentNullException(nameof(UserSettings));
            UserSettings = userSettings;
            DataRefreshSource = dataRefreshSource;

            CancellationTokenSource = new CancellationTokenSource();

            // Cancel() raises this event, so both the Back key and any other Cancel call stop the
            // refresh through the shared token.
            CancelEvent += (s, e) =>
            {
                CancellationTokenSource.Cancel();
            };

            // Automatic cancelling is off, but OnKeyDown still turns Back into a Cancel call.
            SetCancelable(false);
            SetIcon(2131165282);
            SetProgressStyle(ProgressDialogStyle.Horizontal);
            SetTitle(dataRefreshSource == DataRefreshSource.Local ? "Restoring data..." : "Downloading data...");
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.Cancel();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override void Show()
        {
            base.Show();
        }

        public Task LoadDataAsync()
        {

            // The worker is async void, so this source is how callers await it. The worker catches
            // its own exceptions and reports them through the source.
            var tcs = new TaskCompletionSource<object>();
            LoadDataAsyncInternal(tcs);
            return tcs.Task;
        }

        private async void LoadDataAsyncInternal(TaskCompletionSource<object> tcs)
        {

            try
            {
                // This is a snapshot of the current data context, compared by reference in the
                // cancel handler.
                var dataContextAtStart = App.Data.TalrotoSql;
                Progress = 0;
                PowerManager pm = (PowerManager)Context.GetSystemService(Context.PowerService);
                PowerManager.WakeLock wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "ReloadDataCache");
                wakeLock.Acquire();
                try
                {

                    App.Data.Config = UserSettings;
                    try
                    {
                        // Progress<T> posts each report to the synchronization context that is
                        // current when it is built here, so the dialog's Progress is set on that
                        // thread.
                        var progressReporter = new Progress<DataRefreshProgress>(dataRefreshProgress =>
                        {

                            Progress = dataRefreshProgress.PercentComplete;
                        });

                        var ct = CancellationTokenSource.Token;
                        await App.Data.RefreshAsync(DataRefreshSource, progressReporter, ct);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation counts as canceled only if TalrotoSql is still the same
                        // object. If the refresh already swapped it, the outer finally completes
                        // the task normally instead.
                        if (App.Data.TalrotoSql == dataContextAtStart)
                        {
                            Console.WriteLine("Data refresh task canceled.");
                            tcs.TrySetCanceled();
                        }
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                        string message = ex.ToString();
                        // A connection timeout is shown as one short sentence, and any other error
                        // shows the full exception text.
                        if (message.IndexOf("ConnectFailure (Connection timed out)", StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            message = "Server connection timed out.";
                        }
                        AlertDialog.Builder alert = new AlertDialog.Builder(this.Context);
                        alert.SetTitle("Data caching failed");
                        alert.SetMessage(message);
                        alert.SetPositiveButton("OK", (s, e) =>
                        {
                        });
                        alert.Show();
                    }
                }
                finally
                {
                    // The wake lock is released and the dialog dismissed on success, cancel and
                    // error alike.
                    wakeLock.Release();
                    Dismiss();
                }
            }
            finally
            {
                // TrySetResult does nothing if the task was already canceled or faulted above, so
                // callers see success only when neither happened.
                tcs.TrySetResult(new object());
            }
        }

        private void OnCancelRequested(object s, EventArgs e)
        {
            CancellationTokenSource.Cancel();
        }
    }
}
