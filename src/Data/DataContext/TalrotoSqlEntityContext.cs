/*
 * Opens the main entity database and registers one table per stored entity type. Some tables are
 * wrapped as CachedTable with a selector for each row's integer key, and the rest as
 * UncachedTable. Every table is created in the constructor, so the schema exists before any getter
 * is read. Each getter refuses access once the context is disposed. GetOwnerFields combines two of
 * these tables, shares and people, to work out a horse's current owners.
 */
using System;
using System.Linq;
using AldeTro.Data.Tables;
using AldeTro.Entities;
using SQLite;

namespace AldeTro.Data.DataContext
{
    public class TalrotoSqlEntityContext : EntityContext
    {
        /// <summary>
        /// The base constructor runs first, so the directory exists and the connection is open
        /// before any table below is created.
        /// </summary>
        public TalrotoSqlEntityContext(string databaseFilePath)
            : base(databaseFilePath)
        {
            // Each call creates its table if needed and records the wrapper for Dispose. Dispose
            // releases every cached wrapper first and then the uncached ones, each group in the
            // order registered here.
            __accountManagerClients = UncachedRepo<Composites.AccountManagerClient>();
            __addresses = UncachedRepo<Address>();
            __adHocReports = CachedRepo<AdHocReport>(ahr => ahr.AdHocReportID);
            __adHocReportFields = UncachedRepo<AdHocReportField>();
            __adHocReportParameters = UncachedRepo<AdHocReportParameter>();
            __adHocReportParameterValues = UncachedRepo<AdHocReportParameterValue>();
            __adHocReportPermissions = UncachedRepo<AdHocReportPermission>();
            __adHocReportViews = UncachedRepo<AdHocReportView>();
            __adHocValueList = UncachedRepo<AdHocValueList>();
            __commsNumbers = UncachedRepo<CommsNumber>();
            __fileSettings = UncachedRepo<FileSetting>();
            __floatTrainers = UncachedRepo<FloatTrainer>();
            __horseInterests = UncachedRepo<HorseInterest>();
            __horsePaddocks = UncachedRepo<HorsePaddock>();
            // Defaults are keyed by HorseSaleID, not by an ID of their own, so a key here is the
            // same number used to look up the matching row in HorseSales.
            __horseSaleDefaults = CachedRepo<HorseSaleDefault>(hsd => hsd.HorseSaleID);
            __horseSales = CachedRepo<HorseSale>(hs => hs.HorseSaleID);
            __horses = CachedRepo<Horse>(h => h.HorseID);
            // HorseRaceClub rows are keyed by HorseID, the same key field as Horses on the line
            // before.
            __horsesRaceClub = CachedRepo<HorseRaceClub>(h => h.HorseID);
            __horseTypes = UncachedRepo<HorseType>();
            __horseWeights = UncachedRepo<HorseWeight>();
            __lamenesses = UncachedRepo<Lameness>();
            __locations = UncachedRepo<Location>();
            __locationStatuses = CachedRepo<LocationStatus>(ls => ls.StatusID);
            __meetings = UncachedRepo<Meeting>();
            __nominations = UncachedRepo<Nomination>();
            __noteRegistryUsers = UncachedRepo<Composites.NoteRegistryUser>();
            __paddocks = CachedRepo<Paddock>(p => p.PaddockID);
            // Parm rows are keyed by PersonID, like People below, so one person's ID is the key in
            // both caches.
            __parms = CachedRepo<Parm>(p => p.PersonID);
            // GetOwnerFields looks owners up in this cache with TryFind, using a share's OID as
            // the key.
            __people = CachedRepo<Person>(p => p.PersonID);
            __personRoles = UncachedRepo<PersonRole>();
            __places = UncachedRepo<Place>();
            __privateOwners = UncachedRepo<Composites.PrivateOwner>();
            __procedureHistories = UncachedRepo<ProcedureHistory>();
            __procedures = CachedRepo<Procedure>(p => p.ProcedureID);
            __procedureLinks = CachedRepo<Entities.ProcedureLinks>(p => p.ProcedureLinkID);
            __procedureLinkHistories = CachedRepo<Entities.ProcedureLinkHistory>(p => p.ProcedureLinkHistoryID);
            __procedureLinkIntervals = CachedRepo<Entities.ProcedureLinkInterval>(p => p.ProcedureLinkIntervalId);
            // Pending procedures are cached by their own ID, while ProcedureHistory a few lines up
            // is uncached.
            __proceduresPending = CachedRepo<ProcedurePending>(pp => pp.ProcedurePendingID);
            __procedureTypes = CachedRepo<ProcedureType>(pt => pt.ProcedureTypeID);
            __races = UncachedRepo<Race>();
            __roles = CachedRepo<Role>(r => r.RoleID);
            __saleDefinitions = UncachedRepo<SaleDefinition>();
            __serviceDetails = CachedRepo<ServiceDetail>(sd => sd.ServiceDetailsID);
            __shares = UncachedRepo<Share>();
            __stallionBookings = UncachedRepo<StallionBooking>();
            __studCategories = CachedRepo<StudCategory>(sc => sc.CategoryID);
            __workProfiles = CachedRepo<WorkProfile>(wp => wp.WorkProfileID);
            __workProfileCommentFragments = CachedRepo<WorkProfileCommentFragment>(wp => wp.WorkProfileCommentFragmentID);
            __workProfileFilters = CachedRepo<WorkProfileFilter>(wpf => wpf.WorkProfileFilterID);
            __workProfileItemsReminders = CachedRepo<WorkProfileItemsReminder>(wpf => wpf.WorkProfileItemsReminderID);
        }

        #region Repos

        private readonly UncachedTable<Composites.AccountManagerClient> __accountManagerClients;
        public UncachedTable<Composites.AccountManagerClient> AccountManagerClients
        {
            // Like every getter here, this checks disposal on each read; a table reference taken
            // before Dispose is not checked again by this class.
            get { ThrowIfDisposed(); return __accountManagerClients; }
        }

        private readonly UncachedTable<Address> __addresses;
        public UncachedTable<Address> Addresses
        {
            get { ThrowIfDisposed(); return __addresses; }
        }

        private readonly CachedTable<AdHocReport> __adHocReports;
        public CachedTable<AdHocReport> AdHocReports
        {
            get { ThrowIfDisposed(); return __adHocReports; }
        }

        private readonly UncachedTable<AdHocReportField> __adHocReportFields;
        public UncachedTable<AdHocReportField> AdHocReportFields
        {
            get { ThrowIfDisposed(); return __adHocReportFields; }
        }

        private readonly UncachedTable<AdHocReportParameter> __adHocReportParameters;
        public UncachedTable<AdHocReportParameter> AdHocReportParameters
        {
            get { ThrowIfDisposed(); return __adHocReportParameters; }
        }

        private readonly UncachedTable<AdHocReportParameterValue> __adHocReportParameterValues;
        public UncachedTable<AdHocReportParameterValue> AdHocReportParameterValues
        {
            get { ThrowIfDisposed(); return __adHocReportParameterValues; }
        }

        private readonly UncachedTable<AdHocReportPermission> __adHocReportPermissions;
        public UncachedTable<AdHocReportPermission> AdHocReportPermissions
        {
            get { ThrowIfDisposed(); return __adHocReportPermissions; }
        }

        private readonly UncachedTable<AdHocReportView> __adHocReportViews;
        public UncachedTable<AdHocReportView> AdHocReportViews
        {
            get { ThrowIfDisposed(); return __adHocReportViews; }
        }

        private readonly UncachedTable<AdHocValueList> __adHocValueList;
        public UncachedTable<AdHocValueList> AdHocValueList
        {
            get { ThrowIfDisposed(); return __adHocValueList; }
        }

        private readonly UncachedTable<CommsNumber> __commsNumbers;
        public UncachedTable<CommsNumber> CommsNumbers
        {
            get { ThrowIfDisposed(); return __commsNumbers; }
        }

        private readonly UncachedTable<FileSetting> __fileSettings;
        public UncachedTable<FileSetting> FileSettings
        {
            get { ThrowIfDisposed(); return __fileSettings; }
        }

        private readonly UncachedTable<FloatTrainer> __floatTrainers;
        public UncachedTable<FloatTrainer> FloatTrainers
        {
            get { ThrowIfDisposed(); return __floatTrainers; }
        }

        private readonly UncachedTable<HorseInterest> __horseInterests;
        /// <summary>
        /// The property is singular, HorseInterest, while its field and table hold many rows;
        /// callers use this name.
        /// </summary>
        public UncachedTable<HorseInterest> HorseInterest
        {
            get { ThrowIfDisposed(); return __horseInterests; }
        }

        private readonly UncachedTable<HorsePaddock> __horsePaddocks;
        public UncachedTable<HorsePaddock> HorsePaddocks
        {
            get { ThrowIfDisposed(); return __horsePaddocks; }
        }

        private readonly CachedTable<HorseSaleDefault> __horseSaleDefaults;
        public CachedTable<HorseSaleDefault> HorseSaleDefaults
        {
            get { ThrowIfDisposed(); return __horseSaleDefaults; }
        }

        private readonly CachedTable<HorseSale> __horseSales;
        public CachedTable<HorseSale> HorseSales
        {
            get { ThrowIfDisposed(); return __horseSales; }
        }

        private readonly CachedTable<Horse> __horses;
        public CachedTable<Horse> Horses
        {
            get { ThrowIfDisposed(); return __horses; }
        }

        private readonly CachedTable<HorseRaceClub> __horsesRaceClub;
        public CachedTable<HorseRaceClub> HorsesRaceClub
        {
            get { ThrowIfDisposed(); return __horsesRaceClub; }
        }

        private readonly UncachedTable<HorseType> __horseTypes;
        public UncachedTable<HorseType> HorseTypes
        {
            get { ThrowIfDisposed(); return __horseTypes; }
        }

        private readonly UncachedTable<HorseWeight> __horseWeights;
        public UncachedTable<HorseWeight> HorseWeights
        {
            get { ThrowIfDisposed(); return __horseWeights; }
        }

        private readonly UncachedTable<Lameness> __lamenesses;
        public UncachedTable<Lameness> Lamenesses
        {
            get { ThrowIfDisposed(); return __lamenesses; }
        }

        private readonly UncachedTable<Location> __locations;
        public UncachedTable<Location> Locations
        {
            get { ThrowIfDisposed(); return __locations; }
        }

        private readonly CachedTable<LocationStatus> __locationStatuses;
        public CachedTable<LocationStatus> LocationStatuses
        {
            get { ThrowIfDisposed(); return __locationStatuses; }
        }

        private readonly UncachedTable<Meeting> __meetings;
        public UncachedTable<Meeting> Meetings
        {
            get { ThrowIfDisposed(); return __meetings; }
        }

        private readonly UncachedTable<Nomination> __nominations;
        public UncachedTable<Nomination> Nominations
        {
            get { ThrowIfDisposed(); return __nominations; }
        }

        private readonly UncachedTable<Composites.NoteRegistryUser> __noteRegistryUsers;
        public UncachedTable<Composites.NoteRegistryUser> NoteRegistryUsers
        {
            get { ThrowIfDisposed(); return __noteRegistryUsers; }
        }

        private readonly CachedTable<Parm> __parms;
        public CachedTable<Parm> Parms
        {
            get { ThrowIfDisposed(); return __parms; }
        }

        private readonly CachedTable<Paddock> __paddocks;
        public CachedTable<Paddock> Paddocks
        {
            get { ThrowIfDisposed(); return __paddocks; }
        }

        private readonly CachedTable<Person> __people;
        public CachedTable<Person> People
        {
            // This cache is the only one GetOwnerFields uses for lookups by key, through TryFind.
            get { ThrowIfDisposed(); return __people; }
        }

        private readonly UncachedTable<PersonRole> __personRoles;
        public UncachedTable<PersonRole> PersonRoles
        {
            get { ThrowIfDisposed(); return __personRoles; }
        }

        private readonly UncachedTable<Place> __places;
        public UncachedTable<Place> Places
        {
            get { ThrowIfDisposed(); return __places; }
        }

        private readonly UncachedTable<Composites.PrivateOwner> __privateOwners;
        public UncachedTable<Composites.PrivateOwner> PrivateOwners
        {
            get { ThrowIfDisposed(); return __privateOwners; }
        }

        private readonly UncachedTable<ProcedureHistory> __procedureHistories;
        /// <summary>
        /// Singular property name over an uncached table of history rows, unlike the cached
        /// ProcedureLinkHistories.
        /// </summary>
        public UncachedTable<ProcedureHistory> ProcedureHistory
        {
            get { ThrowIfDisposed(); return __procedureHistories; }
        }

        private readonly CachedTable<Procedure> __procedures;
        public CachedTable<Procedure> Procedures
        {
            get { ThrowIfDisposed(); return __procedures; }
        }

        private readonly CachedTable<ProcedureLinks> __procedureLinks;
        public CachedTable<ProcedureLinks> ProcedureLinks
        {
            get { ThrowIfDisposed(); return __procedureLinks; }
        }

        private readonly CachedTable<ProcedureLinkInterval> __procedureLinkIntervals;
        public CachedTable<ProcedureLinkInterval> ProcedureLinkIntervals
        {
            get { ThrowIfDisposed(); return __procedureLinkIntervals; }
        }

        private readonly CachedTable<ProcedureLinkHistory> __procedureLinkHistories;
        public CachedTable<ProcedureLinkHistory> ProcedureLinkHistories
        {
            get { ThrowIfDisposed(); return __procedureLinkHistories; }
        }

        private readonly CachedTable<ProcedurePending> __proceduresPending;
        public CachedTable<ProcedurePending> ProceduresPending
        {
            get { ThrowIfDisposed(); return __proceduresPending; }
        }

        private readonly CachedTable<ProcedureType> __procedureTypes;
        public CachedTable<ProcedureType> ProcedureTypes
        {
            get { ThrowIfDisposed(); return __procedureTypes; }
        }

        private readonly UncachedTable<Race> __races;
        public UncachedTable<Race> Races
        {
            get { ThrowIfDisposed(); return __races; }
        }

        private readonly CachedTable<Role> __roles;
        public CachedTable<Role> Roles
        {
            get { ThrowIfDisposed(); return __roles; }
        }

        private readonly UncachedTable<SaleDefinition> __saleDefinitions;
        public UncachedTable<SaleDefinition> SaleDefinitions
        {
            get { ThrowIfDisposed(); return __saleDefinitions; }
        }

        private readonly CachedTable<ServiceDetail> __serviceDetails;
        public CachedTable<ServiceDetail> ServiceDetails
        {
            get { ThrowIfDisposed(); return __serviceDetails; }
        }

        private readonly UncachedTable<Share> __shares;
        public UncachedTable<Share> Shares
        {
            // Shares has no key selector, so GetOwnerFields filters it row by row with LINQ
            // instead of looking rows up by key.
            get { ThrowIfDisposed(); return __shares; }
        }

        private readonly UncachedTable<StallionBooking> __stallionBookings;
        public UncachedTable<StallionBooking> StallionBookings
        {
            get { ThrowIfDisposed(); return __stallionBookings; }
        }

        private readonly CachedTable<StudCategory> __studCategories;
        public CachedTable<StudCategory> StudCategories
        {
            get { ThrowIfDisposed(); return __studCategories; }
        }

        private readonly CachedTable<WorkProfile> __workProfiles;
        public CachedTable<WorkProfile> WorkProfiles
        {
            get { ThrowIfDisposed(); return __workProfiles; }
        }

        private readonly CachedTable<WorkProfileCommentFragment> __workProfileCommentFragments;
        public CachedTable<WorkProfileCommentFragment> WorkProfileCommentFragments
        {
            get { ThrowIfDisposed(); return __workProfileCommentFragments; }
        }

        private readonly CachedTable<WorkProfileFilter> __workProfileFilters;
        public CachedTable<WorkProfileFilter> WorkProfileFilters
        {
            get { ThrowIfDisposed(); return __workProfileFilters; }
        }

        private readonly CachedTable<WorkProfileItemsReminder> __workProfileItemsReminders;
        public CachedTable<WorkProfileItemsReminder> WorkProfileItemsReminders
        {
            get { ThrowIfDisposed(); return __workProfileItemsReminders; }
        }

        #endregion

        /// <summary>
        /// The horse's current owners: the unexpired people holding a share in it that is not
        /// sold (DOS unset), largest share first, leaving out the business itself.
        /// </summary>
        public Composites.OwnerFields GetOwnerFields(int horseID, int parentBusinessID)
        {
            // Shares and People are read through their getters, so this throws
            // ObjectDisposedException after Dispose. Unsold rows for the horse (DOS still
            // DateTime.MinValue) are ordered by TheShare, largest first, and each OID is looked up
            // in People. A row with no matching person becomes null and is filtered out along with
            // expired people and the parent business. Distinct keeps the first of any Person
            // values that compare equal: OID 7 at 50, OID 9 at 30 and OID 7 at 20 give owners 7
            // then 9 when both lookups of 7 compare equal.
            var owners = Shares.Where(s => s.HID == horseID && s.DOS == DateTime.MinValue)
                .OrderByDescending(s => s.TheShare)
                .Select(s => People.TryFind(s.OID, out var person) ? person : null)
                .Where(p => p != null && !p.Expired && p.PersonID != parentBusinessID)
                .Distinct()
                .ToArray();

            // With no matching share rows, Owners is an empty array, not null.
            return new Composites.OwnerFields { Owners = owners };
        }
    }
}
