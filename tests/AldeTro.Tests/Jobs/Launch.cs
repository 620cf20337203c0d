using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using AldeTro.Phone;
using AldeTro.Tests.Host;
using AldeTro.UI.Forms.Pages;
using AndroidHost;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Starts the app again as a new process of it would start: nothing held in memory, and the
    /// login page's once-a-process checks (app version, saved session) due again.
    /// </summary>
    static class Launch
    {
        /// <summary>
        /// Closes every screen, drops the open databases and Config as the end of the process
        /// does, taps the icon and returns the screen the start leads to. The requests recorded
        /// start afresh.
        /// </summary>
        public static string Again()
        {
            MainThread.Invoke(() =>
            {
                ActivityManager.FinishAll();
                App.Data.ClearCache();
                App.Data.Config = null;
            });
            typeof(LoginPage).GetField("LoadingForTheFirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
            Requests.Clear();
            TestDevice.Phone.Start(TestDevice.DataDirectory);
            return TestDevice.Phone.Show();
        }
    }

    /// <summary>
    /// The addresses (without the query) that the app's HTTP requests went to since the last
    /// Clear, as the Phone sees them start.
    /// </summary>
    static class Requests
    {
        static readonly ConcurrentQueue<string> Seen = new ConcurrentQueue<string>();

        static Requests()
        {
            HttpWatch.RequestStarted += request => Seen.Enqueue(request.RequestUri.GetLeftPart(UriPartial.Path));
        }

        public static void Clear() => Seen.Clear();

        public static string[] Urls => Seen.ToArray();

        /// <summary>
        /// The last segment of each address: the web API method, or the file.
        /// </summary>
        public static string[] Methods => Urls.Select(u => u.Substring(u.LastIndexOf('/') + 1)).ToArray();
    }

    /// <summary>
    /// A change made the simplest way the app offers: a procedure entered on the main menu's
    /// Entry screen, which a Deferred provider keeps in its queue (Sync.db) until a sync.
    /// </summary>
    static class Deferred
    {
        /// <summary>
        /// Enters the veterinary procedure for the horse from the main menu, saves it and goes
        /// back to the menu; returns what the save showed.
        /// </summary>
        public static string EnterProcedure(string horse, string procedure)
        {
            var phone = TestDevice.Phone;
            phone.Execute("tap Entry");
            phone.Execute("tap #1");
            phone.Execute("tap " + horse);
            phone.Execute("tap #3");
            phone.Execute("tap Veterinary");
            phone.Execute("tap " + procedure);
            var saved = phone.Execute("menu Save");
            phone.Execute("back");
            return saved;
        }

        /// <summary>
        /// The guids of the procedures waiting in the queue.
        /// </summary>
        public static Guid[] Queued() => MainThread.Invoke(() => App.Data.BasicSync.ProceduresPending.Select(p => p.EntityGuid).ToArray());
    }
}
