/*
 * Tests the sync screen for a Deferred-sync user. Deferred.EnterProcedure queues a change, the
 * Requests log of Server method names is cleared before each tap so only that tap's calls are
 * checked, and the Server or local database is read afterwards. The failure test points the WebApi
 * at a loopback port with no listener, and puts the real URL back before retrying and again in
 * finally.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AldeTro.Tests.Host;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The sync for the Deferred provider (vet): a queued change goes up with "Upload Changes
    /// Only", a reload downloads again, and a failed upload offers to retry.
    /// </summary>
    public class SyncJobTests
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        [Fact]
        public void UploadSendsTheQueueToTheServerAndReloadDownloadsAgain()
        {
            try
            {
                Session.LogIn("vet", "river10");
                Assert.Contains("Toast: Saved!", Deferred.EnterProcedure("River Star", "Scope - clear"));
                // Assert.Single returns the one queued item, its EntityGuid, which is used to find
                // the row later.
                var queued = Assert.Single(Deferred.Queued());
                Assert.Contains("Upload Changes Only | 1 changes will be uploaded.", TestDevice.Phone.Show());

                // Clearing makes Methods hold only the calls made by the upload.
                Requests.Clear();
                var screen = Do("tap Upload Changes Only");

                Assert.Contains("Upload Changes Only | 0 changes will be uploaded.", screen);
                Assert.Contains("SyncEntities", Requests.Methods);
                // Changes only: SyncEntities is sent and no Get… download call is made.
                Assert.DoesNotContain(Requests.Methods, m => m.StartsWith("Get"));
                var stored = App.Data.WebApi.GetProceduresPending("vet", "river10", App.ClientVersion, 0, false);
                Assert.Contains(stored, p => p.EntityGuid == queued && p.HorseID == 251);

                Requests.Clear();
                // The reload goes back to the main menu and downloads again, seen as GetHorses.
                screen = Do("tap Upload Changes and Reload Data");

                Assert.StartsWith("== MainMenuActivity ", screen);
                Assert.Contains("GetHorses", Requests.Methods);
                // The local table is read on the main thread and must still hold the procedure
                // after the download.
                Assert.Contains(MainThread.Invoke(() => App.Data.TalrotoSql.ProceduresPending.ToList()), p => p.EntityGuid == queued);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void AFailedUploadOffersRetryAndKeepsTheQueue()
        {
            // Stays null until the URL is swapped, so finally restores it only when it was
            // changed.
            string serviceUrl = null;
            try
            {
                Session.LogIn("vet", "river10");
                Deferred.EnterProcedure("Deep Water", "Bleeder - first");
                serviceUrl = App.Data.WebApi.ServiceUrl;
                // A loopback port with no listener refuses the connection, so the upload fails at
                // once.
                MainThread.Invoke(() => App.Data.WebApi.ServiceUrl = "https://127.0.0.1:" + ClosedPort() + "/json.svc/");

                var screen = Do("tap Upload Changes Only");

                Assert.Contains("-- Dialog \"Sync failed\" --", screen);
                Assert.Contains("Data upload failed. Retry?", screen);
                // The failed upload keeps the queued change.
                Assert.Single(Deferred.Queued());

                // The real URL goes back before Yes, so the retry reaches the Server and drains
                // the queue.
                MainThread.Invoke(() => App.Data.WebApi.ServiceUrl = serviceUrl);
                screen = Do("choose Yes");

                Assert.DoesNotContain("-- Dialog", screen);
                Assert.Contains("Upload Changes Only | 0 changes will be uploaded.", screen);
            }
            finally
            {
                if (serviceUrl != null)
                    MainThread.Invoke(() => App.Data.WebApi.ServiceUrl = serviceUrl);
                Session.LogOff();
            }
        }

        /// <summary>
        /// A port on this machine that nothing listens on.
        /// </summary>
        internal static int ClosedPort()
        {
            // Port 0 makes the system pick a free port. Stopping the listener frees it, leaving a
            // port that nothing listens on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
