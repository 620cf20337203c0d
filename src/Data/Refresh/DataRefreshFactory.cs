/*
 * Picks the refresh strategy for a source. The preferred sync mode reaches only the web-service
 * strategy, and any other source value throws InvalidOperationException.
 */
using AldeTro.Data.Refresh.Internal;
using AldeTro.Sync;

namespace AldeTro.Data.Refresh
{
	public class DataRefreshFactory
	{
		public AldeTroData Data { get; }

		public DataRefreshFactory(AldeTroData data)
		{
			Data = data;
		}

		public DataRefresh ForSource(DataRefreshSource source, InsertUpdateServiceMode? preferredDataSyncMode)
		{
			switch (source)
			{
				case DataRefreshSource.WebService: return new WebServiceDataRefresh(Data, preferredDataSyncMode);
				case DataRefreshSource.Local: return new LocalDataRefresh(Data);
				default: throw new System.InvalidOperationException($"Unsupported {nameof(DataRefreshSource)}: {source}.");
			}
		}
	}
}
