/*
 * Tests login, logoff, resuming a saved session, the update path and the background re-login, all
 * driven through the login page. Each test logs in through Session and logs off in a finally
 * block. Requests shows which web API methods the app called. Launch.Again simulates a fresh
 * process start. Deferred puts a procedure into the upload queue.
 */
using System;
using System.Linq;
using System.Threading;
using AldeTro.Tests.Host;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Resuming the saved session, logging in, logging off, the new-version notice and the
    /// background re-login, driven from the login page as a user does.
    /// </summary>
    public class LogInJobTests
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        [Fact]
        public void LogInDownloadsTheDataAndOpensTheMenuBuiltFromTheLoginFlags()
        {
            try
            {
                // Clears the record first, so only this login's requests are counted.
                Requests.Clear();
                var screen = Session.LogIn("jane", "grange20");

                Assert.StartsWith("== MainMenuActivity ", screen);
                Assert.Contains("-- Procedures --", screen);
                Assert.Contains("Reload Data | Last refresh: ", screen);
                // The main menu is built from the login flags, and for this user it has no upload
                // item.
                Assert.DoesNotContain("Upload Changes Only", screen);
                Assert.Contains("LogIn", Requests.Methods);
                Assert.Contains("GetHorses", Requests.Methods);
                // The last login name and the stored password are what a later start uses to
                // resume the session.
                Assert.Equal("jane", App.Settings.LastLogin);
                Assert.Equal("grange20", App.UserSettingsStore.LoadSettings().Password);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void AWrongPasswordGetsTheLoginPagesMessage()
        {
            try
            {
                var screen = Session.LogIn("jane", "grange21");

                Assert.StartsWith("== LoginPage ", screen);
                Assert.Contains("-- Dialog \"Login error\" --", screen);
                Assert.Contains("Invalid username or password.", screen);
                // A failed login leaves no Config behind.
                Assert.Null(App.Config);
                // Dismisses the error dialog before the session ends.
                Do("choose OK");
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void AStarredNameLogsInAtTheStagingAddress()
        {
            try
            {
                Requests.Clear();
                // The "**" prefix sends the login to the staging address, and the stored user ID
                // is the name without it.
                var screen = Session.LogIn("**vet", "river10");

                Assert.StartsWith("== MainMenuActivity ", screen);
                Assert.Equal("vet", App.Config.UserID);
                // Requests.Urls holds addresses without the query, so the full method address can
                // be compared as is.
                Assert.Contains("https://staging.mobilehost.example/mobilewebapi/json.svc/LogIn", Requests.Urls);
                Assert.Contains("https://staging.mobilehost.example/mobilewebapi/json.svc/GetHorses", Requests.Urls);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void ASecondStartResumesTheSavedSessionWithoutDownloading()
        {
            try
            {
                Session.LogIn("jane", "grange20");

                // Drops everything held in memory and starts again, as a new process would.
                var screen = Launch.Again();

                Assert.StartsWith("== MainMenuActivity ", screen);
                Assert.Equal("jane", App.Config.UserID);
                // None of the Get methods are called, so resuming relies on the data already
                // stored on the device.
                Assert.DoesNotContain(Requests.Methods, m => m.StartsWith("Get"));
                // The horses are read from the local database on the main thread.
                Assert.NotEmpty(MainThread.Invoke(() => App.Data.TalrotoSql.Horses.ToList()));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void AfterAnUpdateTheQueueIsUploadedAndTheUserLoggedInAgain()
        {
            try
            {
                Session.LogIn("vet", "river10");
                Deferred.EnterProcedure("Harbour Lights", "Check after race");
                // Assert.Single confirms that the one procedure entered is the only item in the
                // queue.
                var queued = Assert.Single(Deferred.Queued());
                // An older stored version makes the restart treat this start as the first one
                // after an update.
                App.Settings.LastAppVersion = "1.0.2";

                var screen = Launch.Again();

                Assert.StartsWith("== MainMenuActivity ", screen);
                Assert.Contains("0 changes will be uploaded.", screen);
                Assert.Equal(App.Version, App.Settings.LastAppVersion);
                // Of the SyncEntities and LogIn calls, the first two must come in that order, so
                // the queue is uploaded before the user logs in again.
                Assert.Equal(new[] { "SyncEntities", "LogIn" }, Requests.Methods.Where(m => m == "SyncEntities" || m == "LogIn").Take(2));
                Assert.Contains("GetHorses", Requests.Methods);
                // The uploaded procedure shows up, under the same guid, in the data downloaded
                // after the new login.
                Assert.Contains(MainThread.Invoke(() => App.Data.TalrotoSql.ProceduresPending.ToList()), p => p.EntityGuid == queued);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void LogOffAsksFirstWhenChangesArePendingThenClearsTheSession()
        {
            try
            {
                Session.LogIn("vet", "river10");
                Deferred.EnterProcedure("Quiet Achiever", "Fit to race");

                // With changes still queued, logging off asks for confirmation first.
                var screen = Do("menu Log off");
                Assert.Contains("-- Dialog \"Log off?\" --", screen);
                Assert.Contains("You have un-uploaded changes pending.", screen);

                screen = Do("choose Proceed");
                Assert.StartsWith("== LoginPage ", screen);
                Assert.Null(App.Config);
                // Proceeding clears both the in-memory Config and the saved settings, so the next
                // start has no session to resume.
                Assert.Null(App.UserSettingsStore.LoadSettings());
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void TheMenuTellsOfTheNewerVersionOnTheServer()
        {
            try
            {
                var screen = Session.LogIn("jane", "grange20");

                // The app reports 1.0.4 while the Server offers 2.0.0, which produces the notice
                // in row #0.
                Assert.Equal("1.0.4", App.Version);
                Assert.Contains("#0 A new version of AldeTro (2.0.0) is available for download. | AldeTro 2.0.0 is ready", screen);
                Assert.Contains("\"http://www.vendor.example/android/\"", Do("tap A new version"));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void TheMinutelyReLoginRenewsTheConfigAndLeavesTheScreenAsItIs()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                var screen = TestDevice.Phone.Show();
                var config = App.Config;
                Requests.Clear();

                // The re-login runs every 60 s from the app's start: wait for the next one.
                var deadline = DateTime.UtcNow.AddSeconds(70);
                // The re-login replaces the Config object, so a check on its reference tells when
                // it has run.
                while (ReferenceEquals(App.Config, config) && DateTime.UtcNow < deadline)
                    Thread.Sleep(100);
                // Lets the phone finish any pending work before the screen is compared.
                TestDevice.Phone.Settle();

                Assert.NotSame(config, App.Config);
                Assert.Equal("grange20", App.Config.Password);
                Assert.Contains("LogIn", Requests.Methods);
                // The re-login must not change what is on the screen.
                Assert.Equal(screen, TestDevice.Phone.Show());
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
