using System.IO;
using AldeTro.Data.DataContext;
using AldeTro.Sync;
using AldeTro.Sync.SyncStubs;
using Xunit;

namespace AldeTro.Tests.UI
{
    /// <summary>
    /// The upload an app update runs before the local data is deleted: only for a provider whose
    /// sync database was made in Deferred mode, or for any provider when coming from 1.0.3.
    /// </summary>
    public class EmergencySyncTests
    {
        const int Provider = 9101;

        static int Uploads(string modeFile, bool fromBuild103)
        {
            var paths = App.Data.Paths;
            Directory.CreateDirectory(paths.DirectoryPath(Provider));
            using (var queue = new BasicSyncEntityContext(paths.SyncDatabase(Provider)))
                queue.ProceduresPending.Insert(new ProcedurePendingSyncStub { ProcedurePendingID = 1000001, HorseID = 5, ProcedureID = 40 });
            if (modeFile != null)
                File.WriteAllText(paths.SyncDatabaseSyncModeMetadata(Provider), modeFile);
            try
            {
                using (var server = new LoopbackServer(200, "application/json", "{}"))
                {
                    App.Data.WebApi.ServiceUrl = server.Url;
                    EmergencySync.PerformEmergencySync(App.Data, Provider, "vet", "river10", fromBuild103);
                    return server.Requests.Count;
                }
            }
            finally
            {
                App.Data.DeleteLocalData(Provider);
            }
        }

        [Fact]
        public void UploadsTheQueueOfADeferredProviderOrOneUpdatedFrom103()
        {
            Assert.Equal(1, Uploads("Deferred", false));
            Assert.Equal(0, Uploads("Immediate", false));
            Assert.Equal(0, Uploads(null, false));
            Assert.Equal(1, Uploads(null, true));
        }
    }
}
