using AldeTro.Tests.Host;
using AldeTro.UI.Activities;
using AldeTro.UI.HorseList;
using AldeTro.UI.PersonList;
using AndroidHost;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Starts and ends the shared app the way a user does, so each job test begins on the login
    /// page and leaves the app logged off.
    /// </summary>
    static class Session
    {
        /// <summary>
        /// Starts the app afresh on the login page, logs in as the user and returns the screen the
        /// login leads to.
        /// </summary>
        public static string LogIn(string user, string password)
        {
            LogOff();
            TestDevice.Phone.Start(TestDevice.DataDirectory);
            TestDevice.Phone.Execute("type Username " + user);
            TestDevice.Phone.Execute("type Password " + password);
            return TestDevice.Phone.Execute("tap Log in");
        }

        /// <summary>
        /// Closes every screen and logs off, so the background re-login has no user to check; the
        /// cached horse and people lists are dropped, as the main menu's log off does.
        /// </summary>
        public static void LogOff()
        {
            MainThread.Invoke(() =>
            {
                ActivityManager.FinishAll();
                if (App.Data.Config != null)
                    App.LogOff();
                ViewByBaseActivity<Horse, HorseViewBy, HorseOrderBy, HorseListItemTemplate>.ClearListCache();
                ViewByBaseActivity<Person, PersonViewBy, PersonOrderBy, PersonListItemTemplate>.ClearListCache();
            });
            TestDevice.Phone.Settle();
        }
    }
}
