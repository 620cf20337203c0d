/*
 * Builds a horse filter from user settings and static flags, composed of stages that each narrow a
 * sequence of horses. FromSettings copies settings into a HorseFilterBuilder. Build then walks
 * EnumerateFilterStages, which yields a stage for each set property in a fixed order, and combines
 * them through CollectionFilter.MustSatisfyAll. The stage classes below query the database
 * context, and several also read the global App.Settings, App.Config and App.Data instead of only
 * their constructor values. The static helpers report which user filters App.Settings holds.
 */
using Talroto.Linq;
using AldeTro.Data;
using AldeTro.Models.Filters.Bookings;
using AldeTro.Settings;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeTro.Data.Tables;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.Horses
{
    public sealed class HorseFilterBuilder : EntityFilterBuilder<Horse>
    {
        /// <summary>
        /// Process-wide switches. FromSettings copies OurHorsesOnlyGlobal into OurHorsesOnly, while
        /// BroodmaresAndProgeny is read directly by the counting helpers and whenever stages are
        /// enumerated.
        /// </summary>
        public static bool OurHorsesOnlyGlobal { get; set; } = false;
        public static bool BroodmaresAndProgeny { get; set; } = false;

        /// <summary>
        /// When true, the LedgerFilter stage is left out even if config turns ledger filtering on.
        /// </summary>
        public bool ExcludeLedgerFiltering { get; set; } = false;


        /// <summary>
        /// PractitionerID, IncludeNonCurrent and ExcludeLedgerFiltering are not set here and keep
        /// their defaults.
        /// </summary>
        public static HorseFilterBuilder FromSettings(AldeTroData data, AldeTroSettings settings)
        {
            // PaddockSorting is built by loading all paddocks and joining the IDs of those whose
            // name equals settings.Paddock, ignoring case. For example, two paddocks named North
            // with IDs 3 and 7 give "3,7". No match gives an empty string, and the paddock stage
            // is then skipped.
            var builder = new HorseFilterBuilder(data)
            {
                AgeFilter = AgeFilter.Resolve(settings.HorseAge),
                Breed = settings.Breed,
                HorseType = settings.HorseType,
                ManagingOwnerID = settings.ManagingOwnerID,
                MeetingID = settings.MeetingID,
                PropertyFilterID = settings.PropertyFilterID,
                PropertyID = settings.PropertyID,
                PaddockSorting = settings.Paddock == null ? null : string.Join(",", data.TalrotoSql.Paddocks.ToArray().Where(p => string.Equals(p.PaddockName, settings.Paddock, StringComparison.InvariantCultureIgnoreCase)).Select(p => p.PaddockID)),
                Sex = settings.Sex,
                TrainerID = settings.TrainerID,
                OurHorsesOnly = OurHorsesOnlyGlobal,
                Stallion = settings.Stallion,
                HorseID = settings.HorseID,
            };

            // For service provider 56, setting a trainer also excludes brood mares; no other code
            // shown here sets ExcludeBroodmares.
            if (data.Config.ServiceProviderID == 56 && builder.TrainerID != 0)
            {
                builder.ExcludeBroodmares = true;
            }

            return builder;
        }


        /// <summary>
        /// Ignores settings and returns a builder left at its defaults. Build then yields the
        /// current-horse stage, the BroodmaresAndProgeny stage if that static flag is on, and the
        /// ledger and security stages when config calls for them.
        /// </summary>
        public static HorseFilterBuilder FromSettingsForStallion(AldeTroData data, AldeTroSettings settings)
        {
            return new HorseFilterBuilder(data);
        }


        /// <summary>
        /// Checks the same nine settings that NumberOfActiveFilters counts, so it is true exactly
        /// when that count is above zero. The leading false only lets each condition start with ||.
        /// </summary>
        public static bool HasActiveFilter()
        {
            var settings = App.Settings;
            return false

                || string.IsNullOrEmpty(settings.HorseAge) == false
                || string.IsNullOrEmpty(settings.Breed) == false
                || string.IsNullOrEmpty(settings.HorseType) == false
                || string.IsNullOrEmpty(settings.PaddockSorting) == false
                || BroodmaresAndProgeny == true
                || settings.PropertyFilterID != 0
                || string.IsNullOrEmpty(settings.Sex) == false
                || settings.TrainerID != 0
                || settings.HorseID != 0;
        }


        /// <summary>
        /// Strings count when non-empty and IDs when non-zero, plus the static flag. For example,
        /// Breed "Arab" and TrainerID 12 with everything else blank gives 2.
        /// </summary>
        public static int NumberOfActiveFilters()
        {
            var numActive = 0;

            var settings = App.Settings;
            if (string.IsNullOrEmpty(settings.HorseAge) == false) { numActive++; }
            if (string.IsNullOrEmpty(settings.Breed) == false) { numActive++; }
            if (string.IsNullOrEmpty(settings.HorseType) == false) { numActive++; }
            if (string.IsNullOrEmpty(settings.PaddockSorting) == false) { numActive++; }
            if (settings.PropertyFilterID != 0) { numActive++; }
            if (string.IsNullOrEmpty(settings.Sex) == false) { numActive++; }
            if (settings.TrainerID != 0) { numActive++; }
            if (settings.HorseID != 0) { numActive++; }
            if (BroodmaresAndProgeny == true) { numActive++; }

            return numActive;
        }


        /// <summary>
        /// Writes a "Name: value" line for every setting, set or not, and a null string leaves the
        /// value blank. PractitionerID is listed even though the helpers above do not count it. The
        /// LedgerID line, taken from BusinessID, is added only when ledger filtering is on.
        /// </summary>
        public static string GetActiveFiltersString()
        {
            var s = App.Settings;

            var sb = new StringBuilder();
            sb.Append("HorseAge: ").AppendLine(s.HorseAge);
            sb.Append("Breed: ").AppendLine(s.Breed);
            sb.Append("HorseType: ").AppendLine(s.HorseType);
            sb.Append("Paddock: ").AppendLine(s.PaddockSorting);
            sb.Append("PropertyFilterID: ").AppendLine(s.PropertyFilterID.ToString());
            sb.Append("Sex: ").AppendLine(s.Sex);
            sb.Append("PractitionerID: ").AppendLine(s.PractitionerID.ToString());
            sb.Append("TrainerID: ").AppendLine(s.TrainerID.ToString());
            sb.Append("HorseID: ").AppendLine(s.HorseID.ToString());
            sb.Append("BroodmaresAndProgeny: ").AppendLine(BroodmaresAndProgeny.ToString());

            var config = App.Data.Config;
            if (config.HorseLedgerFiltering == true)
            {
                sb.Append("LedgerID: ").AppendLine(App.Settings.BusinessID.ToString());
            }

            return sb.ToString();
        }


        /// <summary>
        /// For these IDs and strings, and for a null AgeFilter, zero, null or empty leaves the
        /// matching stage out.
        /// </summary>
        public AgeFilter AgeFilter { get; set; }
        public string Breed { get; set; }
        public string HorseType { get; set; }
        public bool IncludeNonCurrent { get; set; }
        public int ManagingOwnerID { get; set; }
        public int MeetingID { get; set; }
        public int PractitionerID { get; set; }
        public int PropertyFilterID { get; set; }
        public int PropertyID { get; set; }
        public string PaddockSorting { get; set; }
        public string Sex { get; set; }
        public string Stallion { get; set; }
        public int HorseID { get; set; }
        public int TrainerID { get; set; }

        public bool ExcludeBroodmares { get; set; }

        public bool OurHorsesOnly { get; set; } = false;





        /***** CONSTRUCTION *****/



        public HorseFilterBuilder(AldeTroData data) : base(data) { }



        /***** BUILDING *****/



        public override ICollectionFilter<Horse> Build()
        {
            // ToArray runs the iterator at once, so the set of stages is fixed when Build is
            // called. The predicate lambdas, though, capture this and read properties such as
            // TrainerID only when they run, so changing them afterwards changes those stages'
            // results. Because the expiry stage is yielded in both branches, the array always
            // holds at least one stage.
            return CollectionFilter.MustSatisfyAll(EnumerateFilterStages().ToArray());
        }

        /// <summary>
        /// Stages are yielded in a fixed order.
        /// </summary>
        private IEnumerable<ICollectionFilter<Horse>> EnumerateFilterStages()
        {
            if (MeetingID != 0)
            {
                yield return new MeetingFilter(Data.TalrotoSql, MeetingID);
            }

            if (TrainerID != 0)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => h.TrainerID == TrainerID);
            }

            if (HorseID != 0)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => h.HorseID == HorseID);
            }

            if (ManagingOwnerID != 0)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => h.ManagingOwnerID == ManagingOwnerID);
            }

            if (PractitionerID != 0)
            {
                yield return new PractitionerFilter(Data.TalrotoSql, PractitionerID);
            }

            if (PropertyFilterID != 0)
            {
                yield return new PropertyFilter(Data.TalrotoSql, PropertyFilterID);
            }

            if (string.IsNullOrEmpty(HorseType) == false)
            {
                // The "Brood Mare" setting also accepts horses typed "Broodmare", so both
                // spellings match; any other type must match exactly apart from case.
                if (string.Equals(HorseType, "Brood Mare", StringComparison.OrdinalIgnoreCase))
                {
                    yield return CollectionFilter.FromPredicate<Horse>(h => string.Equals(h.TypeOfHorse, HorseType, StringComparison.OrdinalIgnoreCase) || string.Equals(h.TypeOfHorse, "Broodmare", StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    yield return CollectionFilter.FromPredicate<Horse>(h => string.Equals(h.TypeOfHorse, HorseType, StringComparison.OrdinalIgnoreCase));
                }
            }

            if (ExcludeBroodmares)
            {
                // Drops either brood mare spelling, ignoring case; a horse with a null type
                // passes.
                yield return CollectionFilter.FromPredicate<Horse>(h => !string.Equals(h.TypeOfHorse, "Brood Mare", StringComparison.OrdinalIgnoreCase) && !string.Equals(h.TypeOfHorse, "Broodmare", StringComparison.OrdinalIgnoreCase));
            }

            if (AgeFilter != null)
            {
                yield return AgeFilter;
            }

            if (string.IsNullOrEmpty(Sex) == false)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => string.Equals(h.Sex, Sex, StringComparison.OrdinalIgnoreCase));
            }

            if (string.IsNullOrEmpty(Stallion) == false)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => string.Equals(h.Sire, Stallion, StringComparison.OrdinalIgnoreCase));
            }

            if (string.IsNullOrEmpty(Breed) == false)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => string.Equals(h.Breed, Breed, StringComparison.OrdinalIgnoreCase));
            }

            if(BroodmaresAndProgeny)
            {
                // Reads the static flag, so switching it on affects every builder enumerated
                // afterwards, whatever settings it came from.
                yield return new BroodmaresAndProgenyFilter(Data.TalrotoSql);
            }

            if (string.IsNullOrEmpty(PaddockSorting) == false)
            {
                yield return new PaddockFilter(Data.TalrotoSql, this.PaddockSorting);
            }

            //Only include our own horses
            if (OurHorsesOnly)
            {
                yield return new OurHorsesFilter(Data.TalrotoSql);
            }

            // Expired horses are always dropped; when this is false, CurrentHorse must be true as
            // well.
            if (IncludeNonCurrent)
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => !h.Expired);
            }
            else
            {
                yield return CollectionFilter.FromPredicate<Horse>(h => !h.Expired && h.CurrentHorse);
            }

            // Both the switch and the ledger ID come from global App state, not from this
            // builder's Data.
            if (App.Data.Config.HorseLedgerFiltering && !ExcludeLedgerFiltering)
            {
                yield return new LedgerFilter(Data.TalrotoSql, App.Settings.BusinessID);
            }

            // Added only when at least one allowed list in App.Config is non-empty; these are the
            // same lists SecurityFilter checks one by one.
            if (App.Config.AllowedBarnIDs.Length > 0 || App.Config.AllowedHorseAges.Length > 0 || 
                App.Config.AllowedHorseSexes.Length > 0 || App.Config.AllowedHorseBreeds.Length > 0 
                || App.Config.AllowedHorseTypes.Length > 0)
            {
                yield return new SecurityFilter(Data.TalrotoSql);
            }
        }


    }


    /// <summary>
    /// The location IDs are loaded once in the constructor, so locations added later are not seen
    /// by this instance.
    /// </summary>
    public sealed class LedgerFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }

        public int LedgerID { get; }

        private readonly HashSet<int> LocationIDs;

        /// <summary>
        /// Takes the locations this ledger (business) recorded; a horse whose current location is
        /// one of them is the ledger's horse.
        /// </summary>
        public LedgerFilter(TalrotoSqlEntityContext talrotoSql, int ledgerID)
        {
            TalrotoSql = talrotoSql;
            LedgerID = ledgerID;
            LocationIDs = new HashSet<int>(talrotoSql.Locations.Where(l => l.FromID == ledgerID).Select(l => l.LocationID));
        }

        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            // Horses with CurrentLocationID 0 are kept, along with those at one of the ledger's
            // locations.
            return entities.Where(h => h.CurrentLocationID == 0 || LocationIDs.Contains(h.CurrentLocationID));
        }
    }


    public sealed class MeetingFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }

        public int MeetingID { get; }

        public MeetingFilter(TalrotoSqlEntityContext talrotoSql, int meetingID)
        {
            TalrotoSql = talrotoSql;
            MeetingID = meetingID;
        }

        /// <summary>
        /// Keeps the horses with an unexpired nomination in one of the meeting's races.
        /// </summary>
        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            // Both sets are rebuilt on every Filter call: first the meeting's race IDs, then the
            // horse IDs of unexpired nominations in those races. A horse with no such nomination
            // is dropped.
            var raceIDs = new HashSet<int>(TalrotoSql.Races.Where(r => r.MeetingID == MeetingID).Select(r => r.RaceID));
            var horseIDs = new HashSet<int>(TalrotoSql.Nominations.Where(n => !n.Expired).Where(n => raceIDs.Contains(n.RaceID)).Select(n => n.HorseID));
            return entities.Where(h => horseIDs.Contains(h.HorseID));
        }
    }


    public sealed class OurHorsesFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }

        public OurHorsesFilter(TalrotoSqlEntityContext talrotoSql)
        {
            TalrotoSql = talrotoSql;
        }

        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            // With no role described as "Related Entity", ignoring case, no horse passes.
            var role = TalrotoSql.Roles.FirstOrDefault(r => string.Equals(r.RoleDescription, "Related Entity", StringComparison.OrdinalIgnoreCase));
            if (role == null) { return Enumerable.Empty<Horse>(); }

            // The three ? placeholders are filled in order by the Query arguments: the role ID,
            // then DateTime.MinValue for both PersonRole.DateExpired and Share.DOS, so only rows
            // holding exactly that value match.
            var query = "SELECT Share.*\r\n" +
                        "                    FROM Share\r\n" +
                        "                    JOIN PersonRole ON Share.OID = PersonRole.PersonID\r\n" +
                        "                   WHERE PersonRole.RoleID = ?\r\n" +
                        "                     AND PersonRole.DateExpired = ?\r\n" +
                        "                     AND Share.DOS = ?";

            // Runs on App.Data.TalrotoSql, not on this filter's TalrotoSql property.
            var shares = App.Data.TalrotoSql.Query<Share>(query, role.RoleID, DateTime.MinValue, DateTime.MinValue);

            // Each horse with at least one qualifying share appears once, however many it holds.
            return entities.Where(h => shares.Any(s => s.HID == h.HorseID));
        }
    }

    internal class SecurityFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }
        public string PaddockIdsString { get; }

        public SecurityFilter(TalrotoSqlEntityContext talrotoSql)
        {
            TalrotoSql = talrotoSql;
        }

        /// <summary>
        /// Applies each allowed list of the user's settings; an empty list lets every horse
        /// through. Barns are paddocks, ages are age band titles as in AgeFilter, and sexes,
        /// breeds and types match ignoring case.
        /// </summary>
        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            var config = App.Config;

            // Each non-empty list adds a lazy Where on top of the last, so a horse must pass all
            // of them.
            if (config.AllowedBarnIDs.Length > 0)
            {
                var barnIDs = new HashSet<int>(config.AllowedBarnIDs);
                // All horse-paddock links are loaded first; a horse linked to any allowed barn
                // passes, even if it has other paddocks too.
                var horseIDs = new HashSet<int>(TalrotoSql.HorsePaddocks.ToArray().Where(hp => barnIDs.Contains(hp.PaddockID)).Select(hp => hp.HorseID));
                entities = entities.Where(h => horseIDs.Contains(h.HorseID));
            }

            if (config.AllowedHorseAges.Length > 0)
            {
                // Titles for which AgeFilter.Resolve returns null are dropped. If none resolve,
                // ageFilters is empty and no horse passes. Otherwise each horse is run alone
                // through every age filter and kept if any returns it.
                var ageFilters = config.AllowedHorseAges.Select(AgeFilter.Resolve).Where(f => f != null).ToArray();
                entities = entities.Where(h => ageFilters.Any(f => f.Filter(new[] { h }).Any()));
            }

            if (config.AllowedHorseSexes.Length > 0)
            {
                entities = entities.Where(h => config.AllowedHorseSexes.Contains(h.Sex, StringComparer.OrdinalIgnoreCase));
            }

            if (config.AllowedHorseBreeds.Length > 0)
            {
                entities = entities.Where(h => config.AllowedHorseBreeds.Contains(h.Breed, StringComparer.OrdinalIgnoreCase));
            }

            if (config.AllowedHorseTypes.Length > 0)
            {
                entities = entities.Where(h => config.AllowedHorseTypes.Contains(h.TypeOfHorse, StringComparer.OrdinalIgnoreCase));
            }

            // With every list empty the input comes back unchanged, though Build adds this stage
            // only when some list is not empty.
            return entities;
        }
    }

        internal class PaddockFilter : ICollectionFilter<Horse>
        {
            public TalrotoSqlEntityContext TalrotoSql { get; }
            public string PaddockIdsString { get; }

            public PaddockFilter(TalrotoSqlEntityContext talrotoSql, string paddockString)
            {
                TalrotoSql = talrotoSql;
                PaddockIdsString = paddockString;
            }

            /// <summary>
            /// Keeps the horses in one of the paddocks whose IDs the string lists, separated by
            /// commas.
            /// </summary>
            public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
            {
                // Entries are trimmed and empty ones skipped, so "3, 7," gives {3, 7}. A
                // non-numeric entry makes int.Parse throw a FormatException when Filter runs.
                var paddockIDs = new HashSet<int>(PaddockIdsString.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(int.Parse));
                var horseIDs = new HashSet<int>(TalrotoSql.HorsePaddocks.ToArray().Where(hp => paddockIDs.Contains(hp.PaddockID)).Select(hp => hp.HorseID));
                return entities.Where(h => horseIDs.Contains(h.HorseID));
            }
        }

    public sealed class PractitionerFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }
        public int PropertyID { get; }

        public PractitionerFilter(TalrotoSqlEntityContext talrotoSql, int propertyID)
        {
            TalrotoSql = talrotoSql;
            PropertyID = propertyID;
        }






        /// <summary>
        /// Keeps horses on which App.Settings.PractitionerID performed an unexpired procedure,
        /// pending or in history, dated no earlier than six months ago. Both queries run against
        /// App.Data.TalrotoSql.
        /// </summary>
        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            // Today at midnight, six months back; AddMonths clamps the day, so a 31st lands on the
            // last day of a shorter month.
            var daterange = DateTime.Today.AddMonths(-6);

            var today_horse_ids = from pp in App.Data.TalrotoSql.ProceduresPending
                                  where pp.PerformedByID == App.Settings.PractitionerID
                                     && pp.ProcedureDate >= daterange
                                     && !pp.Expired
                                  select pp.HorseID;

            var valid_horse_ids = from ph in App.Data.TalrotoSql.ProcedureHistory
                                  where ph.PerformedByID == App.Settings.PractitionerID
                                     && ph.ProcedureDate >= daterange
                                     && !ph.Expired
                                  select ph.HorseID;

            // Union removes duplicate IDs, so a horse found in both tables is matched once.
            var validHorseIds = today_horse_ids.Union(valid_horse_ids);

            return entities.Where(h => validHorseIds.Contains(h.HorseID));
        }
    }

    public sealed class PropertyFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }
        public int PropertyID { get; }

        public PropertyFilter(TalrotoSqlEntityContext talrotoSql, int propertyID)
        {
            TalrotoSql = talrotoSql;
            PropertyID = propertyID;
        }

        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            // Keeps horses whose current location belongs to the person in
            // App.Settings.PropertyFilterID; the location query stays unevaluated until Contains
            // runs for each horse.
            var locationIDs = App.Data.TalrotoSql.Locations.Where(l => l.PersonID == App.Settings.PropertyFilterID).Select(l => l.LocationID);
            return entities.Where(h => locationIDs.Contains(h.CurrentLocationID));
        }
    }
}
