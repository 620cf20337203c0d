/*
 * Decides at startup whether the app can go straight to the main menu or must sign in, and runs
 * the sign-in. On the first appearance of any instance, OnAppearing checks the stored app version.
 * A change triggers HandleVersionChanged, which clears cached data, may run an emergency sync and
 * prefills the entries from the old settings database. Otherwise, saved settings plus an existing
 * main database open the main menu through ProceedToDataCaching without a login. DoLoginAsync
 * picks the web API endpoints, then PerformNormalLoginAsync calls the server off the UI thread,
 * maps failures to messages and counts bad credentials, which DoLoginAsync turns into a growing
 * delay before the button is enabled again.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AldeTro.Composites;
using AldeTro.Data.Refresh;
using AldeTro.Sync;
using AldeTro.UI.Activities;
using AldeTro.UI.Dialogues;
using Talroto.Threading.Tasks;
using Xamarin.Forms;
using Android.App;
using AldeTro.Services.VoiceNotes;
using AldeTro.Settings;
using System.Diagnostics;
using AldeTro.UserSettings;

namespace AldeTro.UI.Forms.Pages
{
    public class LoginPage : ContentPage
    {
        #region Private Constants
        /// <summary>
        /// Keyboard.Create with no flags gives a keyboard without the capitalization, spellcheck or
        /// suggestion flags set, so the username is taken as typed.
        /// </summary>
        private const KeyboardFlags DISABLE_AUTOCORRECT = KeyboardFlags.None;

        /// <summary>
        /// Usernames beginning with this prefix send the login to the staging endpoints;
        /// DoLoginAsync strips the prefix before the credentials go to the server, and the check
        /// ignores case.
        /// </summary>
        private const string STAGING_SERVER_URL_LOGIN_PREFIX = @"**";
        #endregion

        #region Controls
        private Entry UsernameEntry;
        private Entry PasswordEntry;
        private Button LogInButton;
        #endregion

        #region Private Variables
        /// <summary>
        /// Static and read through Interlocked.Exchange in OnAppearing, so the saved-login and
        /// version check runs once per process, on the first appearance of the first LoginPage;
        /// nothing sets it back to 1.
        /// </summary>
        private static int LoadingForTheFirstTime = 1;
        /// <summary>
        /// Counts credential rejections; it is reset to zero on a successful login. Past four,
        /// DoLoginAsync waits one extra second per attempt before re-enabling the button.
        /// </summary>
        private int UnsuccessfulLoginAttempts = 0;
        #endregion

        public LoginPage() : base()
        {
            UsernameEntry = new Entry()
            {
                TextColor = Color.Black,
                BackgroundColor = Color.FromRgb(240, 240, 240),
                WidthRequest = 200,
                Keyboard = Keyboard.Create(DISABLE_AUTOCORRECT),
            };
            PasswordEntry = new Entry()
            {
                TextColor = Color.Black,
                BackgroundColor = Color.FromRgb(240, 240, 240),
                WidthRequest = 200,
                IsPassword = true
            };
            // Return on the username field moves focus to the password field; return there or a
            // tap on the button both start DoLoginAsync.
            UsernameEntry.Completed += delegate(object s, EventArgs e)
            {
                PasswordEntry.Focus();
            };
            PasswordEntry.Completed += delegate(object sender, EventArgs e)
            {
                DoLoginAsync();
            };
            LogInButton = new Button() { Text = "Log in", TextColor = UIConstants.TalrotoBlueForms };
            LogInButton.Clicked += delegate(object sender, EventArgs e)
            {
                DoLoginAsync();
            };

            var scrollView = new ScrollView() { BackgroundColor = Color.White };
            var stackLayout = new StackLayout()
            {
                Padding = 5,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                Children =
                    {
                        new Image()
                        {
                            // Device.OnPlatform picks the logo file per platform; Windows Phone
                            // gets a null path.
                            Source = ImageSource.FromFile( Device.OnPlatform<string>(
                                "Images/TalrotoLogo/Talroto_L_512.png",     // iOS Value
                                "BlueHorse512.png", // Android Value
                                null    // Windows phone value
                            )),
                            WidthRequest = 128,
                            HeightRequest = 128
                        },
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 5,
                            HorizontalOptions = LayoutOptions.Center,
                            Children =
                            {
                                new Label()
                                {
                                    Text = "Username",
                                    TextColor = Color.Black,
                                    WidthRequest = 90,
                                    HeightRequest = UsernameEntry.Height,
                                    VerticalTextAlignment = TextAlignment.Center
                                },
                                UsernameEntry
                            }
                        },
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 5,
                            HorizontalOptions = LayoutOptions.Center,
                            Children =
                            {
                                new Label()
                                {
                                    Text = "Password",
                                    TextColor = Color.Black,
                                    WidthRequest = 90,
                                    HeightRequest = PasswordEntry.Height,
                                    VerticalTextAlignment = TextAlignment.Center
                                },
                                PasswordEntry
                            }
                        },
                        LogInButton
                    }
            };
            scrollView.Content = stackLayout;
            Content = scrollView;
        }

        /// <summary>
        /// Compares the running version with the stored one, ignoring case, and always writes the
        /// current version back, so the next launch sees no change. A missing stored value also
        /// counts as a change. Example: stored 1.0.3 and running 1.0.4 calls
        /// HandleVersionChanged("1.0.3") and returns true. If App.Version is null nothing is stored
        /// and the result is false.
        /// </summary>
        bool HasVersionChanged()
        {
            var appVersion = App.Version;
            var hasChanged = false;
            if (appVersion != null)
            {
                var lastAppVersion = App.Settings.LastAppVersion;
                if (!string.Equals(lastAppVersion, appVersion, StringComparison.CurrentCultureIgnoreCase))
                {
                    HandleVersionChanged(lastAppVersion);
                    hasChanged = true;
                }

                App.Settings.LastAppVersion = appVersion;
            }
            return hasChanged;
        }

        /// <summary>
        /// Runs before any saved login is used, so the app starts from a cleared cache and no
        /// config. It reads the settings database the old version wrote. For a nonzero service
        /// provider ID it passes the old credentials to EmergencySync, then deletes that provider's
        /// local data. It copies the old credentials into the entries, so OnAppearing falls through
        /// and logs in with them. Failures are reported and skipped, and the saved settings are
        /// cleared with SaveSettings(null) in every case.
        /// </summary>
        void HandleVersionChanged(string oldVersion)
        {
            // The app version has change; clear the users data as change may be caused by fix/change to pre-existing issue
            App.Data.ClearCache();
            App.Data.Config = null;

            try
            {
                var path = (App.UserSettingsStore as SQLiteUserSettingsStore)?.DatabasePath;

                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    var userSettings = AldeTroUserSettingsRedux.Load(path);
                    if (userSettings != null)
                    {
                        if (userSettings.ServiceProviderID != 0)
                        {
                            // True only when the previous version string is exactly 1.0.3,
                            // ignoring case; a null oldVersion gives false.
                            var isFromBuild103 = string.Equals(oldVersion, "1.0.3", StringComparison.OrdinalIgnoreCase);
                            EmergencySync.PerformEmergencySync(App.Data, userSettings.ServiceProviderID, userSettings.UserID, userSettings.Password, isFromBuild103);
                            // Deletion follows the sync, so the data is still present while
                            // EmergencySync runs; if the sync throws, the catch below means the
                            // deletion is skipped.
                            App.Data.DeleteLocalData(userSettings.ServiceProviderID);
                        }

                        UsernameEntry.Text = FormatUsername(userSettings.UserID, userSettings.ServiceProviderID);
                        PasswordEntry.Text = userSettings.Password;
                    }
                }
            }
            catch (Exception e)
            {
                Xamarin.Insights.Report(e);
            }

            App.UserSettingsStore.SaveSettings(null);
        }

        /// <summary>
        /// Adds a login prefix for three service provider IDs, matching either sign; any other ID
        /// returns the name unchanged. Example: user bob with ID -2 gives mm:bob, with ID 7 just
        /// bob. The colon matters later, because PerformNormalLoginAsync skips its regional
        /// endpoint switch for names that contain one.
        /// </summary>
        static String FormatUsername(string username, int serviceProviderID)
        {
            if ((serviceProviderID == 333) || (serviceProviderID == -333))
            {
                return "quatatra:" + username;
            }
            else if ((serviceProviderID == 2) || (serviceProviderID == -2))
            {
                return "mm:" + username;
            }
            else if ((serviceProviderID == 500) || (serviceProviderID == -500))
            {
                return "apg:" + username;
            }
            else
            {
                return username;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Exchange sets 0 and returns the old value atomically, so only the first call sees 1.
            // Because of the &&, HasVersionChanged runs only on that call. When it reports a
            // change, the saved-login path is skipped and control falls to the credential check
            // below, which HandleVersionChanged may have filled.
            if (Interlocked.Exchange(ref LoadingForTheFirstTime, 0) == 1 && !HasVersionChanged())
            {
                // See if we can proceed right into the Main Menu without requiring a login dialogue
                AldeTroUserSettings config = App.UserSettingsStore.LoadSettings();

                bool canLoadFromSavedLogin = false;
                // A saved login is usable only when settings exist and that provider's main
                // database file is already on disk; sales-supported accounts also need a stored
                // web API URL.
                if ( (config != null) && (File.Exists( App.Data.Paths.MainDatabase( config.ServiceProviderID ) ) ) )
                {
                    canLoadFromSavedLogin = true;
                    if (config.SalesSupported())
                    {
                        canLoadFromSavedLogin = !string.IsNullOrEmpty(App.Settings.LastWebApiUrl);
                    }
                }


                if ( canLoadFromSavedLogin )
                {
                    // The lambda is invoked at once, so it runs synchronously before the return.
                    // Config is set first, then the endpoints are restored from the last login,
                    // with a default voice-notes URL when the saved one is blank.
                    new Action( () => { 
                        App.Data.Config = config;

                        App.Flavour.WebApiURL = App.Settings.LastWebApiUrl;
                        App.Data.WebApi.ServiceUrl = App.Settings.LastWebApiUrl;

                        VoiceNotesWebApiClient.WebApiURL = App.Settings.LastVoiceNotesWebApiUrl;
                        if( string.IsNullOrWhiteSpace( VoiceNotesWebApiClient.WebApiURL ) == true )
                        {
                            VoiceNotesWebApiClient.WebApiURL = "https://www.mobilehost.example/voicenotes/api/"; 
                        }

                        // For non-sales accounts, practitioner and property IDs from the config
                        // fill the settings only where these are still 0, so values already set
                        // are kept.
                        if(config.SalesSupported()==false)
                        { 
                            if ( App.Settings.PractitionerID == 0 && App.Config.PractitionerID != 0 )
                            {
                                App.Settings.PractitionerID = App.Config.PractitionerID;
                            }
                            if ( App.Settings.PropertyID == 0 && App.Config.PropertyID != 0 )
                            {
                                App.Settings.PropertyID = App.Config.PropertyID;
                            }
                        }

                        // Passes Local here, whereas both online login paths in
                        // PerformNormalLoginAsync pass WebService.
                        ProceedToDataCaching(config, DataRefreshSource.Local); 
                    } )();
                    // Returning skips the credential check below, so no login is attempted when
                    // the saved session is used.
                    return;
                }
            }

            // Attempt to login if we have saved credentials, otherwise present the login form
            if (!string.IsNullOrEmpty(UsernameEntry.Text) && !string.IsNullOrEmpty(PasswordEntry.Text))
            {
                // With both entries filled, for example by HandleVersionChanged after an update,
                // the login starts straight away; with an empty username only the last login name
                // is restored and the user completes the form.
                DoLoginAsync();
            }
            else if (string.IsNullOrEmpty(UsernameEntry.Text))
            {
                UsernameEntry.Text = App.Settings.LastLogin ?? String.Empty;
            }


        }

        #region Login
        /// <summary>
        /// Declared async void so event handlers can call it. Both catch and finally sit here
        /// because an escaping exception would have no awaiting caller.
        /// </summary>
        async void DoLoginAsync()
        {
            Debug.WriteLine("");
            Debug.WriteLine( $"### App Running Version [{App.Version}] ###" );

            // The button stays disabled for the whole attempt, including the penalty delay, so
            // repeated taps do nothing until the attempt ends.
            this.LogInButton.IsEnabled = false;

            try
            {
                try
                {
                    // The name is trimmed and lowercased before the prefix test, and it is sent
                    // and later saved as LastLogin in that form; a null entry becomes empty.
                    var username = (UsernameEntry.Text ?? String.Empty).Trim().ToLowerInvariant();
                    var password = PasswordEntry.Text;

                    // Both branches set the same three copies of the data API URL (flavour, client
                    // and persisted setting) plus the voice-notes URL, so they agree before the
                    // request. The persisted values are what OnAppearing restores on the next
                    // saved-login start.
                    if (username.StartsWith(STAGING_SERVER_URL_LOGIN_PREFIX, StringComparison.OrdinalIgnoreCase))
                    {
                        username = username.Substring(STAGING_SERVER_URL_LOGIN_PREFIX.Length);
                        App.Flavour.WebApiURL = "https://staging.mobilehost.example/mobilewebapi/json.svc";
                        App.Data.WebApi.ServiceUrl = "https://staging.mobilehost.example/mobilewebapi/json.svc";
                        App.Settings.LastWebApiUrl = "https://staging.mobilehost.example/mobilewebapi/json.svc";

                        VoiceNotesWebApiClient.WebApiURL = "https://staging.mobilehost.example/mobilevoicenotesapi/";
                        App.Settings.LastVoiceNotesWebApiUrl = "https://staging.mobilehost.example/mobilevoicenotesapi/";
                    }
                    else
                    {
                        App.Flavour.WebApiURL = "https://www.mobilehost.example/mobilewebapi/1.1/json.svc";
                        App.Data.WebApi.ServiceUrl = "https://www.mobilehost.example/mobilewebapi/1.1/json.svc";
                        App.Settings.LastWebApiUrl = "https://www.mobilehost.example/mobilewebapi/1.1/json.svc";

                        VoiceNotesWebApiClient.WebApiURL = "https://www.mobilehost.example/voicenotes/api/";
                        App.Settings.LastVoiceNotesWebApiUrl = "https://www.mobilehost.example/voicenotes/api/";
                    }

                    // Failures of the server call itself are handled inside
                    // PerformNormalLoginAsync. This catch sees other exceptions, such as the
                    // NotSupportedException from ProceedToSaleSelection, and shows a generic
                    // message.
                    await this.PerformNormalLoginAsync(username, password);
                }
                catch (Exception e)
                {
                    Xamarin.Insights.Report( e );
                    MessageBox.Show( "Error loggin in. Please try again." );
                }
            }
            finally
            {
                // If they have failed four times then delay another second for each attempt after that
                int errorDelaySeconds = UnsuccessfulLoginAttempts - 4;
                // Example: after 6 failures the delay is 6 - 4 = 2 seconds; at 4 or fewer the
                // value is zero or negative and the wait is skipped.
                if( errorDelaySeconds > 0 )
                {
                    await Task.Delay( TimeSpan.FromSeconds( errorDelaySeconds ) );
                }

                this.LogInButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs WebApi.LogIn on a thread-pool thread so the UI stays responsive, then branches on
        /// the outcome. A faulted task is matched by substring against its exception text to pick a
        /// message. A null result counts as bad credentials, and any other result logs the user in.
        /// Only credential rejections raise UnsuccessfulLoginAttempts, so timeouts and network
        /// errors add no delay.
        /// </summary>
        async Task PerformNormalLoginAsync(string username, string password)
        {
            Task<AldeTroUserSettings> getLoginConfigsTask = Task.Run<AldeTroUserSettings>(delegate
            {
                return App.Data.WebApi.LogIn(username, password, App.ClientVersion);
            });

            await getLoginConfigsTask.RanToCompletion();

            if (getLoginConfigsTask.Exception != null)
            {
                // ToString includes inner exceptions and stack traces, so server messages wrapped
                // in the task's AggregateException can still be found; the checks run in order and
                // the first match wins.
                var err = getLoginConfigsTask.Exception.ToString();
                if (err.IndexOf("Log in failure. Please check UserID and Password.", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    UnsuccessfulLoginAttempts++;
                    err = "Invalid username or password.";
                }
                else if (err.IndexOf("ConnectFailure (Connection timed out)", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    err = "Server connection timed out.";
                }
                else if (err.IndexOf("Emulatee userID does not exist", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    err = "Emulatee user ID does not exist.";
                }
                else if (err.IndexOf("NameResolutionFailure", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    err = "Could not connect to server, check internet connection.";
                }
                else
                {
                    err = "Check username and password, and that you have a valid internet connection.";
                }

                MessageBox.Show("Login error", err, "OK");
            }
            else if (getLoginConfigsTask.GetAwaiter().GetResult() == null)
            {
                UnsuccessfulLoginAttempts++;
                MessageBox.Show("Login error", "Invalid username or password.", "OK");
            }
            else
            {
                UnsuccessfulLoginAttempts = 0;

                var loginConfig = getLoginConfigsTask.GetAwaiter().GetResult();
                // The entered password is copied onto the returned settings before they go on to
                // the caching or sale-selection step.
                loginConfig.Password = password;

                App.Settings.LastLogin = username;
                // Re-saves the URL the request actually used.
                App.Settings.LastWebApiUrl = App.Data.WebApi.ServiceUrl;

                if (loginConfig.SalesSupported())
                {
                    // PremierPersonID is nullable; without a value the earlier PractitionerID
                    // setting is kept.
                    if (loginConfig.PremierPersonID != null)
                    {
                        App.Settings.PractitionerID = (int)loginConfig.PremierPersonID;
                    }

                    // ProceedToSaleSelection throws NotSupportedException, so this branch ends in
                    // DoLoginAsync's catch and the password line at the end is not reached.
                    ProceedToSaleSelection(loginConfig, DataRefreshSource.WebService);
                }
                else
                {
                    App.Settings.PractitionerID = loginConfig.PractitionerID;
                    App.Settings.PropertyID = loginConfig.PropertyID;
                    // One service provider ID is moved to a separate regional endpoint after
                    // login, unless the username carries a colon prefix such as those
                    // FormatUsername adds. The switch is persisted, so saved-login starts use it
                    // too.
                    if (loginConfig.ServiceProviderID == 936 && !username.Contains(":"))
                    {
                        App.Flavour.WebApiURL = "https://mobilewebapi-eu.mobilehost.example/json.svc/";
                        App.Data.WebApi.ServiceUrl = "https://mobilewebapi-eu.mobilehost.example/json.svc/";
                        App.Settings.LastWebApiUrl = "https://mobilewebapi-eu.mobilehost.example/json.svc/";
                    }

                    ProceedToDataCaching(loginConfig, DataRefreshSource.WebService);
                }
            }

            // Reached after every outcome that does not throw, so the typed password is cleared
            // after failures and successes alike.
            this.PasswordEntry.Text = "";
        }

        /// <summary>
        /// Shared by the saved-login path and the online login. It tags Insights reports with the
        /// lowercased user ID and domain, then shows the caching dialogue on the current top-level
        /// activity. Only when that load completes without throwing does it move on to the main
        /// menu; a failed load is only written to the console.
        /// </summary>
        async void ProceedToDataCaching(AldeTroUserSettings loginConfig, DataRefreshSource refreshSource)
        {
            Xamarin.Insights.Identify(loginConfig.UserID.ToLower(), "Domain", loginConfig.Domain);

            var dataCachingDialogue = new DataCachingDialogue(AldeTroApplication.TopLevelActivity, loginConfig, refreshSource);
            dataCachingDialogue.Show();

            try
            {
                await dataCachingDialogue.LoadDataAsync();
                ProceedToMainMenu();
            }
            catch (Exception exception)
            {
                Console.WriteLine("Dialogue load failed: {0}", exception);
            }
        }

        void ProceedToSaleSelection(AldeTroUserSettings loginConfig, DataRefreshSource refreshSource)
        {
            throw new NotSupportedException("Domain not available on Android");
        }
        #endregion

        /// <summary>
        /// Called only after data caching succeeds.
        /// </summary>
        void ProceedToMainMenu()
        {
            var currentActivity = AldeTroApplication.TopLevelActivity;
            currentActivity.Finish();  // so that it is removed from stack
            currentActivity.StartActivityViaIntent<MainMenuActivity>();
        }
    }
}
