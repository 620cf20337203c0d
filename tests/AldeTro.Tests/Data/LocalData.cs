using System;
using System.IO;
using System.Threading.Tasks;
using AldeTro.Api.Client;
using AldeTro.Composites;
using AldeTro.Data;
using AldeTro.Data.DataContext;
using AldeTro.Data.Refresh;

namespace AldeTro.Tests.Data
{
    /// <summary>
    /// An AldeTroData in a folder of its own, loaded by the local refresh from rows stored the way
    /// the web refresh stores them. Disposing it ends the data and deletes the folder.
    /// </summary>
    sealed class LocalData : IDisposable
    {
        // A provider that starts in Deferred mode: the Immediate procedure-pending service reads
        // App.Data, which only the Android host can build.
        const int ServiceProviderID = 55;

        readonly string Root = Path.Combine(Path.GetTempPath(), "aldetro-local-" + Guid.NewGuid().ToString("N"));
        AldeTroData Data;

        public async Task<AldeTroData> RefreshAsync(Action<TalrotoSqlEntityContext> store, string[] horseViewBys = null)
        {
            var paths = new AldeTroDataPaths(Root);
            using (var context = new TalrotoSqlEntityContext(paths.MainDatabase(ServiceProviderID)))
                store(context);

            Data = new AldeTroData(paths, new AldeTroJsonApiClient("https://www.vendor.example/mobilewebapi/1.1/json.svc", "tests"), null);
            Data.Config = new AldeTroUserSettings { ServiceProviderID = ServiceProviderID, UserID = "user", HorseViewBys = horseViewBys };
            await Data.RefreshAsync(DataRefreshSource.Local);
            return Data;
        }

        public void Dispose()
        {
            if (Data != null)
            {
                // No config stops the once-a-minute credential check of this instance.
                Data.Config = null;
                Data.ClearCache();
            }
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }
}
