/*
 * Rebuilds the in-memory caches from the existing local database without contacting the web
 * service. RefreshAsync opens a context on the given file and queues one cache-fill operation per
 * table the settings call for. It lets the caller's callback run them, then returns that same
 * context. Which tables load depends on ad hoc report support, sales support, the HorsesOnFarm
 * view option and the service provider.
 */
using System.Linq;
using System.Threading.Tasks;

using AldeTro.Data.DataContext;
using AldeTro.Composites;
using AldeTro.Sync;
using System;
using System.Collections.Generic;

namespace AldeTro.Data.Refresh.Internal
{
	public class LocalDataRefresh : DataRefresh
	{
		public LocalDataRefresh(AldeTroData data) : base(data)
		{
		}

		public override async Task<TalrotoSqlEntityContext> RefreshAsync(string dbFilePath, AldeTroUserSettings config, Func<DataRefreshOperation[], Task> processDataRefreshOperationsAsync)
		{
			// True only when the view list exists and contains HorsesOnFarm in any letter case. A
			// null list gives null from ?. and so false through == true.
			var needsHorsesOnFarm =
				config.HorseViewBys?.Any(vb => vb.Equals("HorsesOnFarm", StringComparison.OrdinalIgnoreCase)) == true;

			var context = new TalrotoSqlEntityContext(dbFilePath);

			var dataRefreshOperations = new List<DataRefreshOperation>();
			// Operations are only collected here, not run. Each delegate is bound to this
			// context's cache and executes only when the callback invokes it.
			Action<string, Action> AddOperation = (name, action) =>
			{
				dataRefreshOperations.Add(new DataRefreshOperation(name, action));
			};
						
			// Ad hoc reports load when the settings support them or whenever a premier person ID
			// is set.
			if ((config.AdHocReportsSupported() || config.PremierPersonID != null))
				AddOperation("AdHocReports", context.AdHocReports.Cache.FillMemoryFromDatabase);
			AddOperation("Horses", context.Horses.Cache.FillMemoryFromDatabase);
			if (config.SalesSupported())
			{
				AddOperation("HorseSaleDefaults", context.HorseSaleDefaults.Cache.FillMemoryFromDatabase);
				AddOperation("HorseSales", context.HorseSales.Cache.FillMemoryFromDatabase);
			}
			AddOperation("LocationStatuses", context.LocationStatuses.Cache.FillMemoryFromDatabase);
			AddOperation("Paddocks", context.Paddocks.Cache.FillMemoryFromDatabase);
			AddOperation("Parms", context.Parms.Cache.FillMemoryFromDatabase);
			AddOperation("People", context.People.Cache.FillMemoryFromDatabase);
			AddOperation("Procedures", context.Procedures.Cache.FillMemoryFromDatabase);
			AddOperation("ProcedureLinks", context.ProcedureLinks.Cache.FillMemoryFromDatabase);
			AddOperation("ProcedureLinkHistory", context.ProcedureLinkHistories.Cache.FillMemoryFromDatabase);
			AddOperation("ProcedureLinkInterval", context.ProcedureLinkIntervals.Cache.FillMemoryFromDatabase);
			AddOperation("ProceduresPending", context.ProceduresPending.Cache.FillMemoryFromDatabase);
			AddOperation("ProcedureTypes", context.ProcedureTypes.Cache.FillMemoryFromDatabase);
			AddOperation("Roles", context.Roles.Cache.FillMemoryFromDatabase);
			AddOperation("WorkProfiles", context.WorkProfiles.Cache.FillMemoryFromDatabase);
			AddOperation("WorkProfileCommentFragments", context.WorkProfileCommentFragments.Cache.FillMemoryFromDatabase);
			AddOperation("WorkProfileFilters", context.WorkProfileFilters.Cache.FillMemoryFromDatabase);
			AddOperation("WorkProfileItemsReminders", context.WorkProfileItemsReminders.Cache.FillMemoryFromDatabase);
			if (needsHorsesOnFarm)
			{
				AddOperation("ServiceDetails", context.ServiceDetails.Cache.FillMemoryFromDatabase);
				AddOperation("StudCategories", context.StudCategories.Cache.FillMemoryFromDatabase);
			}
			if (config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
			{
				AddOperation("HorsesRaceClub", context.HorsesRaceClub.Cache.FillMemoryFromDatabase);
			}

			// The callback decides how the queued operations run. The context is returned only
			// after it completes, and is not disposed here, so the caller owns it.
			await processDataRefreshOperationsAsync(dataRefreshOperations.ToArray()).ConfigureAwait(false);

			return context;
		}

		/// <summary>
		/// Uses the mode recorded for this provider, and falls back to the provider default only
		/// when that lookup gives null.
		/// </summary>
		public override InsertUpdateServiceMode ResolveActualDataSyncMode(AldeTroUserSettings config)
		{
			// http://stackoverflow.com/questions/10284814/how-can-i-do-a-null-check-in-c-sharp-using-a-ternary-operator
			return Data.ResolveActualInsertUpdateServiceMode(config.ServiceProviderID) ?? Data.ResolveDefaultInsertUpdateServiceMode(config.ServiceProviderID);
		}
	}
}
