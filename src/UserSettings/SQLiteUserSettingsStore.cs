/*
 * Persists one user-settings record in a SQLite file through sqlite-net, mapping between the app's
 * settings object and a flat table row. The constructor makes sure the folder and the table exist.
 * LoadSettings reads the first row back into a new settings object, and SaveSettings replaces the
 * whole table with at most one row. UserSettingsCache is the row type: it implements the settings
 * interface and stores each array setting as a comma-separated string column, converting on every
 * get and set. The connection stays open until Dispose.
 */
using System;
using System.Linq;
using System.IO;
using Talroto;
using AldeTro.Composites;
using AldeTro.Composites.Contract;
using SQLite;

namespace AldeTro.UserSettings
{
    /// <summary>
    /// Owns the SQLite connection. Dispose releases it, and after that the connection field is
    /// null, so no other method may be called.
    /// </summary>
    public class SQLiteUserSettingsStore : IUserSettingsStore, IDisposable
    {
        private SQLiteConnection __db;

        public string DatabasePath { get; }
        public SQLiteUserSettingsStore(string databasePath)
        {
            DatabasePath = databasePath;

            // SQLite creates the database file but not missing parent folders, so the folder is
            // created first from the directory part of the path.
            string databaseDirectory = Path.GetDirectoryName(databasePath);

            if (!Directory.Exists(databaseDirectory))
            {
                Directory.CreateDirectory(databaseDirectory);
            }

            // Opening the connection here means a bad path or an unopenable file fails in the
            // constructor rather than on first load.
            __db = new SQLiteConnection(DatabasePath);
            // Leaves an existing table in place, so settings saved earlier survive reopening the
            // store.
            __db.CreateTable<UserSettingsCache>();
        }

        public AldeTroUserSettings LoadSettings()
        {
            // An empty table and any failure while reading or mapping both end in null. Callers
            // cannot tell a missing record from a broken one and must treat null as no saved
            // settings.
            try
            {
                // Only the first row is read; SaveSettings keeps the table to at most one row.
                UserSettingsCache userSettingsCache = (from u in __db.Table<UserSettingsCache>() select u).FirstOrDefault();

                if (userSettingsCache != null)
                {
                    return Talroto.TypeMapping<IAldeTroUserSettings>.Default.Map<AldeTroUserSettings>(userSettingsCache, new AldeTroUserSettings());
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public void SaveSettings(AldeTroUserSettings settings)
        {
            try
            {
                // Dropping and recreating the table removes every old row before the single
                // insert. Any error from the drop is ignored, and the create below still runs.
                __db.DropTable<UserSettingsCache>();
            }
            catch { }

            // Unlike the drop, a failure here reaches the caller, and no row is inserted.
            __db.CreateTable<UserSettingsCache>(CreateFlags.None);

            // Saving null leaves the table empty, so the next LoadSettings returns null.
            if (settings != null)
            {
                UserSettingsCache usc = TypeMapping<IAldeTroUserSettings>.Default.Map<UserSettingsCache>(settings, new UserSettingsCache());
                // sqlite-net writes the row's public properties, so each array setting is stored
                // as the joined string its string property returns.
                __db.Insert(usc);
            }
        }

        public void Dispose()
        {
            // Setting the field to null makes repeat calls to Dispose do nothing.
            if (__db != null)
            {
                __db.Dispose();
                __db = null;
            }
        }

        /// <summary>
        /// Row type for the settings table. sqlite-net maps public properties to columns. Each
        /// array setting is therefore kept in a private array, reachable as an array only through
        /// the explicit IAldeTroUserSettings member, and exposed publicly as a string column that
        /// joins or splits that same array. Both views share one field, so setting either one
        /// changes the other.
        /// </summary>
        public class UserSettingsCache : IAldeTroUserSettings
        {
            public int AldeTroConfigID { get; set; }
            public string Domain { get; set; }

            public string FtpHost { get; set; }
            public string FtpUserName { get; set; }
            public string FtpPassword { get; set; }

            // Arrays serialized to comma separated strings:
            private string[] _horseViewBys;
            string[] IAldeTroUserSettings.HorseViewBys { get { return _horseViewBys; } set { _horseViewBys = value; } }
            public string HorseViewBys
            {
                // For example, an array holding "A" and "B" reads as "A, B". A null array reads as
                // null, and an empty array reads as an empty string.
                get { return GetCommaSeparated(ref _horseViewBys); }
                // Writing "A, ,B" splits on commas, trims each piece and drops blanks, leaving "A"
                // and "B". An empty string gives an empty array rather than null. An element that
                // itself contained a comma comes back as two elements.
                set { SetCommaSeparated(ref _horseViewBys, value); }
            }

            #region HorseScreenInsuranceItems
            private string[] _horseScreenInsuranceItems;
            string[] IAldeTroUserSettings.HorseScreenInsuranceItems { get { return _horseScreenInsuranceItems; } set { _horseScreenInsuranceItems = value; } }
            public string HorseScreenInsuranceItems
            {
                get { return GetCommaSeparated(ref _horseScreenInsuranceItems); }
                set { SetCommaSeparated(ref _horseScreenInsuranceItems, value); }
            }
            #endregion
            private string[] _workProfiles;
            string[] IAldeTroUserSettings.WorkProfiles { get { return _workProfiles; } set { _workProfiles = value; } }
            public string WorkProfiles
            {
                get { return GetCommaSeparated(ref _workProfiles); }
                set { SetCommaSeparated(ref _workProfiles, value); }
            }

            public int ParmsLocalMin { get; set; }
            public int ParmsLocalMax { get; set; }

            public bool IsVet { get; set; }
            public bool MainScreenShowProcedures { get; set; }
            public bool MainScreenShowRunners { get; set; }
            public bool MainScreenShowLameness { get; set; }
            public bool DiaryScreenShowCounts { get; set; }
            public bool HorseScreenShowNotes { get; set; }
            public bool MainScreenShowPeople { get; set; }
            public bool MainScreenShowWeights { get; set; }
            public bool ProceduresScreenShowCosts { get; set; }
            public bool ProceduresKeepHorseOnSave { get; set; }
            public bool ProceduresAllowInvoiceMessageEdit { get; set; }
            public bool ServeScheduleAllowEdit { get; set; }
            public bool ProceduresKeepProcedureOnSave { get; set; }
            public bool ProceduresToClientsEnabled { get; set; }
            public bool HasAutoComms { get; set; }
            public bool NoteEntryAllowed { get; set; }
            public bool MainScreenShowNewsFeed { get; set; }
            public bool ProceduresScreenShowTreatments { get; set; }
            public bool HorseScreenSendSMS { get; set; }
            public bool HorseScreenModifyOwnership { get; set; }
            public bool HorseScreenShowProcedures { get; set; }
            public bool HorseScreenShowRaceDetails { get; set; }
            public bool HorseScreenShowDocumentsAndPhotos { get; set; }
            public bool MainScreenShowWorkItems { get; set; }
            public bool ProceduresGroupByHorse { get; set; }
            public bool MainScreenShowWorkReport { get; set; }
            public bool ProcedureSchedulingEnabled { get; set; }
            public int SignatureID { get; set; }
            public bool MainScreenShowWorkMatrix { get; set; }
            public string Country { get; set; }
            public bool CanChangeSaleStatus { get; set; }

            public bool AuctioneerCanModifyWorkItems { get; set; }

            public bool WorkEntryDisableAsyncEntry { get; set; }
            public bool MicrochipScannerEnabled { get; set; }
            public bool HorseScreenShowCareerStats { get; set; }
            public bool MainScreenShowBreedingProcedures { get; set; }
            public bool WorkEntryAllowMultiDate { get; set; }
            public bool VoiceNotesAllowSkipNoteCreation { get; set; }
            public bool WorkEntryShowHorsesNotInTraining { get; set; }
            public bool MobileServeScheduleShowAllMares { get; set; }
            public bool ServeScheduleRequireConfirmation { get; set; }
            /// <summary>
            /// Unlike the array settings, this value is stored and exposed only as a plain string,
            /// with no splitting or trimming.
            /// </summary>
            public string AllowedProcedureTypeIDs { get; set; }

            public int PractitionerID { get; set; }
            public int PropertyID { get; set; }
            public bool PersonScreenShowNotes { get; set; }
            public bool HorseScreenShowSaleInfo { get; set; }
            public bool HorseScreenShowSchemes { get; set; }
            public bool PersonScreenShowBookings { get; set; }
            public bool PersonScreenShowBillingNotes { get; set; }
            public bool MainScreenShowBookings { get; set; }
            public bool ServeScheduleMarkCompletedOnly { get; set; }
            public bool ProcedureEntryHideLocationStatus { get; set; }
            public bool MainScreenShowDiary { get; set; }
            public bool MainScreenShowSchedule { get; set; }
            public bool MainScreenShowVetList { get; set; }
            public bool MainScreenShowMareFoaled { get; set; }
            public bool MainScreenShowMareScans { get; set; }
            public bool MainScreenShowPregnancyScan { get; set; }

            #region Filter arrays
            private int[] _allowedLedgers;
            int[] IAldeTroUserSettings.AllowedLedgers { get { return _allowedLedgers; } set { _allowedLedgers = value; } }
            public string AllowedLedgers
            {
                // Integer filters join the same way, so an array of 3 and 7 reads as "3, 7".
                get { return GetCommaSeparated(ref _allowedLedgers); }
                // Writing "3, 7" gives 3 and 7. A non-numeric piece such as "3,x" throws from the
                // setter, and if that happens while a row is read inside LoadSettings, the catch
                // there turns it into a null result.
                set { SetCommaSeparated(ref _allowedLedgers, value); }
            }
            private int[] _allowedBarnIDs;
            int[] IAldeTroUserSettings.AllowedBarnIDs { get { return _allowedBarnIDs; } set { _allowedBarnIDs = value; } }
            public string AllowedBarnIDs
            {
                get { return GetCommaSeparated(ref _allowedBarnIDs); }
                set { SetCommaSeparated(ref _allowedBarnIDs, value); }
            }
            private string[] _allowedHorseBreeds;
            string[] IAldeTroUserSettings.AllowedHorseBreeds { get { return _allowedHorseBreeds; } set { _allowedHorseBreeds = value; } }
            public string AllowedHorseBreeds
            {
                get { return GetCommaSeparated(ref _allowedHorseBreeds); }
                set { SetCommaSeparated(ref _allowedHorseBreeds, value); }
            }
            private string[] _allowedHorseTypes;
            string[] IAldeTroUserSettings.AllowedHorseTypes { get { return _allowedHorseTypes; } set { _allowedHorseTypes = value; } }
            public string AllowedHorseTypes
            {
                get { return GetCommaSeparated(ref _allowedHorseTypes); }
                set { SetCommaSeparated(ref _allowedHorseTypes, value); }
            }
            private string[] _allowedHorseSexes;
            string[] IAldeTroUserSettings.AllowedHorseSexes { get { return _allowedHorseSexes; } set { _allowedHorseSexes = value; } }
            public string AllowedHorseSexes
            {
                get { return GetCommaSeparated(ref _allowedHorseSexes); }
                set { SetCommaSeparated(ref _allowedHorseSexes, value); }
            }
            private string[] _allowedHorseAges;
            string[] IAldeTroUserSettings.AllowedHorseAges { get { return _allowedHorseAges; } set { _allowedHorseAges = value; } }
            public string AllowedHorseAges
            {
                get { return GetCommaSeparated(ref _allowedHorseAges); }
                set { SetCommaSeparated(ref _allowedHorseAges, value); }
            }
            #endregion

            #region Serialized collection helpers
            private static string GetCommaSeparated(ref string[] field)
            {
                // The getters never assign through ref. Null stays null, so an unset setting is
                // written as a NULL column rather than an empty string.
                return field != null ? string.Join(", ", field) : null;
            }
            private static string GetCommaSeparated(ref int[] field)
            {
                return field != null ? string.Join(", ", field) : null;
            }
            private static void SetCommaSeparated(ref string[] field, string value)
            {
                // Blank pieces are dropped, so consecutive or trailing commas add nothing. The
                // field is replaced wholesale rather than appended to.
                field = value != null ? value.Split(',').Select(v => v.Trim()).Where(v => !string.IsNullOrWhiteSpace(v)).ToArray() : null;
            }
            private static void SetCommaSeparated(ref int[] field, string value)
            {
                // Convert.ToInt32 parses each trimmed piece with the current culture and throws
                // FormatException or OverflowException on a bad or too-large number. The exception
                // stops the assignment, so the field keeps its previous array.
                field = value != null ? value.Split(',').Select(v => v.Trim()).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => Convert.ToInt32(v)).ToArray() : null;
            }
            #endregion

            #region CAD-84
            public int ServiceProviderID { get; set; }

            // Database connection details ------------------
            public string DatabaseName { get; set; }
            public string ServerName { get; set; }

            public string DatabaseUserName { get; set; }

            public string DatabasePassword { get; set; }
            // --------------------------------\

            public string UserID { get; set; }
            public string Password { get; set; }

            // Context user information
            public string Surname { get; set; }
            public string GivenName { get; set; }
            public string Email { get; set; }

            /// <summary>
            /// Nullable, so an absent value is stored as NULL instead of zero.
            /// </summary>
            public int? PremierPersonID { get; set; }

            public bool MultiAttachmentsSupported { get; set; }
            public bool NoteRegistrySupported { get; set; }
            public bool ProceduresPaddockRequired { get; set; }

            public bool HorseLedgerFiltering { get; set; }
            public bool ProcedureLedgerFiltering { get; set; }

            public bool AllowServerSelect { get; set; }

            #endregion
        }
    }
}
