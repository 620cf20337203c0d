/*
 * Owns the per-service-provider data stores and rebuilds them on each refresh. RefreshAsync runs
 * the source's refresh operations with progress reports and retries. It then disposes the old
 * contexts through ClearCache and opens a new main context, a new local context and, in deferred
 * mode, a sync context, plus the three entity managers built on them. A provider's sync mode comes
 * from a metadata file beside its databases, or from a fixed default list when that file is
 * absent; once the file exists, a refresh with a different mode is refused. The constructor starts
 * two 60-second background loops: one logs in again to refresh Config, the other reports changed
 * pending-sync data.
 */
using Talroto;
using Talroto.Functional;
using AldeTro.Api.Client;
using AldeTro.Composites;
using AldeTro.Data.DataContext;
using AldeTro.Data.Refresh;
using AldeTro.Sync;
using AldeTro.UserSettings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Xamarin;

namespace AldeTro.Data
{
    public class AldeTroData
    {
        #region Config

        /// <summary>
        /// Backs Config. The login loop reads it with Volatile.Read and replaces it with
        /// Interlocked.CompareExchange, so a value assigned through the setter during a login is
        /// kept rather than overwritten.
        /// </summary>
        private AldeTroUserSettings _config;
        public AldeTroDataPaths Paths { get; }

        /// <summary>
        /// Last serialized pending-sync payload seen by ReportPendingSyncEntities; an identical
        /// payload on a later pass is not tracked again.
        /// </summary>
        private string _lastReportedSyncPayload;

        #endregion


        public AldeTroJsonApiClient WebApi { get; }
        public IUserSettingsStore UserSettingsStore { get; }
        public AldeTroUserSettings Config
        {
            get { return _config; }
            set { _config = value; }
        }
        /// <summary>
        /// These contexts and managers are null until the first RefreshAsync completes, and null
        /// again after ClearCache; BasicSync also stays null in Immediate mode.
        /// </summary>
        public TalrotoSqlEntityContext TalrotoSql { get; private set; }
        public LocalEntityContext Local { get; private set; }
        public BasicSyncEntityContext BasicSync { get; private set; }
        public DatabaseAwareEntityManager<Lameness> LamenessManager { get; private set; }
        public DatabaseAwareEntityManager<ProcedureHistory> ProcedureHistoryManager { get; private set; }
        public DatabaseAwareEntityManager<ProcedurePending> ProcedurePendingManager { get; private set; }


        /// <summary>
        /// Static copy of the last SyncEnabled result, readable without an instance; it changes
        /// only when SyncEnabled is read.
        /// </summary>
        public static bool IsSyncEnabled { get; set; }

        /// <summary>
        /// Reading this property also stores its result in the static IsSyncEnabled.
        /// </summary>
        public bool SyncEnabled
        {
            get
            {
                var serviceProviderID = Config.ServiceProviderID;
                // A mode recorded in the provider's metadata file wins; only when no file exists
                // does the fixed default list decide, so a provider without a file whose ID is in
                // that list reads as Deferred.
                var actualMode = ResolveActualInsertUpdateServiceMode(serviceProviderID);
                var mode = actualMode ?? ResolveDefaultInsertUpdateServiceMode(serviceProviderID);
                IsSyncEnabled = mode == InsertUpdateServiceMode.Deferred;
                return mode == InsertUpdateServiceMode.Deferred;
            }
        }


        #region Child Classes

        private sealed class SyncDiagException : Exception
        {
            public SyncDiagException(string message) : base(message)
            {
            }
        }

        #endregion

        /// <summary>
        /// Both background loops start here and keep running for the object's lifetime; the login
        /// loop uses userSettingsStore to save refreshed settings.
        /// </summary>
        public AldeTroData(AldeTroDataPaths paths, AldeTroJsonApiClient webApi,
            IUserSettingsStore userSettingsStore)
        {
            if (paths == null)
                throw new ArgumentNullException(nameof(paths));

            if (webApi == null)
                throw new ArgumentNullException(nameof(webApi));

            Paths = paths;
            WebApi = webApi;
            UserSettingsStore = userSettingsStore;

            MonitorConfigChanges();
            MonitorPendingSyncEntities();
        }

        public async Task RefreshAsync(
            DataRefreshSource source,
            IProgress<DataRefreshProgress> progress = null,
            CancellationToken ct = default(CancellationToken),
            InsertUpdateServiceMode? preferredSyncMode = null
        )
        {
            // Runs the operations in order, reporting progress with the operation's index before
            // it starts, so with four operations the reports are for indices 0 to 3 of 4.
            Func<DataRefreshOperation[], Task> runActions = async dataRefreshActions =>
            {
                for (int i = 0; i < dataRefreshActions.Length; i++)
                {
                    var operation = dataRefreshActions[i];

                    if (progress != null)
                    {
                        var percentage = Percentage.Calculate(i, dataRefreshActions.Length);
                        progress.Report(new DataRefreshProgress(percentage, operation));
                    }


                    // Each operation runs on the thread pool inside Retryable with a count of 2
                    // and the token; the token is checked again after the operation, so a
                    // cancelled refresh stops before the next operation.
                    await Retryable.Retry(async () =>
                    {
                        await Task.Run(operation.Action, ct).ConfigureAwait(false);
                        ct.ThrowIfCancellationRequested();
                    }).OnException(2, ct).Invoke().ConfigureAwait(false);
                }
            };

            // Config is read once, so the whole refresh, including Commit, uses the same settings
            // even if the login loop replaces Config meanwhile.
            var config = Config;
            var sqlFilePath = Paths.MainDatabase(config.ServiceProviderID);
            // The factory picks a policy for the source; the policy builds the new main context by
            // running its operations through runActions, then reports which sync mode to use.
            var refreshPolicy = new DataRefreshFactory(this).ForSource(source, preferredSyncMode);
            var sqlContext = await refreshPolicy.RefreshAsync(sqlFilePath, config, runActions).ConfigureAwait(false);
            var syncMode = refreshPolicy.ResolveActualDataSyncMode(config);

            // The old contexts must be disposed and nulled first, because each apply or recreate
            // method throws if its context is still set; Commit runs last, only after all new
            // contexts were created.
            ClearCache();
            ApplyNewTalrotoSqlContext(sqlContext);
            RecreateLocalContext(config);
            RecreateBasicSyncContext(config, syncMode);

            refreshPolicy.Commit(config);
        }

        /// <summary>
        /// Refuses to overwrite an open context, so an undisposed one is never lost; RefreshAsync
        /// runs ClearCache before this.
        /// </summary>
        private void ApplyNewTalrotoSqlContext(TalrotoSqlEntityContext context)
        {
            if (TalrotoSql != null)
                throw new InvalidOperationException("TalrotoSql context is not null.");

            TalrotoSql = context;
        }

        private void RecreateLocalContext(AldeTroUserSettings config)
        {
            if (Local != null)
                throw new InvalidOperationException("Local context is not null.");

            // The local database lives in the per-provider directory, which is created on first
            // use.
            var directoryPath = Paths.DirectoryPath(config.ServiceProviderID);

            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);


            Local = new LocalEntityContext(Paths.LocalDatabase(config.ServiceProviderID));
        }

        private void RecreateBasicSyncContext(AldeTroUserSettings config, InsertUpdateServiceMode mode)
        {
            if (BasicSync != null)
                throw new InvalidOperationException("Basic sync context is not null.");

            // The metadata file pins the provider's sync mode. If it records a different mode, the
            // refresh fails here instead of mixing deferred and immediate data: a file saying
            // Deferred with a requested Immediate throws.
            var modeMeta = Paths.SyncDatabaseSyncModeMetadata(config.ServiceProviderID);

            if (File.Exists(modeMeta))
            {
                var current = ResolveActualInsertUpdateServiceMode(config.ServiceProviderID);
                if (current == null || current.Value != mode)
                    throw new InvalidOperationException("Critical: sync mode change detected.");
            }

            // Written on every refresh, including the first, so later refreshes and SyncEnabled
            // see this mode.
            File.WriteAllText(modeMeta, mode.ToString());

            // Only deferred mode has a sync database; in Immediate mode BasicSync stays null,
            // while the managers are still built from a factory set to Immediate.
            if (mode == InsertUpdateServiceMode.Deferred)
            {
                var syncDbDirectory = Paths.DirectoryPath(config.ServiceProviderID);

                if (!Directory.Exists(syncDbDirectory))
                    Directory.CreateDirectory(syncDbDirectory);

                var syncDbFilePath = Paths.SyncDatabase(config.ServiceProviderID);
                BasicSync = new BasicSyncEntityContext(syncDbFilePath);
            }

            var serviceFactory = new InsertUpdateServiceFactory(this, mode);
            // TalrotoSql must already be set, so ApplyNewTalrotoSqlContext has to run before this
            // method.
            LamenessManager = DatabaseAwareEntityManager.Create(serviceFactory.LamenessService(), TalrotoSql.Lamenesses);
            ProcedureHistoryManager =
                DatabaseAwareEntityManager.Create(serviceFactory.ProcedureHistoryService(), TalrotoSql.ProcedureHistory);
            ProcedurePendingManager =
                DatabaseAwareEntityManager.Create(serviceFactory.ProcedurePendingService(), TalrotoSql.ProceduresPending);
        }

        /// <summary>
        /// Disposes and nulls each open context and drops the managers; contexts that are already
        /// null are skipped, so this can run before the first refresh.
        /// </summary>
        public void ClearCache()
        {
            if (TalrotoSql != null)
            {
                TalrotoSql.Dispose();
                TalrotoSql = null;
            }

            if (Local != null)
            {
                Local.Dispose();
                Local = null;
            }

            if (BasicSync != null)
            {
                BasicSync.Dispose();
                BasicSync = null;
            }

            LamenessManager = null;
            ProcedureHistoryManager = null;
            ProcedurePendingManager = null;
        }

        /// <summary>
        /// Removes the main database, the sync database and the mode file, but leaves the local
        /// database. Exceptions are reported and swallowed; the loop sits inside the try, so one
        /// failed delete skips the remaining files. Removing the mode file lets the next refresh
        /// pick a mode without the mismatch check throwing.
        /// </summary>
        public void DeleteLocalData(int serviceProviderID)
        {
            try
            {
                var deleteFilePaths = new[]
                {
                    Paths.MainDatabase(serviceProviderID),
                    Paths.SyncDatabase(serviceProviderID),
                    Paths.SyncDatabaseSyncModeMetadata(serviceProviderID)
                };

                foreach (var filePath in deleteFilePaths)
                    if (File.Exists(filePath))
                        File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
            }
        }

        /// <summary>
        /// Needs the managers created by RefreshAsync, since a null manager throws here; a manager
        /// whose Sync is null counts as 0.
        /// </summary>
        public int GetPendingSyncChangeCount()
        {
            return (LamenessManager.Sync?.GetPendingChangeCount() ?? 0) +
                   (ProcedureHistoryManager.Sync?.GetPendingChangeCount() ?? 0) +
                   (ProcedurePendingManager.Sync?.GetPendingChangeCount() ?? 0);
        }

        /// <summary>
        /// Fallback used only when no mode file exists: the listed provider IDs get Deferred and
        /// every other ID gets Immediate.
        /// </summary>
        internal InsertUpdateServiceMode ResolveDefaultInsertUpdateServiceMode(int serviceProviderID)
        {
            switch (serviceProviderID)
            {
                case 10:
                case 55:
                case 118:
                case 172:
                case 411:
                case 452:
                case 459:
                case 475:
                case 490:
                case 668:
                case 838:
                case 851:
                case 932:
                case 993:
                    return InsertUpdateServiceMode.Deferred;
                default:
                    return InsertUpdateServiceMode.Immediate;
            }
        }

        /// <summary>
        /// Reads the mode written by RecreateBasicSyncContext. Returns null when the file is
        /// absent, parses the text ignoring case, and throws when it is not a mode name.
        /// </summary>
        internal InsertUpdateServiceMode? ResolveActualInsertUpdateServiceMode(int serviceProviderID)
        {
            var modeMeta = Paths.SyncDatabaseSyncModeMetadata(serviceProviderID);
            if (File.Exists(modeMeta))
            {
                var mode = File.ReadAllText(modeMeta);
                if (Enum.TryParse(mode, true, out InsertUpdateServiceMode result))
                    return result;


                throw new InvalidOperationException($"Unable to parse sync mode '{mode}'.");
            }


            return null;
        }


        /// <summary>
        /// Every 60 seconds, logs in again with the credentials from a snapshot of Config to obtain
        /// fresh settings.
        /// </summary>
        public async void MonitorConfigChanges()
        {
            try
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromSeconds(60)).ConfigureAwait(false);
                    var configAtStart = Volatile.Read(ref _config);
                    if (configAtStart != null)
                        try
                        {
                            var result = await Task.Run(() =>
                                WebApi.LogIn(configAtStart.UserID, configAtStart.Password, WebApi.ClientVersion)).ConfigureAwait(false);


                            // The password from the snapshot is copied onto the login result so
                            // that the saved settings keep it.
                            result.Password = configAtStart.Password;


                            // The result is stored and saved only if _config still holds the
                            // snapshot; if Config was assigned during the login, that newer value
                            // wins and this result is dropped.
                            if (Interlocked.CompareExchange(ref _config, result, configAtStart) == configAtStart)
                                UserSettingsStore.SaveSettings(result);
                        }
                        catch (Exception ex)
                        {
                            // If the exception text contains a login rejection anywhere, the user
                            // is logged off and the loop is left by throwing; any other failure is
                            // ignored until the next pass.
                            if (ex.ToString().IndexOf("Log in failure.", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                App.LogOff();
                                throw new SecurityException("Incorrect credentials. Killing application.");
                            }
                        }
                }
            }
            finally
            {
                // Whenever the loop is left through an exception, this starts a new loop, so
                // monitoring carries on after a logoff.
                MonitorConfigChanges();
            }
        }

        /// <summary>
        /// Same restart pattern as MonitorConfigChanges, calling ReportPendingSyncEntities every 60
        /// seconds.
        /// </summary>
        private async void MonitorPendingSyncEntities()
        {
            try
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromSeconds(60)).ConfigureAwait(false);
                    ReportPendingSyncEntities();
                }
            }
            finally
            {
                MonitorPendingSyncEntities();
            }
        }

        public void ReportPendingSyncEntities()
        {
            // Copied to a local so the reference cannot change between the null check and its use
            // if ClearCache runs concurrently.
            var basicSync = BasicSync;
            Thread.MemoryBarrier();

            // Wait(0) takes the sync semaphore only if it is free, so this round is skipped, not
            // blocked, while a synchronisation holds it; the Release in finally runs only on this
            // acquired path.
            if (basicSync != null && AldeTro.Sync.BasicSync.SynchroniseSemaphore.Wait(0))
            {
                try
                {
                    var data = new
                    {
                        Lamenesses = basicSync.Lamenesses?.ToArray(),
                        ProcedureHistories = basicSync.ProcedureHistories?.ToArray(),
                        ProceduresPending = basicSync.ProceduresPending?.ToArray()
                    };

                    var syncPayload = JsonConvert.SerializeObject(data);

                    // Only a payload that differs from the last one is handled. An empty payload
                    // is recorded but not tracked, so the sequence A, then empty, then A again
                    // tracks A twice.
                    if (!string.Equals(_lastReportedSyncPayload, syncPayload))
                    {
                        var syncCount = (data.Lamenesses?.Length ?? 0) + (data.ProcedureHistories?.Length ?? 0) +
                                        (data.ProceduresPending?.Length ?? 0);

                        if (syncCount > 0)
                        {
                            var syncProperties = new Dictionary<string, string>
                            {
                                ["SyncPayload"] = syncPayload
                            };

                            Insights.Track("Sync pending.", syncProperties);
                        }


                        _lastReportedSyncPayload = syncPayload;
                    }
                }
                catch (Exception ex)
                {
                    Insights.Report(ex);
                }
                finally
                {
                    AldeTro.Sync.BasicSync.SynchroniseSemaphore.Release();
                }
            }
        }
    }
}
