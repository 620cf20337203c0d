/*
 * Abstract base for refresh strategies. A subclass builds a context for a database file, passes
 * named refresh operations to the caller's callback to run, and reports which sync mode applies.
 */
using AldeTro.Data.DataContext;
using AldeTro.Data.Refresh.Internal;
using AldeTro.Composites;
using AldeTro.Sync;

namespace AldeTro.Data.Refresh
{
	public abstract class DataRefresh
	{
		public AldeTroData Data { get; }

		protected DataRefresh(AldeTroData data)
		{
			Data = data;
		}

		public abstract System.Threading.Tasks.Task<TalrotoSqlEntityContext> RefreshAsync(
			string dbFilePath, AldeTroUserSettings config, System.Func<DataRefreshOperation[], System.Threading.Tasks.Task> processDataRefreshOperationsAsync);

		public abstract InsertUpdateServiceMode ResolveActualDataSyncMode(AldeTroUserSettings config);

		/// <summary>
		/// Does nothing by default, so subclasses may skip overriding it.
		/// </summary>
		public virtual void Commit(AldeTroUserSettings config)
		{
		}
	}
}
