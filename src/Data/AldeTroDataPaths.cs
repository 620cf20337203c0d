/*
 * Builds the on-disk locations for each service provider: a directory named by the provider ID
 * under the root, holding the main, local and sync databases and the sync-mode file. With root
 * "/data" and ID 55, MainDatabase gives "/data/55/EntityCache.db" on platforms that use "/" as
 * separator.
 */
using System.IO;

namespace AldeTro.Data
{
    public sealed class AldeTroDataPaths
    {
        public string AppDataRootDirectoryPath { get; }
        public AldeTroDataPaths(string appDataRootDirectoryPath)
        {
            AppDataRootDirectoryPath = appDataRootDirectoryPath;
        }

        public string DirectoryPath(int serviceProviderID)
        {
            return Path.Combine(AppDataRootDirectoryPath, serviceProviderID.ToString());
        }

        public string MainDatabase(int serviceProviderID)
        {
            return Path.Combine(DirectoryPath(serviceProviderID), "EntityCache.db");
        }

        public string LocalDatabase(int serviceProviderID)
        {
            return Path.Combine(DirectoryPath(serviceProviderID), "AldeTro.db");
        }

        public string SyncDatabase(int serviceProviderID)
        {
            return Path.Combine(DirectoryPath(serviceProviderID), "Sync.db");
        }

        /// <summary>
        /// Text file holding the sync mode name, written and read by AldeTroData.
        /// </summary>
        public string SyncDatabaseSyncModeMetadata(int serviceProviderID)
        {
            return Path.Combine(DirectoryPath(serviceProviderID), "Sync.db.syncmode");
        }
    }
}
