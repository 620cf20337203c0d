/*
 * Builds movement data from App.Data.TalrotoSql. SupportedMovementProcedures picks the
 * movement-type procedures allowed by configuration. MovementsForDate uses their IDs to gather
 * history and pending entries for one date, merges them and attaches each entry's Procedure and
 * ProcedureType. AllHorses lists current horses with their location, status, optional person and
 * paddock, narrowed by App.Settings and sorted by rules that depend on the service provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeTro;
using AldeTro.Data;
using AldeTro.Entities;

namespace AldeTro.Models.Procedures.Movements
{
    public static class MovementsModel
    {
        public static IEnumerable<ProcedureItemDetail> MovementsForDate(DateTime movementDate)
        {
            // Built once and shared by both queries below.
            var movementProcedureIDs = SupportedMovementProcedures()
                .Select(m => m.ProcedureID).ToHashSet();

            // The history query runs on a background task so it overlaps the pending query below.
            // GetResult then blocks until it finishes and rethrows any exception it raised.
            var historyTask = System.Threading.Tasks.Task.Run(() =>
            {
                return App.Data.TalrotoSql.ProcedureHistory
                    .Where(ph => ph.ProcedureDate == movementDate &&
                        movementProcedureIDs.Contains(ph.ProcedureID) && !ph.Expired)
                    .OrderBy(ph => ph.ProcedureHistoryID)
                    .ToList();
            });
            // Only pending rows with ProcedureHistoryID 0 are taken, which leaves out pending rows
            // that point at a history row.
            var pending = App.Data.TalrotoSql.ProceduresPending
                .Where(pp => pp.ProcedureDate == movementDate &&
                    movementProcedureIDs.Contains(pp.ProcedureID) && !pp.Expired &&
                    pp.ProcedureHistoryID == 0)
                .ToList();

            // Items without a Procedure are dropped. Each Join keeps only items that match a
            // Procedure and then a ProcedureType, and it keeps the GetProcedurePendingID order.
            // The joins are deferred, so they run again on each enumeration.
            return historyTask
                .GetAwaiter().GetResult()
                .Select(ph => (ProcedureItem)new ProcedureHistoryItem(ph)).Concat(
                pending.Select(pp => (ProcedureItem)new ProcedurePendingItem(pp)))
                .Where(pi => pi.Procedure != null)
                .OrderBy(pi => pi.GetProcedurePendingID())
                .Join(//pending and history combined
                    App.Data.TalrotoSql.Procedures,
                    pi => pi.ProcedureID,
                    p => p.ProcedureID,
                    (pi, p) => new { pi, p }
                )
                .Join(
                    App.Data.TalrotoSql.ProcedureTypes,
                    a => a.p.ProcedureTypeID,
                    pt => pt.ProcedureTypeID,
                    (a, pt) => new ProcedureItemDetail(a.pi, a.p, pt)
                );
        }

        public static IEnumerable<Procedure> SupportedMovementProcedures()
        {
			// ProcedureTypes is loaded into memory, so the filter and join below run in memory.
			IEnumerable<ProcedureType> procdureTypes = App.Data.TalrotoSql.ProcedureTypes.ToList();
			if (!string.IsNullOrEmpty(App.Data.Config.AllowedProcedureTypeIDs))
			{
				// Example: "3,,7" keeps types 3 and 7, since empty entries are skipped. An entry
				// that is not a number makes int.Parse throw.
				var allowedProcedureTypeList = App.Config.AllowedProcedureTypeIDs.Split(',', StringSplitOptions.RemoveEmptyEntries)
					.Select(int.Parse).ToHashSet();
				procdureTypes = procdureTypes.Where(pt => allowedProcedureTypeList.Contains(pt.ProcedureTypeID));
			}


            // A procedure qualifies if any one of the four flags is set.
            return procdureTypes
                .Join(
                    App.Data.TalrotoSql.Procedures,
                    procedureType => procedureType.ProcedureTypeID,
                    procedure => procedure.ProcedureTypeID,
                    (procedureType, procedure) => procedure)
                .Where(p => p.IsMovement || p.IsArrival || p.IsDeparture || p.IsAgistmentChanged);
        }

        public static IEnumerable<Models.Procedures.Trackwork.HorseLocationInfo> AllHorses()
        {
			// Location and status are inner joins, so a horse missing either is dropped. The
			// person is a left join, so p may be null. Only current, non-expired horses remain.
			IEnumerable<Models.Procedures.Trackwork.HorseLocationInfo> horses =
                App.Data.TalrotoSql.Horses
                .Join(
                    App.Data.TalrotoSql.Locations,
                    h => h.CurrentLocationID,
                    l => l.LocationID,
                    (h, l) => new { h, l }
                ).Join(
                    App.Data.TalrotoSql.LocationStatuses,
                    a => a.l.StatusID,
                    ls => ls.StatusID,
                    (a, ls) => new { a.h, a.l, ls }
                ).SelectMany(
                    a => App.Data.TalrotoSql.People
                        .Where(pg => pg.PersonID == a.l.PersonID)
					.DefaultIfEmpty()  ,
                    (a, p) => new { a.h, a.l, a.ls, p }
                )
                .Where(a => !a.h.Expired && a.h.CurrentHorse)
                .Select(a => new Models.Procedures.Trackwork.HorseLocationInfo(a.h, a.l, a.ls, a.p));
			

			 
            
			// A setting of 0 means no filter. A nonzero value keeps only horses whose location's
			// PersonID or whose TrainerID matches it.
			if (App.Settings.PropertyID != 0)
            {
                horses = horses.Where(e => e.Location.PersonID == App.Settings.PropertyID);
            }

            if (App.Settings.TrainerID != 0)
            {
                horses = horses.Where(e => e.Horse.TrainerID == App.Settings.TrainerID);
            }



			// Materialised so the Paddock set below stays on the same objects that get sorted. A
			// deferred Select would create new objects on each enumeration and lose it.
			var returnList = horses.ToList();

            foreach (var item in returnList) {
                // One query per horse, using only the first HorsePaddocks row. A horse with no row
                // keeps Paddock unset.
                var paddock = App.Data.TalrotoSql.HorsePaddocks.FirstOrDefault(hp => hp.HorseID == item.Horse.HorseID);
                if (paddock != null){
                    item.Paddock = App.Data.TalrotoSql.Paddocks.Find(paddock.PaddockID);   
                }
            }

            horses = returnList;

            return ApplyDefaultSort(horses);
        }

        static IOrderedEnumerable<Models.Procedures.Trackwork.HorseLocationInfo> ApplyDefaultSort(IEnumerable<Models.Procedures.Trackwork.HorseLocationInfo> collection)
        {
            // The primary key is the property's DisplayName. Horses without a property have a null
            // key, which sorts first.
            var result = collection.OrderBy(h => h.Property?.DisplayName);

            // For ServiceProviderID 114, paddock name becomes the second key, ahead of horse name.
            if (App.Data.Config.ServiceProviderID == 114)
                result = result.ThenBy(h => h.Paddock?.PaddockName);

            if(App.Data.Config.ServiceProviderID == 475)
            {
                // For ServiceProviderID 475 the last key is the nickname or country, falling back
                // to Name and then to empty. For example, an empty nickname and the name "Bolt"
                // sort as "bolt". The plain Name key below is not used in this case.
                return result.ThenBy(h =>
                {
                    var name = h.Horse.GetNicknameOrCountry();
                    if (string.IsNullOrEmpty(name))
                        name = h.Horse.Name;
                    return (name ?? string.Empty).ToLowerInvariant();
                });
            }

            // Names are lowercased so the sort ignores case, and a null name sorts as an empty
            // string.
            return result.ThenBy(h => (h.Horse.Name ?? string.Empty).ToLowerInvariant());
        }
    }

}
