/*
 * Builds the trackwork data behind procedure entry: the chosen procedure dates, the procedure
 * types and procedures open for entry, the pending and completed work per horse, and lists of
 * horses with their location, status, person and paddock. All members are static and read App.Data
 * tables, App.Settings and App.Data.Config, so results depend on the current login and settings.
 * The core ScheduledWork overload runs the history query on a worker thread while it filters
 * pending rows. It then merges both, applies work profile and gear rules, and joins each item to
 * its procedure and type. The other ScheduledWork, ScheduledWorks and Schedules methods either
 * feed it or repeat its pending-row filtering, ScheduledWorks and the multi-horse Schedules leave
 * their results in static fields, and ProcedureDates stores DateTime.MinValue to mean today.
 */
using Talroto.Linq;
using AldeTro.Models.Filters.Horses;
using AldeTro.Models;
using Plugin.Media.Abstractions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using Talroto.Linq;
using System.Linq.Expressions;
using System.Diagnostics;

namespace AldeTro.Models.Procedures.Trackwork
{
    public static class TrackworkModel
    {
        /// <summary>
        /// Holds the chosen dates. A single DateTime.MinValue entry is the stored form of today, so
        /// a fresh start, or setting today, reads back as the current day even after midnight has
        /// passed.
        /// </summary>
        static DateTime[] _procedureDates = new DateTime[] { DateTime.MinValue };

        /// <summary>
        /// Set only by Schedules(Horse[]), to a deferred query of pending items ordered by
        /// GetProcedurePendingID. The core ScheduledWork declares a local with the same name, which
        /// hides this field inside that method.
        /// </summary>
        public static IEnumerable<ProcedureItem> procedureItems;
        /// <summary>
        /// Set by Schedules(Horse[]): it is overwritten with each horse's rows while that method
        /// loops, then left holding the combined rows of all horses.
        /// </summary>
        public static IEnumerable<ProcedurePending> proceduresPending;
        /// <summary>
        /// Reads and writes translate between the caller's dates and the stored marker. Example:
        /// setting { today } stores { MinValue }, and reading it tomorrow returns { tomorrow }. An
        /// array of two or more dates is stored and returned as given, even if it contains today or
        /// MinValue.
        /// </summary>
        public static DateTime[] ProcedureDates
        {
            get
            {
                if (_procedureDates.Length == 1 && _procedureDates[0] == DateTime.MinValue)
                {
                    return new[] { DateTime.Today };
                }

                return _procedureDates;
            }
            set
            {
                // The && binds tighter than ||, so the marker is stored for null, for an empty
                // array, or for exactly one element equal to today; every other array is kept as
                // is.
                _procedureDates = value == null || value.Length == 0 || value.Length == 1 && value[0] == DateTime.Today ? new[] { DateTime.MinValue } : value;
            }
        }

        /// <summary>
        /// Wraps ProcedureDates for screens that work on one date. Reading returns today when the
        /// marker is stored, else the one stored date. Writing today stores the marker, so the
        /// value follows the calendar day just as ProcedureDates does.
        /// </summary>
        public static DateTime SingleProcedureDate
        {
            get
            {
                if (ProcedureDates.Length == 1)
                {
                    var dt = ProcedureDates[0];
                    if (dt == DateTime.Today)
                    {
                        dt = DateTime.MinValue;
                    }
                    return dt == DateTime.MinValue ? DateTime.Today : dt;
                }
                // Reached only when two or more dates are stored. The ProcedureDates getter never
                // returns an empty array, so a length of zero cannot get here.
                throw new ArgumentException(string.Format("Expected one ProcedureDate, actual amount {0}", ProcedureDates.Length));
            }
            set { 
                var dt  = (value == DateTime.Today ? DateTime.MinValue : value);
                ProcedureDates = new DateTime[] { dt }; 
            }
        }

        /// <summary>
        /// Lists the procedure types offered for batch entry, sorted by name with
        /// AlphanumericStringCompararer. A workProfileId of 0 keeps every work profile; any other
        /// value keeps only types of that profile.
        /// </summary>
        public static IEnumerable<ProcedureType> ResolveValidProcedureTypes(int workProfileId = 0)
        {
            // When sales are supported but the login cannot change sale status, this query also
            // leaves out types whose name contains "Passed In" in any letter case. Otherwise the
            // two queries match.
            if (App.Data.Config.SalesSupported() && !App.Data.Config.CanChangeSaleStatus)
            {
                return App.Data.TalrotoSql.ProcedureTypes
                    .Where(pt => pt.BatchEntry && pt.ProcedureTypeName.IndexOf("Passed In", StringComparison.OrdinalIgnoreCase) == -1 && (workProfileId == 0 || workProfileId == pt.WorkProfileID))
                    .OrderBy(pt => pt.ProcedureTypeName, AlphanumericStringCompararer.Instance);
            }

            return App.Data.TalrotoSql.ProcedureTypes
                .Where(pt => pt.BatchEntry && (workProfileId == 0 || workProfileId == pt.WorkProfileID))
                .OrderBy(pt => pt.ProcedureTypeName, AlphanumericStringCompararer.Instance);
        }

        /// <summary>
        /// Procedures of one type that pass IsSupportedOnMobile, sorted by description. An unknown
        /// type ID gives an empty sequence.
        /// </summary>
        public static IEnumerable<Procedure> ProceduresForType(int procedureTypeID)
        {
            return App.Data.TalrotoSql.Procedures
                .Where(p => p.ProcedureTypeID == procedureTypeID && p.IsSupportedOnMobile())
                .OrderBy(p => p.Description, AlphanumericStringCompararer.Instance);
        }



        /// <summary>
        /// Single-date form of the core overload, with showAllPreviousWork false. default(DateTime)
        /// is DateTime.MinValue, so a call made without a date makes the core method ignore dates
        /// and return work for every date.
        /// </summary>
        public static IEnumerable<ProcedureItemDetail> ScheduledWork(Horse horse = null, DateTime procedureDate = default, int nominationID = 0, bool includeGear = true, WorkProfile workProfile = null, bool entryScreen = true)
        {
            return ScheduledWork(horse, new[] { procedureDate }, nominationID, includeGear, workProfile, entryScreen, false);
        }

        /// <summary>
        /// Last list built by ScheduledWorks. It keeps its previous value when that method fails.
        /// </summary>
        public static IEnumerable<ProcedureItemDetail> scheduleworkList { get; set; } = null;
        public static IEnumerable<ProcedureItemDetail> ScheduledWorks(Horse[] horses, DateTime procedureDate = default, int nominationID = 0, bool includeGear = true, WorkProfile workProfile = null, bool entryScreen = true)
        {
            try
            {
                var works = new List<ProcedureItemDetail>();
                foreach (var horse in horses)
                {
                    // Each pass adds that horse's result, so the method returns the work for every
                    // horse. An empty array returns an empty list.
                    works.AddRange(ScheduledWork(horse, procedureDate, nominationID, includeGear, workProfile, entryScreen));
                }

                // The concrete list is stored before it is returned, so scheduleworkList and the
                // return value are the same object.
                scheduleworkList = works;
                return scheduleworkList;
            }

            catch (Exception e)
            {
                // Any exception raised for any horse ends here, as does a null horses array, which
                // makes the foreach throw. The caller then gets null rather than a partial list.
                return null;
            }
        }

        /// <summary>
        /// With showAllPreviousWork true, this forwards straight to the core overload. Otherwise it
        /// narrows the core result to items whose procedure is a valid procedure, or is the linked
        /// procedure of a valid one, where validity comes from the type test below.
        /// </summary>
        public static IEnumerable<ProcedureItemDetail> ScheduledWork(bool showAllPreviousWork,Horse horse = null, DateTime procedureDate = default, int nominationID = 0, bool includeGear = true, WorkProfile workProfile = null, bool entryScreen = true)
        {
            if (showAllPreviousWork)
            {
                return ScheduledWork(horse, new[] { procedureDate }, nominationID, includeGear, workProfile, entryScreen,showAllPreviousWork);
            }
            else
            {
                   var validProcedures = from p in App.Data.TalrotoSql.Procedures
                                  join pt in App.Data.TalrotoSql.ProcedureTypes on p.ProcedureTypeID equals pt.ProcedureTypeID
                                  select new { p, pt };

                // With no workProfile, batch-entry types pass and all other types fail, because
                // their WorkProfileID is compared with null. With a workProfile, only types of
                // that profile pass, batch entry or not. Example: for workProfile ID 5, a type
                // with WorkProfileID 3 and BatchEntry true is dropped.
                validProcedures = validProcedures.Where(a =>
                {
                    if (workProfile != null || !a.pt.BatchEntry)
                        return a.pt.WorkProfileID == workProfile?.WorkProfileID;
                    return true;
                });

                // Both ID sequences stay deferred, so each Contains call in the filter below runs
                // the join and the predicate again over the current tables.
                var validProcedureIDs = from vp in validProcedures
                                        select vp.p.ProcedureID;

                // A null or non-positive LinkedProcedureID is skipped, so no zero ID enters this
                // set.
                var validLinkedProcedureIDs = from lp in validProcedures
                                              where (lp.p.LinkedProcedureID ?? 0) > 0
                                              select lp.p.LinkedProcedureID ?? 0;

                return ScheduledWork(horse, new[] { procedureDate }, nominationID, includeGear, workProfile, entryScreen,showAllPreviousWork).Where(p => validProcedureIDs.Contains(p.Procedure.ProcedureID) ||
                    validLinkedProcedureIDs.Contains(p.Procedure.ProcedureID));
            }


        }

        /// <summary>
        /// Core query. It starts the completed-history query on a worker thread, builds the pending
        /// list in the meantime, then waits for the history. Pending rows are narrowed by work
        /// profile and gear rules, merged with the history items, and joined to their procedure and
        /// type. A last filter uses the work profiles permitted under the login. Every caller in
        /// this class passes a one-element date array.
        /// </summary>
        public static IEnumerable<ProcedureItemDetail> ScheduledWork(Horse horse = null, DateTime[] procedureDates = null, int nominationID = 0, bool includeGear = true, WorkProfile workProfile = null, bool entryScreen = true, bool showAllPreviousWork = false)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // A horseID of 0, from a null horse, removes the horse filter in both queries below. A
            // nominationID of 0 and a saleID of 0 likewise remove their filters.
            int horseID = horse?.HorseID ?? 0;

            int workProfileID = workProfile?.WorkProfileID ?? 0;
            // A negative SaleID from settings is treated as 0, which means no sale filter.
            int saleID = App.Settings.SaleID;
            if (saleID < 0)
            {
                saleID = 0;
            }

            bool ignoreDate = false;

            // Both a purchase-slip work profile and any MinValue date switch off the date filter,
            // so work for all dates is returned.
            if (workProfile?.HasPurchaseSlip == true) 
            {
                ignoreDate = true;
            }

            if ( procedureDates?.IndexOf(DateTime.MinValue) > -1) 
            {
                ignoreDate = true;
            }

            // Runs at the same time as the pending query. Unless ignoreDate is set, it keeps only
            // rows whose ProcedureDate is one of the requested dates. ToList materializes the rows
            // inside the task, so the database work finishes there. The descending ProcedureID
            // order is later replaced by the sort on GetProcedurePendingID.
            var completedHistoryTask = Task.Run(() => {
                return (from h in App.Data.TalrotoSql.ProcedureHistory
                    where (horseID == 0 || h.HorseID == horseID) &&
                          (nominationID == 0 || h.NominationID == nominationID) &&
                          (saleID == 0 || h.SaleID == saleID) &&
                          (ignoreDate || procedureDates.Contains(h.ProcedureDate))
                    orderby h.ProcedureID descending
                    select h).Distinct(p => p.ProcedureHistoryID).ToList();
                    });

            // query for pending procedures
            HashSet<DateTime> procedureDateSet = null;
            // When dates are ignored, the set stays null and the ?? true below lets every date
            // through. Otherwise the HashSet gives a quick lookup for each pending row.
            if (!ignoreDate)
            {
                procedureDateSet = new HashSet<DateTime>(procedureDates);
            }
            // Only open rows are taken: not expired and not yet tied to a history row
            // (ProcedureHistoryID 0). On the entry screen with scheduling off, any status except
            // Cancelled passes; on the entry screen with scheduling on, only Completed passes; off
            // the entry screen, any status except Cancelled passes. horse.HorseID is read only
            // when horseID is nonzero, so horse is non-null at that point.
            IEnumerable<ProcedurePending> scheduledProcedures = (from pp in App.Data.TalrotoSql.ProceduresPending
                                                                 where (horseID == 0 || pp.HorseID == horse.HorseID) &&
                                                                    (procedureDateSet?.Contains(pp.ProcedureDate) ?? true) &&
                                                                    (nominationID == 0 || pp.NominationID == nominationID) &&
                                                                    (saleID == 0 || pp.SaleID == saleID) &&
                                                                    (!pp.Expired && pp.ProcedureHistoryID == 0) &&
                                                                    (entryScreen
                                                                        ? (!App.Config.ProcedureSchedulingEnabled ? pp.PendingStatus != ProcedurePendingStatus.Cancelled :
                                                                               pp.PendingStatus == ProcedurePendingStatus.Completed)
                                                                        : pp.PendingStatus != ProcedurePendingStatus.Cancelled)
                                                                 select pp).ToList();

            // GetAwaiter().GetResult() blocks until the history query ends. It rethrows that
            // query's exception directly, not wrapped in an AggregateException.
            var completedHistory = completedHistoryTask.GetAwaiter().GetResult();

            // extra work should show procedures with this work profile ID
            if (workProfileID != 0)
            {
                // Rows whose linked procedure has a type in this work profile, or in profile 0,
                // count as extra work for the profile. Rows with no LinkedProcedureID fail the
                // join and never enter this set.
                var extraProceduresPending = (from a in (from pp in scheduledProcedures
                                                          join p in App.Data.TalrotoSql.Procedures
                                                          on pp.LinkedProcedureID equals (int?)p.ProcedureID
                                                          select new { pp, p })
                                              join pt in App.Data.TalrotoSql.ProcedureTypes
                                              on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                                              where pt.WorkProfileID == workProfileID || pt.WorkProfileID == 0
                                              select a).Select(a => a.pp);

                // Keeps rows by their own procedure's type: the type belongs to this work profile,
                // or it is in profile 0 and the row has no positive linked procedure. Example:
                // with profile 5, a row whose own type is in profile 0 and which links to a
                // procedure typed profile 5 fails here but passes the extra set, so it still
                // appears.
                var mainProceduresPending = (from a in (from pp in scheduledProcedures
                                                        join p in App.Data.TalrotoSql.Procedures
                                                        on pp.ProcedureID equals p.ProcedureID
                                                        select new { pp, p })
                                             join pt in App.Data.TalrotoSql.ProcedureTypes
                                             on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                                             where
                                             (pt.WorkProfileID == workProfileID ||
                                             (pt.WorkProfileID == 0 &&
                                             (a.pp.LinkedProcedureID == null || a.pp.LinkedProcedureID <= 0)))
                                             select a).Select(a => a.pp);

                // Both sets draw the same objects from one list, so Union keeps a row found in
                // both only once. A row in neither set is dropped, and the result stays deferred
                // over the materialized pending list.
                scheduledProcedures = mainProceduresPending.Union(extraProceduresPending);
            }

            // Gear handling applies only when sales are not supported. With sales supported, gear
            // rows are neither added nor removed.
            if (!App.Data.Config.SalesSupported())
            {
                int[] gearProcedureIDs = new int[] {};

                // find all procedure IDs that contain "gear"
                if (GearProcedureType() != null)
                {
                    // When no gear type is found, the array stays empty, so the branches below add
                    // nothing and remove nothing.
                    gearProcedureIDs = (from p in App.Data.TalrotoSql.Procedures
                                        where p.ProcedureTypeID == GearProcedureType().ProcedureTypeID
                                        select p.ProcedureID).ToArray();
                }

                if (includeGear)
                {
                    // Gear rows come straight from the table and are filtered only by horse,
                    // nomination and open state. They therefore appear for any date, sale or
                    // pending status, even ones the main pending query filtered out.
                    var extraGear = (from pp in App.Data.TalrotoSql.ProceduresPending
                                     where (horse == null || pp.HorseID == horse.HorseID) &&
                                        (nominationID == 0 || pp.NominationID == nominationID) && gearProcedureIDs.Contains(pp.ProcedureID) &&
                                        (!pp.Expired && pp.ProcedureHistoryID == 0)
                                     select pp).Distinct();

                    scheduledProcedures = scheduledProcedures.Concat(extraGear).Distinct();
                }
                else
                {
                    // Without gear, any gear rows that passed the date and status filters are
                    // removed.
                    scheduledProcedures = from pp in scheduledProcedures
                                          where !gearProcedureIDs.Contains(pp.ProcedureID)
                                          select pp;
                }
            }

            // History rows and pending rows become one list of ProcedureItem, ordered by
            // GetProcedurePendingID, and items whose Procedure is null are dropped. Materializing
            // here builds each wrapper object once. This local hides the static field of the same
            // name, so that field is not changed here.
            var procedureItems = (from pi in (from ph in completedHistory
                                              select (ProcedureItem)new ProcedureHistoryItem(ph)).Concat(from pp in scheduledProcedures
                                                                                                         select (ProcedureItem)new ProcedurePendingItem(pp))
                                  where pi.Procedure != null
                                  orderby pi.GetProcedurePendingID()
                                  select pi).ToList();

            HashSet<int> allowedWorkProfileIDs = null;
            // The allowed set is built only when sales are supported or work profiles are
            // configured. When it stays null, the first condition below evaluates to true and no
            // rows are filtered by work profile.
            if (App.Data.Config.SalesSupported() || (App.Data.Config.WorkProfiles != null && App.Data.Config.WorkProfiles.Length > 0))
            {
                 allowedWorkProfileIDs =
                     new HashSet<int>(WorkProfile.EnumerateWorkProfilesPermittedUnderLogin(App.Data.Config).Select(wp => wp.WorkProfileID));
            }

            // Each item is joined to its procedure and type, and items whose procedure or type is
            // missing drop out of the inner joins. A row survives when its type's work profile is
            // not in allowedWorkProfileIDs and at least one listed condition holds. Example: sales
            // not supported, a type with WorkProfileID 0, a pending item with no linked procedure,
            // ServiceProviderID not 444 and showAllPreviousWork false make every condition false,
            // so the row is hidden.
            var result = from a in (from pi in procedureItems
                                    join p in App.Data.TalrotoSql.Procedures
                                    on pi.ProcedureID equals p.ProcedureID
                                    select new { pi, p })
                         join pt in App.Data.TalrotoSql.ProcedureTypes
                        on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                         where
                             // exclude work profiles that have been provided by WorkProfiles.
                             !(allowedWorkProfileIDs?.Contains(pt.WorkProfileID) ?? false) &&
                             // procedures without a work profile are hidden unless sales are supported
                             ((pt.WorkProfileID != 0 || App.Data.Config.SalesSupported()) ||
                             // include wp null procedures that are loose procedures
                             ((a.pi as ProcedurePendingItem)?.ProcedurePending?.LinkedProcedureID > 0) ||
                             // completed procedures need to show up in catalogue comparison report
                             (App.Data.Config.ServiceProviderID == 444 && a.pi is ProcedureHistoryItem) ||
                             // include in previous work
                             showAllPreviousWork)
                         select new ProcedureItemDetail(a.pi, a.p, pt);

            stopWatch.Stop();

            // Returned unmaterialized: each enumeration rebuilds the ProcedureItemDetail objects
            // and runs the SalesSupported and ServiceProviderID checks in the where clause again.
            return result;
        }

        /// <summary>
        /// Pending work scheduled for one exact date: only open, unexpired rows with status
        /// Scheduled. Unlike the core ScheduledWork, it reads no history, applies no gear rules and
        /// no login work-profile filter, and treats MinValue as an ordinary date. Its work profile
        /// narrowing matches the core method.
        /// </summary>
        public static IEnumerable<ProcedureItemDetail> Schedules(Horse horse, DateTime procedureDate, int nominationID = 0, WorkProfile workProfile = null)
        {
            // Helpers
            int horseID = horse?.HorseID ?? 0;
            int workProfileID = workProfile?.WorkProfileID ?? 0;

            int saleID = App.Settings.SaleID;
            if (saleID < 0)
            {
                saleID = 0;
            }

            // query for pending procedures
            IEnumerable<ProcedurePending> scheduledProcedures = (from pp in App.Data.TalrotoSql.ProceduresPending
                                                                 where (horseID == 0 || pp.HorseID == horse.HorseID) &&
                                                                    pp.ProcedureDate == procedureDate &&
                                                                    (nominationID == 0 || pp.NominationID == nominationID) &&
                                                                    (saleID == 0 || pp.SaleID == saleID) &&
                                                                    (!pp.Expired && pp.ProcedureHistoryID == 0) &&
                                                                    pp.PendingStatus == ProcedurePendingStatus.Scheduled
                                                                 select pp).ToList();

            // extra work should show procedures with this work profile ID
            if (workProfileID != 0)
            {
                var extraProceduresPending = (from a in (from pp in scheduledProcedures
                                                          join p in App.Data.TalrotoSql.Procedures
                                                          on pp.LinkedProcedureID equals (int?)p.ProcedureID
                                                          select new { pp, p })
                                              join pt in App.Data.TalrotoSql.ProcedureTypes
                                              on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                                              where pt.WorkProfileID == workProfileID || pt.WorkProfileID == 0
                                              select a).Select(a => a.pp);

                var mainProceduresPending = (from a in (from pp in scheduledProcedures
                                                        join p in App.Data.TalrotoSql.Procedures
                                                        on pp.ProcedureID equals p.ProcedureID
                                                        select new { pp, p })
                                             join pt in App.Data.TalrotoSql.ProcedureTypes
                                             on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                                             where
                                             (pt.WorkProfileID == workProfileID ||
                                             (pt.WorkProfileID == 0 && (a.pp.LinkedProcedureID == null || a.pp.LinkedProcedureID <= 0)))
                                             select a).Select(a => a.pp);

                scheduledProcedures = mainProceduresPending.Union(extraProceduresPending);
            }


            // Deferred chain: building the items, ordering them and running the joins below all
            // happen when the caller enumerates the result, and again on each later enumeration.
            var procedureItems = from pi in (from pp in scheduledProcedures select new ProcedurePendingItem(pp))
                                 where pi.Procedure != null
                                 orderby pi.GetProcedurePendingID()
                                 select pi;

            var result = from a in (from pi in procedureItems
                                    join p in App.Data.TalrotoSql.Procedures
                                    on pi.ProcedureID equals p.ProcedureID
                                    select new { pi, p })
                         join pt in App.Data.TalrotoSql.ProcedureTypes
                        on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                         select new ProcedureItemDetail(a.pi, a.p, pt);

            return result;
        }

        /// <summary>
        /// Multi-horse form of Schedules. For each element, it repeats the single-horse query and
        /// work profile narrowing, writing through the static proceduresPending field, and appends
        /// the rows to allPending. A null element gives horseID 0, which drops the horse filter and
        /// pulls every horse's scheduled rows for that date. A horse listed twice adds its rows
        /// twice.
        /// </summary>
        public static IEnumerable<ProcedureItemDetail> Schedules(Horse[] horse, DateTime procedureDate, int nominationID = 0, WorkProfile workProfile = null)
        {

            // Each horse's pending rows are gathered into one list, which then replaces
            // proceduresPending before the items are built.
            var allPending = new List<ProcedurePending>();
            foreach (var item in horse)
            {
                // Helpers
                int horseID = item?.HorseID ?? 0;
                int workProfileID = workProfile?.WorkProfileID ?? 0;

                int saleID = App.Settings.SaleID;
                if (saleID < 0)
                {
                    saleID = 0;
                }

                // query for pending procedures

                proceduresPending = (from pp in App.Data.TalrotoSql.ProceduresPending
                                                                     where (horseID == 0 || pp.HorseID == item.HorseID) &&
                                                                        pp.ProcedureDate == procedureDate &&
                                                                        (nominationID == 0 || pp.NominationID == nominationID) &&
                                                                        (saleID == 0 || pp.SaleID == saleID) &&
                                                                        (!pp.Expired && pp.ProcedureHistoryID == 0) &&
                                                                        pp.PendingStatus == ProcedurePendingStatus.Scheduled
                                                                     select pp).ToList();

                // extra work should show procedures with this work profile ID
                if (workProfileID != 0)
                {
                    // These are the same extra and main sets as in the core method, built over
                    // this horse's list.
                    var extraProceduresPending = (from a in (from pp in proceduresPending
                                                             join p in App.Data.TalrotoSql.Procedures
                                                             on pp.LinkedProcedureID equals (int?)p.ProcedureID
                                                             select new { pp, p })
                                                  join pt in App.Data.TalrotoSql.ProcedureTypes
                                                  on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                                                  where pt.WorkProfileID == workProfileID || pt.WorkProfileID == 0
                                                  select a).Select(a => a.pp);

                    var mainProceduresPending = (from a in (from pp in proceduresPending
                                                            join p in App.Data.TalrotoSql.Procedures
                                                            on pp.ProcedureID equals p.ProcedureID
                                                            select new { pp, p })
                                                 join pt in App.Data.TalrotoSql.ProcedureTypes
                                                 on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                                                 where
                                                 (pt.WorkProfileID == workProfileID ||
                                                 (pt.WorkProfileID == 0 && (a.pp.LinkedProcedureID == null || a.pp.LinkedProcedureID <= 0)))
                                                 select a).Select(a => a.pp);

                    proceduresPending = mainProceduresPending.Union(extraProceduresPending);
                }
                // AddRange enumerates the deferred Union right away, before the next pass
                // overwrites proceduresPending, so each horse's filtered rows are captured.
                allPending.AddRange(proceduresPending);
            }
            // After the loop, the static field holds the combined list and the static
            // procedureItems holds a deferred query over it, so readers of either field see this
            // call's results.
            proceduresPending = allPending;
            procedureItems = (from pi in (from pp in proceduresPending select new ProcedurePendingItem(pp))
                              where pi.Procedure != null
                              orderby pi.GetProcedurePendingID()
                              select pi);

            var result = from a in (from pi in procedureItems
                                    join p in App.Data.TalrotoSql.Procedures
                                    on pi.ProcedureID equals p.ProcedureID
                                    select new { pi, p })
                         join pt in App.Data.TalrotoSql.ProcedureTypes
                        on a.p.ProcedureTypeID equals pt.ProcedureTypeID
                         select new ProcedureItemDetail(a.pi, a.p, pt);

            return result;
        }

        /// <summary>
        /// Lists current, unexpired horses with their location, location status and the person on
        /// the location. The person comes from a left join, so a horse whose location has no
        /// matching person still appears with a null person. A horse without a location or status
        /// row does not appear. Nonzero PropertyID and TrainerID settings narrow the list.
        /// </summary>
        public static IEnumerable<HorseLocationInfo> AllHorses()
        {
            IEnumerable<HorseLocationInfo> result = from a in (from h in App.Data.TalrotoSql.Horses
                                                               join l in App.Data.TalrotoSql.Locations
                                                               on h.CurrentLocationID equals l.LocationID
                                                               select new { h, l })
                                                    join ls in App.Data.TalrotoSql.LocationStatuses
                                                    on a.l.StatusID equals ls.StatusID
                                                    from pg in App.Data.TalrotoSql.People.Where(pg => pg.PersonID == a.l.PersonID).DefaultIfEmpty()
                                                    where !a.h.Expired && a.h.CurrentHorse
                                                    select new HorseLocationInfo(a.h, a.l, ls, pg);

            if (App.Settings.PropertyID != 0)
            {
                result = result.Where(e => e.Location.PersonID == App.Settings.PropertyID);
            }

            if (App.Settings.TrainerID != 0)
            {
                result = result.Where(e => e.Horse.TrainerID == App.Settings.TrainerID);
            }

            // The list is materialized before Paddock is set. The query creates new
            // HorseLocationInfo objects on each enumeration, so values set during one pass would
            // be lost on the next.
            var horsesList = result.ToList();
            foreach (var horseItem in horsesList)
            {
                // Takes the first HorsePaddock row for the horse. A horse with no row keeps its
                // Paddock unchanged.
                var horsepaddock = App.Data.TalrotoSql.HorsePaddocks.FirstOrDefault(hp => hp.HorseID == horseItem.Horse.HorseID);
                if (horsepaddock != null)
                {
                    horseItem.Paddock = App.Data.TalrotoSql.Paddocks.Find(horsepaddock.PaddockID);
                }
            }
            result = horsesList;

            // The sorted result is deferred over the list, so each enumeration sorts it again.
            return ApplyDefaultSort(result);
        }

        /// <summary>
        /// Lists horses whose current location belongs to a chosen person, limited by location
        /// status. "Training" and "Pre-Training" always pass, compared without case. With sales
        /// supported, every status passes; with WorkEntryShowHorsesNotInTraining, every status
        /// except "Exit" passes.
        /// </summary>
        public static IEnumerable<HorseLocationInfo> HorsesOnProperty()
        {
            // This full set stays in use when ServiceProviderID is 874 or 10, or when sales are
            // supported.
            IEnumerable<Person> people = App.Data.TalrotoSql.People.Where(p => !p.Expired && p.CurrentPerson);

            // Properties are identified by the "Our Property" role, except for these service providers.
            if (App.Data.Config.ServiceProviderID != 874 && App.Data.Config.ServiceProviderID != 10 && !App.Data.Config.SalesSupported())
            {
                // Roles.First throws InvalidOperationException if no "Our Property" role exists.
                // Only person-role rows whose DateExpired is DateTime.MinValue count. The list is
                // built once here, so the horse query below reuses it.
                var ourPropertyRole = App.Data.TalrotoSql.Roles.First(r => string.Equals(r.RoleDescription, "Our Property", StringComparison.OrdinalIgnoreCase));
                people = (from pr in App.Data.TalrotoSql.PersonRoles.Where(pr => pr.RoleID == ourPropertyRole.RoleID)
                          join p in people on pr.PersonID equals p.PersonID
                          where pr.DateExpired == DateTime.MinValue
                          select p).ToList();
            }

            var allowAllHorses = App.Data.Config.SalesSupported();
            var allowHorsesNotInTraining = App.Data.Config.WorkEntryShowHorsesNotInTraining;

            // The inner join on people drops any horse whose location person is not in the set.
            // Unlike AllHorses, there is no left join, so a location without a matching person
            // removes the horse.
            IEnumerable<HorseLocationInfo> result = (from a in (from h in App.Data.TalrotoSql.Horses
                                                                join l in App.Data.TalrotoSql.Locations
                                                                on h.CurrentLocationID equals l.LocationID
                                                                select new { h, l })
                                                     join ls in App.Data.TalrotoSql.LocationStatuses
                                                     on a.l.StatusID equals ls.StatusID
                                                     join pg in people on a.l.PersonID equals pg.PersonID
                                                     where !a.h.Expired && a.h.CurrentHorse
                                                     where allowAllHorses
                                                         || (allowHorsesNotInTraining && !string.Equals(ls.Property, "Exit", StringComparison.OrdinalIgnoreCase))
                                                         || string.Equals(ls.Property, "Training", StringComparison.InvariantCultureIgnoreCase)
                                                         || string.Equals(ls.Property, "Pre-Training", StringComparison.InvariantCultureIgnoreCase)
                                                     select new HorseLocationInfo(a.h, a.l, ls, pg));

            // For ServiceProviderID 200, a filter built from settings with HorseFilterBuilder
            // replaces the PropertyID and TrainerID checks that all other providers use.
            // FilterByProjection applies it to each item's Horse.
            if (App.Data.Config.ServiceProviderID == 200)
            {
                var filter = HorseFilterBuilder.FromSettings(App.Data, App.Settings).Build();
                result = filter.FilterByProjection(result, i => i.Horse);
            }
            else
            {
                if (App.Settings.PropertyID != 0)
                {
                    result = result.Where(e => e.Location.PersonID == App.Settings.PropertyID);
                }

                if (App.Settings.TrainerID != 0)
                {
                    result = result.Where(e => e.Horse.TrainerID == App.Settings.TrainerID);
                }
            }

            List<HorseLocationInfo> horsesAtProperty = new List<HorseLocationInfo>();

            // As in AllHorses, the list is materialized before paddocks are attached, so the
            // Paddock values persist.
            horsesAtProperty = result.ToList();
            foreach (var horseItem in horsesAtProperty)
            {
                var horsepaddock = App.Data.TalrotoSql.HorsePaddocks.FirstOrDefault(hp => hp.HorseID == horseItem.Horse.HorseID);
                if(horsepaddock != null )
                {
                    horseItem.Paddock = App.Data.TalrotoSql.Paddocks.Find(horsepaddock.PaddockID);
                }            
            }
            result = horsesAtProperty;

            return ApplyDefaultSort(result);
        }


        /// <summary>
        /// Sorts by the property display name, with null names first under the default string
        /// comparer. For ServiceProviderID 114 it then sorts by paddock name, and it finally sorts
        /// by a lowercased horse name so letter case does not change the order. Example: "Bravo"
        /// and "alpha" become "bravo" and "alpha", so alpha sorts first.
        /// </summary>
        private static IOrderedEnumerable<HorseLocationInfo> ApplyDefaultSort(IEnumerable<HorseLocationInfo> collection)
        {
            // apply default sort
            var filterInfo = collection.OrderBy(h => h.Property?.DisplayName);

            if (App.Data.Config.ServiceProviderID == 114)
            {
                filterInfo = filterInfo.ThenBy(h => h.Paddock?.PaddockName);
            }
            
            if (App.Data.Config.ServiceProviderID == 475)
            {
                // For ServiceProviderID 475, the name key matches ExtractName: nickname or
                // country, falling back to Name when that is null or empty. An empty key sorts
                // first.
                filterInfo = filterInfo.ThenBy(h => { var displayName = h.Horse.GetNicknameOrCountry(); 
                                                      if (string.IsNullOrEmpty(displayName)) 
                                                      {
                                                        displayName = h.Horse.Name;
                                                      }
                                                      return (displayName ?? string.Empty).ToLowerInvariant();
                                                      });
            }
            else
            {
                 // A null Name sorts as an empty string, ahead of named horses.
                 filterInfo = filterInfo.ThenBy(h => (h.Horse.Name ?? string.Empty).ToLowerInvariant());
            }


            return filterInfo;
        }

        /// <summary>
        /// Returns the first procedure type whose name contains "gear" in any letter case, or null
        /// when none does. If several match, the table's enumeration order decides which one is
        /// returned.
        /// </summary>
        public static ProcedureType GearProcedureType()
        {
            return (from p in App.Data.TalrotoSql.ProcedureTypes
                    where p.ProcedureTypeName.IndexOf("gear", StringComparison.OrdinalIgnoreCase) != -1
                    select p).FirstOrDefault();
        }

        /// <summary>
        /// Gives the display name for a horse. For ServiceProviderID 475 it uses the nickname or
        /// country, falling back to Name; for other providers it uses Name. A null or empty result
        /// becomes "-".
        /// </summary>
        public static string ExtractName(Horse horse)
        {
            string name;
            if (App.Data.Config.ServiceProviderID == 475) // show nickname or country in a new line
                                {
                name = horse.GetNicknameOrCountry();
                    if (string.IsNullOrEmpty(name))
                    {
                        name = horse.Name;
                    }
                }
            else
            {
                name = horse.Name;
            }

            return !string.IsNullOrEmpty(name) ? name : "-";
        }
    }
}
