/*
 * Answers breeding-season questions about mares from the App.Data.TalrotoSql collections: which
 * mares are served or scheduled, their latest service records and scan results, which scan
 * procedures come next, and which status tag a mare shows. Two stallion lists come from the web
 * API instead. The static constructor runs once and caches the Mare Served/Covered procedure and
 * the scan procedures paired with their linked result procedures. The served-mare and next-scan
 * methods read these caches and return empty or null results when the procedures are missing. Most
 * queries are limited to CurrentSeason, which is read afresh on each access. Service status is
 * taken from ServiceDetail result text by case-insensitive substring matching.
 */
using Talroto;
using AldeTro.Models.Procedures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AldeTro.Models.Breeding
{
    public static class ServeDetails
    {
        /// <summary>
        /// Filled only by CacheAllScanProcedures with the non-blank internal descriptions of linked
        /// result procedures, and read by IsScanType. The OrdinalIgnoreCase comparer makes lookups
        /// case-insensitive.
        /// </summary>
        private static readonly HashSet<string> _ScanTypeInternalProcedureDescriptions =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set once in the static constructor. It stays null when no current Mare Served or Mare
        /// Covered procedure exists, and then GetServedMares, GetScheduledMares and
        /// GetLastServedDate return empty or null results.
        /// </summary>
        private static Procedure _MareServedProcedure = null;
        /// <summary>
        /// Assigned through the out argument of TryFind in CacheAllScanProcedures.
        /// </summary>
        private static ProcedureType _ScanProcedureType = null;

        /// <summary>
        /// GetScanProceduresFromType uses these three keywords as case-insensitive substrings of
        /// InternalProcedureDescription to pick the next scan stage's procedures.
        /// </summary>
        public static readonly string procedureEarlyScan = "Early";
        public static readonly string procedureMidScan = "Mid";
        public static readonly string procedureThirdScan = "Final";

        /// <summary>
        /// CurrentServiceStatus checks these lists in order (early, then mid, then final) against a
        /// positive result's text, and the first list with a match sets the scan stage.
        /// </summary>
        public static readonly string[] earlyScans = new string[] { "Early", "Scan 1" };
        public static readonly string[] midScans = new string[] { "Scan 2", "Mid Scan" };
        public static readonly string[] finalScans = new string[] { "Scan 3" };
        /// <summary>
        /// These are substrings searched case-insensitively in ServiceDetail.Result by IsPositive
        /// and CurrentServiceStatus, so "Mid Scan Positive" counts as positive.
        /// </summary>
        public static readonly string positiveScans = "Positive";
        public static readonly string negativeScans = "Negative";
        public static readonly string inFoalScans = "In Foal";
        public static readonly string served = "Served";

        /// <summary>
        /// Static field initializers, including the AllScanProcedureTuples initializer, run before
        /// this body, so the cache built here is not overwritten. Because the body runs once,
        /// procedure changes made later are not seen by the cached values.
        /// </summary>
        static ServeDetails()
        {
            // Internal Procedure Descriptions of the Procedures that can be considered a Mare Served (or Mare Covered) Procedure:
            // * Mare Served
            // * Mare Covered

            _MareServedProcedure = App.Data.TalrotoSql.Procedures.Where(procedure =>
                procedure.CurrentProcedure &&
                (
                    string.Equals(procedure.Description, "Mare Served", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(procedure.Description, "Mare Covered", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(procedure.InternalProcedureDescription, "Mare Served", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(procedure.InternalProcedureDescription, "Mare Covered", StringComparison.OrdinalIgnoreCase)
                )
            ).FirstOrDefault();

            // This must run after the Mare Served lookup only by convention. It fills
            // AllScanProcedureTuples, _ScanProcedureType and the scan description set.
            CacheAllScanProcedures();
        }

        /// <summary>
        /// This is recomputed on every read, so a loop or predicate that uses it runs the Parms
        /// lookup each time.
        /// </summary>
        public static int CurrentSeason
        {
            get
            {
                // Looks up the Parms row keyed by the configured BusinessID. If that row is
                // missing it falls back to whichever row comes first, and it returns 0 when there
                // are no rows at all.
                var parm = App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID) ??
                    App.Data.TalrotoSql.Parms.FirstOrDefault();

                return parm == null ? 0 : parm.Season;
            }
        }

        #region Helper Methods

        /// <summary>
        /// Each item getter is called with the current season. An enum value with no case here
        /// throws InvalidOperationException instead of returning an empty set.
        /// </summary>
        public static IEnumerable<ProcedureItem> GetServeProcedureItems(ServeProcedureType serveProcedureType)
        {
            switch (serveProcedureType)
            {
                case ServeProcedureType.ClitSwab:
                    return GetClitSwabProcedureItems(CurrentSeason);
                case ServeProcedureType.HendraVaccination:
                    return GetHendraVaccinationProcedureItems(CurrentSeason);
                case ServeProcedureType.NegativeUterineSwab:
                    return GetNegativeUterineSwabProcedureItems(CurrentSeason);
                case ServeProcedureType.SwabResult:
                    return GetSwabResultProcedureItems(CurrentSeason);
                default:
                    throw new InvalidOperationException($"Unsupported ServeProcedureType: {serveProcedureType}");
            }
        }

        /// <summary>
        /// Lists the non-expired stallion bookings for the current season only.
        /// </summary>
        public static IEnumerable<StallionBooking> GetStallionBookings()
        {
            return App.Data.TalrotoSql.StallionBookings.Where(sb => sb.Season == CurrentSeason && !sb.Expired);
        }

        /// <summary>
        /// Makes a web API call using the configured user ID, password and client version. The
        /// result is not cached, so every call goes back to the service.
        /// </summary>
        public static IEnumerable<StallionStub> GetAllStallions()
        {
            return App.Data.WebApi.GetAllStallions(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion);
        }

        public static IEnumerable<StallionStub> GetStandingStallions()
        {
            return App.Data.WebApi.GetAllStandingStallion(App.Config.UserID, App.Config.Password, App.ClientVersion);
        }

        /// <summary>
        /// Returns the horses that have a pending Mare Served entry with no history row attached
        /// yet (ProcedureHistoryID of 0). The query is lazy and reads ProceduresPending when it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<int> GetServedMares()
        {
            if (_MareServedProcedure == null)
            {
                return Enumerable.Empty<int>();
            }

            var mareservedProcedureID = _MareServedProcedure.ProcedureID;

            return (from sd in App.Data.TalrotoSql.ProceduresPending
                    where !sd.Expired &&
                          sd.ProcedureID == mareservedProcedureID &&
                          sd.PendingStatus == ProcedurePendingStatus.Pending &&
                          sd.ProcedureHistoryID == 0
                    select sd.HorseID);
        }

        /// <summary>
        /// Returns mares with a Scheduled Mare Served entry, leaving out any mare that
        /// GetServedMares reports as pending. The served set is captured once when this is called,
        /// but the returned query itself is only evaluated on enumeration.
        /// </summary>
        public static IEnumerable<int> GetScheduledMares()
        {
            if (_MareServedProcedure == null)
            {
                return Enumerable.Empty<int>();
            }

            var mareservedProcedureID = _MareServedProcedure.ProcedureID;
            // Converting to a HashSet gives constant-time Contains checks in the filter below and
            // fixes the served list at call time.
            var servedMares = GetServedMares().ToHashSet();

            return from sd in App.Data.TalrotoSql.ProceduresPending
                   where !sd.Expired &&
                         sd.ProcedureID == mareservedProcedureID &&
                         sd.PendingStatus == ProcedurePendingStatus.Scheduled &&
                         !servedMares.Contains(sd.HorseID)
                   select sd.HorseID;
        }

        /// <summary>
        /// Returns the newest dated, non-expired Mare Served history date for the horse in the
        /// given season, or in CurrentSeason when season is null. It returns null when there is no
        /// such date or no Mare Served procedure is cached.
        /// </summary>
        public static DateTime? GetLastServedDate(int horseID, int? season = null)
        {
            if (_MareServedProcedure == null)
            {
                return null;
            }

            var seasonToUse = season ?? CurrentSeason;
            var mareServedProcedureID = _MareServedProcedure.ProcedureID;

            // Rows dated DateTime.MinValue are excluded so that undated entries are never reported
            // as a service date.
            var dates = from procedureHistory in App.Data.TalrotoSql.ProcedureHistory
                        where !procedureHistory.Expired &&
                              procedureHistory.ProcedureID == mareServedProcedureID &&
                              procedureHistory.HorseID == horseID &&
                              procedureHistory.Season == seasonToUse &&
                              procedureHistory.ProcedureDate != DateTime.MinValue
                        orderby procedureHistory.ProcedureDate descending
                        select procedureHistory.ProcedureDate;

            // Any followed by First walks the ordered query twice, and the result is null when
            // nothing matches.
            return dates?.Any() == true ? dates.First() : default(DateTime?);
        }

        /// <summary>
        /// Works like the overload above, but keeps only dates strictly before the calendar day of
        /// before. For example, before set to midday on some day becomes midnight, so a service on
        /// that same day is excluded and only earlier days count.
        /// </summary>
        public static DateTime? GetLastServedDate(int horseID, DateTime before, int? season = null)
        {
            if (_MareServedProcedure == null)
            {
                return null;
            }

            var seasonToUse = season ?? CurrentSeason;
            var beforeDate = before.Date;
            var mareServedProcedureID = _MareServedProcedure.ProcedureID;

            var dates = from procedureHistory in App.Data.TalrotoSql.ProcedureHistory
                        where !procedureHistory.Expired &&
                              procedureHistory.ProcedureID == mareServedProcedureID &&
                              procedureHistory.HorseID == horseID &&
                              procedureHistory.Season == seasonToUse &&
                              procedureHistory.ProcedureDate != DateTime.MinValue &&
                              procedureHistory.ProcedureDate < beforeDate
                        orderby procedureHistory.ProcedureDate descending
                        select procedureHistory.ProcedureDate;

            return dates?.Any() == true ? dates.First() : default(DateTime?);
        }

        /// <summary>
        /// Returns every non-expired history row of the season for the procedure whose internal
        /// description is "negative clit swab", wrapped as ProcedureHistoryItem. It returns nothing
        /// when no such procedure exists, and unlike ProcedureCheck it does not require the
        /// procedure to be current.
        /// </summary>
        private static IEnumerable<ProcedureItem> GetClitSwabProcedureItems(int season)
        {
            /// Internal Procedure Description for this procedure is: "negative clit swab"
            var clitSwabProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, "negative clit swab", StringComparison.OrdinalIgnoreCase)
            );

            if (clitSwabProcedure != null)
            {
                return App.Data.TalrotoSql.ProcedureHistory.Where(ph =>
                    ph.Season == season &&
                    ph.ProcedureID == clitSwabProcedure.ProcedureID &&
                    !ph.Expired
                ).Select(ph => new ProcedureHistoryItem(ph));
            }

            return Enumerable.Empty<ProcedureItem>();
        }

        /// <summary>
        /// Only rows dated after today minus 11 days are kept. For example, a swab taken 10 days
        /// ago passes, while one taken 11 days ago fails the strict comparison.
        /// </summary>
        private static IEnumerable<ProcedureItem> GetNegativeUterineSwabProcedureItems(int season)
        {
            /// Internal Procedure Description for this procedure is: "negative uterine swab"
            var negativeUterineSwabProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, "negative uterine swab", StringComparison.OrdinalIgnoreCase)
            );

            //Only return Negative Uterine swab results from at most 10 days ago
            if (negativeUterineSwabProcedure != null)
            {
                // This cutoff is taken at midnight of today's date, so the window does not depend
                // on the time of day.
                var validDate = DateTime.Today.AddDays(-11);

                return App.Data.TalrotoSql.ProcedureHistory.Where(ph =>
                    ph.Season == season &&
                    ph.ProcedureID == negativeUterineSwabProcedure.ProcedureID &&
                    !ph.Expired &&
                    ph.ProcedureDate > validDate
                ).Select(ph => new ProcedureHistoryItem(ph));
            }

            return Enumerable.Empty<ProcedureItem>();
        }

        /// <summary>
        /// Returns all non-expired history rows of the season for the "swab result" procedure, with
        /// no date window applied.
        /// </summary>
        private static IEnumerable<ProcedureItem> GetSwabResultProcedureItems(int season)
        {
            /// Internal Procedure Description for this procedure is: "swab result"
            var swabResultProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, "swab result", StringComparison.OrdinalIgnoreCase)
            );

            if (swabResultProcedure != null)
            {
                return App.Data.TalrotoSql.ProcedureHistory.Where(ph =>
                    ph.Season == season &&
                    ph.ProcedureID == swabResultProcedure.ProcedureID &&
                    !ph.Expired
                ).Select(ph => new ProcedureHistoryItem(ph));
            }

            return Enumerable.Empty<ProcedureItem>();
        }

        /// <summary>
        /// Keeps only rows dated on or after today minus 7 months. The comparison is inclusive, so
        /// a row dated exactly on the cutoff is kept.
        /// </summary>
        private static IEnumerable<ProcedureItem> GetHendraVaccinationProcedureItems(int season)
        {
            /// Internal Procedure Description for this procedure is: "hendra fully vaccinated"
            var hendraVaccinationProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, "hendra fully vaccinated", StringComparison.OrdinalIgnoreCase)
            );

            //Only return Hendra Vaccination results from at most 6 months ago
            if (hendraVaccinationProcedure != null)
            {
                var validDate = DateTime.Today.AddMonths(-7);

                return App.Data.TalrotoSql.ProcedureHistory.Where(ph =>
                    ph.Season == season &&
                    ph.ProcedureID == hendraVaccinationProcedure.ProcedureID &&
                    !ph.Expired &&
                    ph.ProcedureDate >= validDate
                ).Select(ph => new ProcedureHistoryItem(ph));
            }

            return Enumerable.Empty<ProcedureItem>();
        }

        #endregion

        #region Check for Procedure across Services

        /// <summary>
        /// Reports whether a current procedure exists for the given serve check, using the same
        /// internal descriptions as the item getters. An unsupported enum value throws.
        /// </summary>
        public static bool ProcedureCheck(ServeProcedureType serveProcedureType)
        {
            switch (serveProcedureType)
            {
                case ServeProcedureType.ClitSwab:
                    return ProcedureCheckByInternalProcedureDescription("negative clit swab");
                case ServeProcedureType.HendraVaccination:
                    return ProcedureCheckByInternalProcedureDescription("hendra fully vaccinated");
                case ServeProcedureType.NegativeUterineSwab:
                    return ProcedureCheckByInternalProcedureDescription("negative uterine swab");
                case ServeProcedureType.SwabResult:
                    return ProcedureCheckByInternalProcedureDescription("swab result");
                default:
                    throw new InvalidOperationException($"Unsupported ServeProcedureType: {serveProcedureType}");
            }
        }

        /// <summary>
        /// The description is matched case-insensitively, and only procedures flagged
        /// CurrentProcedure count.
        /// </summary>
        public static bool ProcedureCheckByInternalProcedureDescription(string internalProcedureDescription)
        {
            return App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, internalProcedureDescription, StringComparison.OrdinalIgnoreCase) &&
                p.CurrentProcedure == true
            ) != null;
        }

        /// <summary>
        /// Returns the first matching current procedure's ID. When nothing matches, FirstOrDefault
        /// over int yields 0.
        /// </summary>
        public static int GetProcedureIDByInternalProcedureDescription(string internalProcedureDescription)
        {
            return App.Data.TalrotoSql.Procedures.Where(p =>
                string.Equals(p.InternalProcedureDescription, internalProcedureDescription, StringComparison.OrdinalIgnoreCase) &&
                p.CurrentProcedure == true
            ).Select(p => p.ProcedureID).FirstOrDefault();
        }

        public static IEnumerable<Procedure> GetShowOnShortlistProcedures()
        {
            return App.Data.TalrotoSql.Procedures.Where(p => p.ShowOnShortlist);
        }

        /// <summary>
        /// Maps each shortlist procedure ID to the sorted IDs of horses with a non-expired history
        /// row for it in the current or previous season. Rows for the three procedures looked up
        /// below must also fall inside their date windows. A horse appears once for each qualifying
        /// row, so repeats are possible. A procedure with history rows whose horses all fail the
        /// window still gets a key with an empty sequence.
        /// </summary>
        public static IDictionary<int, IEnumerable<int>> GetGroupedHorseIdsByAllowedProcedures()
        {
            var allowedProcedureIDs = GetShowOnShortlistProcedures().Select(p => p.ProcedureID).ToHashSet();
            // If any of these lookups finds no current procedure the ID is 0, and then the
            // matching window check below applies to rows whose ProcedureID is 0.
            var uteSwabProcedureID = GetProcedureIDByInternalProcedureDescription("Negative uterine swab");
            var hendraCertProcedureID = GetProcedureIDByInternalProcedureDescription("Hendra Certificate Recieved");
            var hendraFullyVaccProcedureID = GetProcedureIDByInternalProcedureDescription("hendra fully vaccinated");

            // Cutoffs are exclusive. A uterine swab must be newer than 11 days, a Hendra
            // certificate newer than 11 months, and a full Hendra vaccination newer than 12
            // months. For example, a certificate dated exactly 11 months ago is dropped.
            DateTime uteSwabValidDate = DateTime.Today.AddDays(-11);
            DateTime hendraCertValidDate = DateTime.Today.AddMonths(-11);
            DateTime hendraFullyVaccValidDate = DateTime.Today.AddMonths(-12);

            var lastseason = CurrentSeason - 1;

            // New performance diagnostics framework to log timings
            var diagnostics = new Util.PerfDiag();

            // Procedures other than the three listed have no date window and always pass.
            Func<ProcedureHistory, bool> isWithinValidPeriod = (gh) =>
            {
                if (gh.ProcedureID == uteSwabProcedureID) return gh.ProcedureDate > uteSwabValidDate;
                if (gh.ProcedureID == hendraCertProcedureID) return gh.ProcedureDate > hendraCertValidDate;
                if (gh.ProcedureID == hendraFullyVaccProcedureID) return gh.ProcedureDate > hendraFullyVaccValidDate;

                return true;
            };

            var grouping = from ph in App.Data.TalrotoSql.ProcedureHistory
                           where (ph.Season == CurrentSeason || ph.Season == lastseason)
                                 && !ph.Expired // Make sure the object isn't an expired one (Since we can't entirely delete objects from the DB)
                                 && allowedProcedureIDs.Contains(ph.ProcedureID)
                           group ph by ph.ProcedureID into groupedPH
                           orderby groupedPH.Key
                           select new
                           {
                               ProcedureID = groupedPH.Key,
                               HorseIds = groupedPH.Where(isWithinValidPeriod).Select(gh => gh.HorseID).OrderBy(h => h).AsEnumerable()
                           };

            // Keys are unique because the data is grouped by ProcedureID. The horse sequences are
            // stored as queries, so they are evaluated when a caller reads them.
            return grouping.ToDictionary(d => d.ProcedureID, d => d.HorseIds);
        }
        #endregion

        /// <summary>
        /// Both of these methods materialise to a list and keep every MostRecent detail for the
        /// season. Expired details are not filtered out.
        /// </summary>
        public static IList<ServiceDetail> GetLastServiceDetail()
        {
            return App.Data.TalrotoSql.ServiceDetails.Where(sd => sd.Season == CurrentSeason && sd.MostRecent).ToList();
        }

        public static IList<ServiceDetail> GetLastYearServiceDetail()
        {
            var lastSeason = CurrentSeason - 1;

            return App.Data.TalrotoSql.ServiceDetails.Where(sd => sd.Season == lastSeason && sd.MostRecent).ToList();
        }

        /// <summary>
        /// Finds the newest history date for the horse whose procedure description matches. Because
        /// &amp;&amp; binds before ||, a description qualifies when it contains "Final Scan
        /// Positive", or when it contains "Mid Scan Positive" without "Final Scan Negative", both
        /// tested on the same procedure. With no match, FirstOrDefault gives DateTime.MinValue,
        /// which converts to a non-null DateTime?.
        /// </summary>
        public static DateTime? GetLastPositiveScan(int horseID)
        {
            return (from ph in App.Data.TalrotoSql.ProcedureHistory
                    join p in App.Data.TalrotoSql.Procedures on ph.ProcedureID equals p.ProcedureID
                    where ph.HorseID == horseID
                    where (p.InternalProcedureDescription ?? "").IndexOf("Final Scan Positive", StringComparison.OrdinalIgnoreCase) > -1 ||
                          (p.InternalProcedureDescription ?? "").IndexOf("Mid Scan Positive", StringComparison.OrdinalIgnoreCase) > -1 && (p.InternalProcedureDescription ?? "").IndexOf("Final Scan Negative", StringComparison.OrdinalIgnoreCase) == -1
                    orderby ph.ProcedureDate descending
                    select ph.ProcedureDate).FirstOrDefault();
        }

        // Return last "Final Scan Positive" and "Mid Scan Positive" procedures indexed by horse id. Do not pick "Mid Scan Positive" if there is a "Final Scan Negative" procedure.
        public static IDictionary<int, ProcedureHistory> GetLastPositiveScanProcedures()
        {
                    // Uses the same description test as GetLastPositiveScan for every horse. Rows
                    // are sorted newest first before grouping, and GroupBy keeps that order within
                    // each group, so FirstOrDefault picks each horse's newest matching row.
                    return (from ph in App.Data.TalrotoSql.ProcedureHistory
                    join p in App.Data.TalrotoSql.Procedures on ph.ProcedureID equals p.ProcedureID
                    where (p.InternalProcedureDescription ?? "").IndexOf("Final Scan Positive", StringComparison.OrdinalIgnoreCase) > -1 ||
                          (p.InternalProcedureDescription ?? "").IndexOf("Mid Scan Positive", StringComparison.OrdinalIgnoreCase) > -1 && (p.InternalProcedureDescription ?? "").IndexOf("Final Scan Negative", StringComparison.OrdinalIgnoreCase) == -1
                    orderby ph.ProcedureDate descending
                    select ph).GroupBy(o => o.HorseID).ToDictionary(g => g.Key, g => g.FirstOrDefault());
        }

        /// <summary>
        /// Picks a tag from this season's latest service detail: Green for positive or in foal, Red
        /// for missed, slipped or negative, and Yellow when no scan is both dated and positive.
        /// With no current detail, last season's result gives Blue for in foal, or Gray for missed,
        /// slipped or barren; in the Gray case the result text is also returned through the out
        /// parameter. Anything else gives None.
        /// </summary>
        public static ServiceTag GetServiceTags(int mareID, out string result)
        {
            // The out value is set first so every return path leaves it assigned, and only the
            // Gray path replaces the empty string.
            result = string.Empty;

            int currentSeason = CurrentSeason;
            ServiceDetail detail = GetLatestServiceDetail(mareID, currentSeason);

            if (detail != null)
            {
                string[] list = new[] { "Missed", "Slipped" };
                string thisYearResult = detail.Result ?? string.Empty;

                // The positive test runs before the negative one, so a result containing both
                // words is tagged Green. "In foal" must match the whole text, while "Positive"
                // only has to appear somewhere in it.
                if (thisYearResult.IndexOf("Positive", StringComparison.OrdinalIgnoreCase) > -1 ||
                    thisYearResult.Equals("In foal", StringComparison.OrdinalIgnoreCase))
                {
                    return ServiceTag.Green;
                }

                // "Missed" and "Slipped" must equal the whole result (ignoring case), whereas
                // "Negative" may appear anywhere in it.
                if (list.Contains(thisYearResult, StringComparer.OrdinalIgnoreCase) ||
                    thisYearResult.IndexOf("Negative", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return ServiceTag.Red;
                }

                // Check for scans/test booked this season
                if (detail.Day45ScanDate == default || !detail.Day45ScanResult)
                {
                    if (detail.MidScanDate == default || !detail.MidScanResult)
                    {
                        if (detail.Day60ScanDate == default || !detail.Day60ScanResult)
                        {
                            if (detail.EarlyScanDate == default || !detail.EarlyScanResult)
                            {
                                return ServiceTag.Yellow;
                            }
                        }
                    }
                }
            }
            else
            {
                int lastSeason = currentSeason - 1;
                var lastyear = GetLatestServiceDetail(mareID, lastSeason);
                // Last season's list also accepts "Barren", which this season's branch does not
                // check.
                string[] list = new[] { "Missed", "Slipped", "Barren" };

                if (lastyear != null)
                {
                    string lastYearResult = lastyear.Result ?? string.Empty;

                    if (lastYearResult.Equals("In foal", StringComparison.OrdinalIgnoreCase))
                        return ServiceTag.Blue;

                    if (list.Contains(lastYearResult, StringComparer.OrdinalIgnoreCase))
                    {
                        result = lastYearResult;
                        return ServiceTag.Gray;
                    }
                }
            }

            return ServiceTag.None;
        }

        /// <summary>
        /// True when a non-expired, most-recent service detail from the current or previous season
        /// has a foal date set, or when a non-expired Mare Foaled history row exists for the
        /// current season.
        /// </summary>
        public static bool HasFoaled(int mareID)
        {
            // Look for ServiceDetail records
            var serviceDetail = App.Data.TalrotoSql.ServiceDetails.Any(sd => sd.MostRecent && !sd.Expired && sd.Season >= CurrentSeason - 1 &&
                sd.MareID == mareID && sd.FoalDate != DateTime.MinValue);

            // When no Mare Foaled procedure exists the ID is 0, so the history check below can
            // only match rows whose ProcedureID is 0.
            var foaledId = App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, "Mare Foaled", StringComparison.OrdinalIgnoreCase))?.ProcedureID ?? 0;

            // Look for procedure Mare Foaled
            var procedureHistory = App.Data.TalrotoSql.ProcedureHistory.Any(ph =>
                ph.Season == CurrentSeason && ph.HorseID == mareID && !ph.Expired && ph.ProcedureID == foaledId);

            return serviceDetail || procedureHistory;
        }

        /// <summary>
        /// Uses this season's latest service result when it is non-empty. A current result such as
        /// "Negative" therefore returns false without looking back. Only an empty or missing result
        /// falls back to last season's most-recent detail.
        /// </summary>
        public static bool IsPositive(int mareID)
        {
            var result = GetLatestServiceDetail(mareID)?.Result ?? "";

            if (!string.IsNullOrEmpty(result))
            {
                return result.IndexOf(positiveScans, StringComparison.OrdinalIgnoreCase) > -1 ||
                    result.IndexOf(inFoalScans, StringComparison.OrdinalIgnoreCase) > -1;
            }

            result = FindPreviousYearServeStatus(mareID)?.Result ?? "";

            return result.IndexOf(positiveScans, StringComparison.OrdinalIgnoreCase) > -1 ||
                    result.IndexOf(inFoalScans, StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// This method returns our property IDs.
        /// Being a property associated with farm code.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<int> GetOurProperties()
        {
            // Returns current, non-expired people holding a role whose description equals "Our
            // Property" exactly (the == comparison is case-sensitive). A person-role counts as
            // active when its DateExpired is DateTime.MinValue. A person listed under that role
            // more than once appears more than once.
            return from person in App.Data.TalrotoSql.People
                   join personRole in App.Data.TalrotoSql.PersonRoles
                       on person.PersonID equals personRole.PersonID
                   join role in App.Data.TalrotoSql.Roles
                       on personRole.RoleID equals role.RoleID
                   where person.CurrentPerson &&
                       !person.Expired &&
                       personRole.DateExpired == DateTime.MinValue &&
                       role.RoleDescription == "Our Property"
                   select person.PersonID;
        }

        public static Procedure MareServedProcedure => _MareServedProcedure;

        public static ProcedureType ScanProcedureType => _ScanProcedureType;

        /// <summary>
        /// Tests whether the procedure's internal description belongs to one of the linked result
        /// procedures cached at startup. When the scan procedure type was not found the set is
        /// empty, so this returns false.
        /// </summary>
        public static bool IsScanType(Procedure procedure)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException(nameof(procedure));
            }

            return _ScanTypeInternalProcedureDescriptions.Contains(procedure.InternalProcedureDescription);
        }

        /// <summary>
        /// Maps the mare's current stage to the next scan keyword: served maps to "Early", Scan1 to
        /// "Mid", and Scan2 to "Final". Every other stage returns nothing. For example, a result
        /// "Early Scan Positive" gives Scan1, so this returns the IDs of all procedures, current or
        /// not, whose description contains "Mid".
        /// </summary>
        public static IEnumerable<int> GetScanProceduresFromType(int mareID)
        {
            var scanNumber = CurrentServiceStatus(mareID);
            var keywords = string.Empty;

            switch (scanNumber)
            {
                case PregnancyScanType.MareServed: keywords = procedureEarlyScan; break;
                case PregnancyScanType.Scan1: keywords = procedureMidScan; break;
                case PregnancyScanType.Scan2: keywords = procedureThirdScan; break;
            }

            if (string.IsNullOrEmpty(keywords))
            {
                return Enumerable.Empty<int>();
            }

            return from p in App.Data.TalrotoSql.Procedures
                   where (p.InternalProcedureDescription ?? "").IndexOf(keywords, StringComparison.OrdinalIgnoreCase) > -1
                   select p.ProcedureID;
        }

        /// <summary>
        /// Always includes scan procedures that have no linked procedure or whose linked
        /// description is blank. Linked procedures for the next stage are added only when the mare
        /// has a dated service that is not yet foaled, chosen by the furthest scan already
        /// recorded.
        /// </summary>
        public static IEnumerable<Procedure> GetNextScanProceduresForMare(int mareID)
        {
            var serviceDetail = GetLatestServiceDetail(mareID);

            // No current service detail? Then no scans are appropriate. So return all unlinked scan procedures.
            if (serviceDetail == null)
            {
                return AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure == null || string.IsNullOrWhiteSpace(tuple.LinkedProcedure.InternalProcedureDescription))
                                                .Select(tuple => tuple.ScanProcedure);

            }

            // Foaled? Then no scans are appropriate. So return all unlinked scan procedures.
            if (serviceDetail.FoalDate != default)
            {
                return AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure == null || string.IsNullOrWhiteSpace(tuple.LinkedProcedure.InternalProcedureDescription))
                                                .Select(tuple => tuple.ScanProcedure);
            }

            // A service detail always has a ServiceDate, since GetLatestServiceDetail filters out
            // default dates, so the else branch is reached only through that guarantee.
            if (serviceDetail.ServiceDate != default)
            {
                // Create an array of selected procedures.
                IEnumerable<Procedure> selectedProcedures = null;

                // Get the result of the latest scan performed.
                if (serviceDetail.Day45ScanDate != default || serviceDetail.Day45ScanResult ||
                    serviceDetail.MidScanDate != default || serviceDetail.MidScanResult)
                {
                    selectedProcedures = AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure != null && InternalDescriptionContainsAny(tuple.LinkedProcedure, "Final Scan Positive", "Final Scan Negative")).Select(tuple => tuple.ScanProcedure);
                }
                else
                {
                    // Special handling for two service providers. If placed in own tenant, this can be removed.
                    if ((App.Config.ServiceProviderID == 936 || App.Config.ServiceProviderID == 77772) &&
                        (serviceDetail.Day60ScanDate != default || serviceDetail.Day60ScanResult))
                    {
                        selectedProcedures = AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure != null && InternalDescriptionContainsAny(tuple.LinkedProcedure, "Mid Scan Positive", "Mid Scan Negative")).Select(tuple => tuple.ScanProcedure);
                    }
                    else if (serviceDetail.EarlyScanDate != default || serviceDetail.EarlyScanResult)
                    {
                        selectedProcedures = AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure != null && InternalDescriptionContainsAny(tuple.LinkedProcedure, "Mid Scan Positive", "Mid Scan Negative")).Select(tuple => tuple.ScanProcedure);
                    }
                    else if (serviceDetail.EarlyScanDate == default || !serviceDetail.EarlyScanResult)
                    {
                        selectedProcedures = AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure != null && InternalDescriptionContainsAny(tuple.LinkedProcedure, "Early Scan Positive", "Early Scan Negative")).Select(tuple => tuple.ScanProcedure);
                    }
                }

                // Union with a comparer on ProcedureID removes a procedure that appears both as a
                // stage match and as an unlinked scan, keeping the stage list's order first.
                return selectedProcedures.ToArray().Union(AllScanProcedureTuples.Where(
                        tuple => tuple.LinkedProcedure == null || string.IsNullOrWhiteSpace(tuple.LinkedProcedure.InternalProcedureDescription)).Select(tuple => tuple.ScanProcedure),
                    new Talroto.CustomEqualityComparer<Procedure>((procedure1, procedure2) => procedure1.ProcedureID == procedure2.ProcedureID));
            }
            else
            {
                return AllScanProcedureTuples.Where(tuple => tuple.LinkedProcedure == null || string.IsNullOrWhiteSpace(tuple.LinkedProcedure.InternalProcedureDescription))
                                             .Select(tuple => tuple.ScanProcedure);
            }
        }

        /// <summary>
        /// Returns false for a blank description or when no texts are passed. Otherwise it is true
        /// if any text appears in the description, ignoring case.
        /// </summary>
        internal static bool InternalDescriptionContainsAny(Procedure procedure, params string[] texts)
        {
            if (string.IsNullOrWhiteSpace(procedure.InternalProcedureDescription))
            {
                return false;
            }

            foreach(var text in texts)
            {
                if (procedure.InternalProcedureDescription.Contains(text, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the latest non-expired, most-recent service detail with a service date for the
        /// mare in the given season (CurrentSeason when null), or null when there is none.
        /// </summary>
        public static ServiceDetail GetLatestServiceDetail(int mareID, int? season = null)
        {
            var seasonToUse = season ?? CurrentSeason;

            return (from serviceDetail in App.Data.TalrotoSql.ServiceDetails
                    where serviceDetail.MareID == mareID &&
                        serviceDetail.Season == seasonToUse &&
                        serviceDetail.ServiceDate != default &&
                        serviceDetail.MostRecent &&
                        !serviceDetail.Expired
                    orderby serviceDetail.ServiceDate descending
                    select serviceDetail).FirstOrDefault();
        }

        /// <summary>
        /// Unlike the overload above, this one does not require MostRecent. It keeps only services
        /// strictly before the calendar day of before, so a service on that same day is excluded.
        /// </summary>
        public static ServiceDetail GetLatestServiceDetail(int mareID, DateTime before, int? season = null)
        {
            var seasonToUse = season ?? CurrentSeason;
            var beforeDate = before.Date;

            return (from serviceDetail in App.Data.TalrotoSql.ServiceDetails
                    where serviceDetail.MareID == mareID &&
                        serviceDetail.Season == seasonToUse &&
                        serviceDetail.ServiceDate != default &&
                        serviceDetail.ServiceDate < beforeDate &&
                        !serviceDetail.Expired
                    orderby serviceDetail.ServiceDate descending
                    select serviceDetail).FirstOrDefault();
        }

        /// <summary>
        /// Takes the first most-recent detail for the mare from the previous season, with no
        /// ordering and no Expired filter.
        /// </summary>
        public static ServiceDetail FindPreviousYearServeStatus(int mareID)
        {
            return App.Data.TalrotoSql.ServiceDetails.FirstOrDefault(
                sd => sd.MostRecent && sd.Season == CurrentSeason-1 && sd.MareID == mareID);
        }

        /// <summary>
        /// Works out the mare's scan stage from this season's latest result. A negative or served
        /// result gives MareServed when a current-season Mare Served history row exists, and None
        /// otherwise. An in-foal result gives None. A positive result gives Scan1, Scan2 or Scan3
        /// from its scan words. For example, "Mid Scan Positive" matches no early word, then
        /// matches "Mid Scan", and returns Scan2.
        /// </summary>
        public static PregnancyScanType CurrentServiceStatus(int mareID)
        {
            var serviceDetail = GetLatestServiceDetail(mareID);
            // This lookup uses only the internal description "Mare Served" and does not require
            // CurrentProcedure, so it can differ from the cached MareServedProcedure, which also
            // accepts "Mare Covered" and the plain Description.
            var mareServedProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p =>
                string.Equals(p.InternalProcedureDescription, "Mare Served", StringComparison.OrdinalIgnoreCase));

            if (serviceDetail != null)
            {
                string result = serviceDetail.Result ?? string.Empty;

                // The negative/served check runs before the positive check, so a result containing
                // both "Negative" and "Positive" is handled here.
                if (result.IndexOf(negativeScans, StringComparison.OrdinalIgnoreCase) > -1
                        || result.IndexOf(served, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    if (mareServedProcedure != null && App.Data.TalrotoSql.ProcedureHistory.
                        Any(ph => ph.Season == CurrentSeason && ph.ProcedureID == mareServedProcedure.ProcedureID && ph.HorseID == mareID && !ph.Expired))
                        return PregnancyScanType.MareServed;

                    return PregnancyScanType.None;
                }

                if (result.IndexOf(inFoalScans, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return PregnancyScanType.None;
                }

                // A positive result that contains none of the scan words drops out of this block
                // and returns None, without checking for a Mare Served row.
                if (result.IndexOf(positiveScans, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    foreach (string early in earlyScans)
                    {
                        if (result.IndexOf(early, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            return PregnancyScanType.Scan1;
                        }
                    }

                    foreach (string mid in midScans)
                    {
                        if (result.IndexOf(mid, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            return PregnancyScanType.Scan2;
                        }
                    }

                    foreach (string final in finalScans)
                    {
                        if (result.IndexOf(final, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            return PregnancyScanType.Scan3;
                        }
                    }
                }
            }
            else if (mareServedProcedure != null && App.Data.TalrotoSql.ProcedureHistory.
                Any(ph => ph.Season == CurrentSeason && ph.ProcedureID == mareServedProcedure.ProcedureID && ph.HorseID == mareID && !ph.Expired))
                return PregnancyScanType.MareServed;

            return PregnancyScanType.None;
        }

        /// <summary>
        /// Builds the scan procedure tuples from the current, mobile-supported procedures of the
        /// scan procedure type. A scan whose linked ID is set but cannot be found is stored as
        /// unlinked. It runs only from the static constructor, so the description set is never
        /// cleared between builds.
        /// </summary>
        private static void CacheAllScanProcedures()
        {
            //Internal Procedure Type for Scan is Scanning Examinations
            const int procedureTypeID = 100000032;

            // When the type is missing, the tuple list is set to an empty read-only collection
            // instead of being left null, so callers can enumerate it. IsScanType then always
            // returns false.
            if (!App.Data.TalrotoSql.ProcedureTypes.TryFind(procedureTypeID, out _ScanProcedureType))
            {
                AllScanProcedureTuples = new ReadOnlyCollection<(Procedure ScanProcedure, Procedure LinkedProcedure)>(Array.Empty<(Procedure ScanProcedure, Procedure LinkedProcedure)>());
                return;
            }

            var scanProcedures = App.Data.TalrotoSql.Procedures.Where(procedure => procedure.ProcedureTypeID == ScanProcedureType.ProcedureTypeID &&
                procedure.IsSupportedOnMobile() && procedure.CurrentProcedure);

            var procedures = new List<(Procedure ScanProcedure, Procedure LinkedProcedure)>();

            foreach (var scanProcedure in scanProcedures)
            {
                if (scanProcedure.LinkedProcedureID.HasValue &&
                    App.Data.TalrotoSql.Procedures.TryFind(scanProcedure.LinkedProcedureID.Value, out var linkedProcedure))
                {
                    procedures.Add((scanProcedure, linkedProcedure));

                    // Only non-blank linked descriptions are added, which keeps blank entries out
                    // of the IsScanType set. Those tuples are still treated as unlinked by the
                    // next-scan queries.
                    if (!string.IsNullOrWhiteSpace(linkedProcedure.InternalProcedureDescription))
                    {
                        _ScanTypeInternalProcedureDescriptions.Add(linkedProcedure.InternalProcedureDescription);
                    }
                }
                else
                {
                    procedures.Add((scanProcedure, null));
                }
            }

            AllScanProcedureTuples = new ReadOnlyCollection<(Procedure ScanProcedure, Procedure LinkedProcedure)>(procedures);
        }

        /// <summary>
        /// Starts as null from this initializer, which runs before the static constructor, and the
        /// private setter limits assignment to this class.
        /// </summary>
        public static ReadOnlyCollection<(Procedure ScanProcedure, Procedure LinkedProcedure)> AllScanProcedureTuples { get; private set; } = null;
    }
}
