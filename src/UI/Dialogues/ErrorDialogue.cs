/*
 * Shows a modal alert with OK or Yes/No buttons plus a Details button that opens the exception
 * text. ShowAsync awaits the chosen button, and leaving the details view re-shows the main alert.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AldeTro.UI.Dialogues
{
    public class ErrorDialogue
    {
        public string Title { get; }
        public string Text { get; }
        public ErrorDialogueButtons Buttons { get; }
        public Exception Exception { get; }

        public ErrorDialogue(string title, string text, ErrorDialogueButtons buttons, Exception exception)
        {
            // Required because Details displays Exception.ToString().
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            Title = title;
            Text = text;
            Buttons = buttons;
            Exception = exception;
        }

        public async Task<ErrorDialogueResult> ShowAsync()
        {
            ErrorDialogueResult? result;
            // Each pass builds a fresh alert and TaskCompletionSource, so SetResult is called at
            // most once per source.
            do
            {
                var retryTCS = new TaskCompletionSource<ErrorDialogueResult?>();
                var alert = new AlertDialog.Builder(AldeTroApplication.TopLevelActivity);
                alert.SetTitle(Title ?? "");
                alert.SetMessage(Text ?? "");
                alert.SetCancelable(false);

                // Only OK and YesNo get buttons; any other Buttons value throws
                // InvalidOperationException.
                if (Buttons == ErrorDialogueButtons.OK)
                    alert.SetNegativeButton("Ok", (s, e) => retryTCS.SetResult(ErrorDialogueResult.OK));
                else if (Buttons == ErrorDialogueButtons.YesNo)
                {
                    alert.SetPositiveButton("Yes", (s, e) => retryTCS.SetResult(ErrorDialogueResult.Yes));
                    alert.SetNegativeButton("No", (s, e) => retryTCS.SetResult(ErrorDialogueResult.No));
                }
                else throw new InvalidOperationException();

                alert.SetNeutralButton("Details", (s, e) =>
                {
                    var detailsAlert = new AlertDialog.Builder(AldeTroApplication.TopLevelActivity);
                    detailsAlert.SetTitle("Details");
                    detailsAlert.SetMessage(Exception.ToString());
                    detailsAlert.SetCancelable(false);
                    // A null result means "go back", and the loop condition then rebuilds and
                    // re-shows the main alert.
                    detailsAlert.SetNegativeButton("Back", (_1, _2) => retryTCS.SetResult(null));
                    detailsAlert.Show();
                });

                alert.Show();
                // This awaits a button click. Android closes the main alert when any of its
                // buttons is pressed, including Details.
                result = await retryTCS.Task;
            } while (result == null);
            return result.Value;
        }
    }
}
