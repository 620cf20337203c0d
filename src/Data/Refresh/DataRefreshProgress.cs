/*
 * Immutable progress snapshot: a completion percentage plus the current operation, constructible
 * only within this assembly.
 */
using AldeTro.Data.Refresh;

namespace AldeTro.Data.Refresh
{
	public struct DataRefreshProgress
	{
		public int PercentComplete { get; }
		public DataRefreshOperation Operation { get; }

		internal DataRefreshProgress(int percentComplete, DataRefreshOperation dataRefreshOperation)
		{
			PercentComplete = percentComplete;
			Operation = dataRefreshOperation;
		}
	}
}
