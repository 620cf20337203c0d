/*
 * Shows the login form and gets the user into the main menu. On start it restores the last user
 * name, and on an app version change it clears cached data and saved user settings. When saved
 * settings still exist, it loads local data and skips the form. Otherwise a login calls the web
 * API off the UI thread, maps known server errors to short messages, and syncs data from the web
 * service. The form is disabled during the attempt and restored in every case.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Talroto;
using AldeTro.Composites;
using AldeTro.Data;
using AldeTro.UI.Dialogues;
using Talroto.Threading.Tasks;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using StringComparison = System.StringComparison;
using AldeTro.Util;
using Talroto.Collections.Generic;
using AldeTro.UI.Forms;

namespace AldeTro.UI.Activities
{
	[Activity(Label = "AldeTro", Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
	public class LoginActivity : Activity
	{
		TextView UsernameEditor;
		TextView PasswordEditor;
		Button LoginButton;
		LinearLayout LoginPanel;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Login);

			// Async void, so OnCreate returns before any local data load completes.
			InitialiseAsync();
		}

		private async void InitialiseAsync()
		{
			UsernameEditor = FindViewById<TextView>(Resource.Id.username);
			PasswordEditor = FindViewById<TextView>(Resource.Id.password);
			LoginButton = FindViewById<Button>(Resource.Id.login);
			LoginPanel = FindViewById<LinearLayout>(Resource.Id.login_panel);

			// Event handlers

			LoginButton.Click += (s, e) => DoLoginAsync();
			

			// Initial values

			UsernameEditor.SetSingleLine(true);
			PasswordEditor.SetSingleLine(true);
			PasswordEditor.TransformationMethod = PasswordTransformationMethod.Instance;

			UsernameEditor.Text = App.Settings.LastLogin;
			PackageInfo pi = PackageManager.GetPackageInfo(PackageName, 0);

			if (pi != null)
			{
				string packageVersion = pi.VersionName;

				// Compares case-insensitively. On a first install LastAppVersion is empty, so the
				// cache and settings are cleared without a message.
				if (!string.Equals(App.Settings.LastAppVersion, packageVersion, StringComparison.InvariantCultureIgnoreCase))
				{
					if (!string.IsNullOrEmpty(App.Settings.LastAppVersion))
					{
						MessageBox.Show("Version change detected. Clearing downloadable content.");
					}
					
					App.Data.ClearCache();
					App.Data.Config = null;
					App.UserSettingsStore.SaveSettings(null);
				}

				// Saved after the check so later launches of the same version skip the clearing.
				App.Settings.LastAppVersion = packageVersion;
			}


			var userSettings = App.UserSettingsStore.LoadSettings();

			// With saved settings, local data is loaded and the form is bypassed. A load failure
			// is only logged and leaves the user on the form.
			if (userSettings != null)
			{
				App.Data.Config = userSettings;
				var syncDialogue = new DataCachingDialogue(this, App.Data.Config, Data.Refresh.DataRefreshSource.Local);
				syncDialogue.Show();
				try
				{
					await syncDialogue.LoadDataAsync();
					ProceedToMainMenu();
				}
				catch (Exception)
				{
					System.Console.WriteLine("Dialogue load failed");
				}
			}

		}

		private async void DoLoginAsync()
		{
			// Both fields are trimmed, so surrounding spaces never reach the server.
			var username = UsernameEditor.Text.Trim();
			var password = PasswordEditor.Text.Trim();

			UsernameEditor.Enabled = false;
			PasswordEditor.Enabled = false;
			LoginButton.Visibility = ViewStates.Gone;
			LoginPanel.Visibility = ViewStates.Visible;

			try
			{
				var getLoginConfigsTask = Task.Run<AldeTroUserSettings>(() =>
				{
					return App.Data.WebApi.LogIn(username, password, App.ClientVersion);
				});

				await getLoginConfigsTask.RanToCompletion();

				// The full exception text is searched for known server phrases. Anything
				// unrecognised is shown as-is.
				if (getLoginConfigsTask.Exception != null)
				{
					var message = getLoginConfigsTask.Exception.ToString();

					if (message.IndexOf("Log in failure. Please check UserID and Password.", StringComparison.InvariantCultureIgnoreCase) != -1)
						message = "Invalid username or password.";
					else if (message.IndexOf("ConnectFailure (Connection timed out)", StringComparison.InvariantCultureIgnoreCase) != -1)
						message = "Server connection timed out.";
					else if (message.IndexOf("Emulatee userID does not exist", StringComparison.InvariantCultureIgnoreCase) != -1)
						message = "Emulatee user ID does not exist.";

					MessageBox.Show(message);

					return;
				}

				// A null result without an exception is also treated as bad credentials.
				if (getLoginConfigsTask.Result == null)
				{
					MessageBox.Show("Invalid username or password.");
					return;
				}

				// Login successfull, save last login

				PasswordEditor.Text = "";

				var settings = getLoginConfigsTask.Result;
				// The entered password is attached to the returned settings before they go to the
				// caching dialogue.
				settings.Password = password;
				
				App.Settings.LastLogin = username;

				var syncDialogue = new DataCachingDialogue(this, settings, Data.Refresh.DataRefreshSource.WebService);
				syncDialogue.Show();
				// The data sync uses the web service as its source, unlike the local load at
				// startup.
				var syncTask = syncDialogue.LoadDataAsync();
				try
				{
					await syncTask;
					ProceedToMainMenu();
					return;
				}
				catch (Exception)
				{
					// A sync failure is only logged. The finally block then re-enables the form so
					// the user can retry.
					System.Console.WriteLine("Error with sync task");
				}
				return;
			}
			catch (Exception ex)
			{
				UIUtil.HandleException(ex);
			}
			finally
			{
				// Also runs after a successful sync, when this activity is already finishing.
				PasswordEditor.Enabled = true;
				UsernameEditor.Enabled = true;
				LoginButton.Visibility = ViewStates.Visible;
				LoginPanel.Visibility = ViewStates.Gone;
			}
		}

		void ProceedToMainMenu()
		{
			// Finishing first removes the login screen from the back stack, so Back from the main
			// menu does not return here.
			Finish();
			this.StartActivityViaIntent<MainMenuActivity>();
		}


	}
}
