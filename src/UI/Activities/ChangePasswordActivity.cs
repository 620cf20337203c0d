/*
 * Lets the user change their password: three fields are checked locally, the old and new passwords
 * go to the web API off the UI thread, and on success the new password is saved in stored user
 * settings and in the in-memory config before the screen closes. The inputs are disabled during
 * the attempt and re-enabled on every path that does not close the screen.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using AldeTro.Composites;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Change Password", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ChangePasswordActivity : AldeTroActivity
    {
        private EditText OldPasswordEditor;
        private EditText NewPassword1Editor;
        private EditText NewPassword2Editor;
        private Button ChangeButton;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ChangePassword);
            this.OldPasswordEditor = FindViewById<EditText>(Resource.Id.txtOldPassword);
            this.NewPassword1Editor = FindViewById<EditText>(Resource.Id.txtNewPassword);
            this.NewPassword2Editor = FindViewById<EditText>(Resource.Id.txtNewPassword2);
            this.ChangeButton = FindViewById<Button>(Resource.Id.btnChange);
            this.ChangeButton.Click += (s, e) => this.ChangePasswordAsync();
        }

        /// <summary>
        /// async void because it is the click handler's target; all failures are caught inside.
        /// </summary>
        private async void ChangePasswordAsync()
        {
            // Disabling the fields and the button first stops a second tap from starting another
            // request while one is running.
            this.OldPasswordEditor.Enabled = false;
            this.NewPassword1Editor.Enabled = false;
            this.NewPassword2Editor.Enabled = false;
            this.ChangeButton.Enabled = false;
            string oldPassword = (this.OldPasswordEditor.Text);
            string newPassword1 = (this.NewPassword1Editor.Text);
            string newPassword2 = (this.NewPassword2Editor.Text);
            if (string.IsNullOrEmpty(oldPassword) ||
                string.IsNullOrEmpty(newPassword1) ||
                string.IsNullOrEmpty(newPassword2))
            {
                MessageBox.Show("Passwords must not be blank.");
            }
            else if (newPassword1 != newPassword2)
            {
                MessageBox.Show("The passwords entered do not match.");
            }
            else
            {
                try
                {
                    // Sent with the user ID and client version; nothing local changes unless this
                    // call returns without throwing.
                    await System.Threading.Tasks.Task.Run(
                        () => App.Data.WebApi.ChangePassword(App.Data.Config.UserID, oldPassword, newPassword1, App.ClientVersion));

                    // Both the persisted settings and App.Data.Config are updated, so later API
                    // calls and the next app start use the new password.
                    AldeTroUserSettings userSettings = App.UserSettingsStore.LoadSettings();
                    userSettings.Password = newPassword1;
                    App.Data.Config.Password = newPassword1;
                    App.UserSettingsStore.SaveSettings(userSettings);
                    MessageBox.Show("Your password has been changed successfully.");
                    this.Finish();
                    // Returning skips the re-enable block below, since the screen is closing.
                    return;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Change password task failed: {0}", ex);
                    MessageBox.Show("Operation failed. Please check your Internet connection.");
                }
            }
            // Reached after a validation message or a failed call, so the user can correct the
            // input and retry.
            this.OldPasswordEditor.Enabled = true;
            this.NewPassword1Editor.Enabled = true;
            this.NewPassword2Editor.Enabled = true;
            this.ChangeButton.Enabled = true;
        }
    }
}
