/*
 * Exposes the app's persisted preferences as typed properties over an injected
 * ISettingsReaderWriter. Each getter reads the store on access. Most setters compare the new value
 * with the current one, write only when they differ, then raise the matching parameterless event,
 * so handlers re-read the property to learn the new value. Dates are kept as invariant-culture
 * strings, and a date range is two such strings joined by a separator. Three integer IDs are
 * cached in fields after their first read, and the Reset methods clear groups of settings through
 * the setters, raising events only for values that actually change.
 */
using System;
using AldeTro.Models.Filters.Horses;

namespace AldeTro.Settings
{
    public class AldeTroSettings
    {
        /// <summary>
        /// Joins the start and end strings of DateRangeFilter into one stored value. A formatted
        /// date holds only digits, dashes, colons and one space, so the separator cannot occur
        /// inside either part, and the getter's split separates the two parts cleanly.
        /// </summary>
        private const string RANGE_SEPARATOR = " <?> ";
        /// <summary>
        /// Converts between DateTime and the stored text. The format keeps whole seconds only.
        /// DateTime.MinValue stands for "no date" in both directions: it is written as null, and a
        /// null or empty string reads back as MinValue.
        /// </summary>
        private static class DateFormatting
        {
            private const string Format = "yyyy-MM-dd HH:mm:ss";
            /// <summary>
            /// ParseExact with the invariant culture requires exactly this pattern: four-digit
            /// year, two-digit month and day, 24-hour hour, minute and second. Any other non-empty
            /// text throws FormatException, which surfaces from whichever date getter read it.
            /// </summary>
            public static DateTime StringToDate(string dateString) => !string.IsNullOrEmpty(dateString) ? DateTime.ParseExact(dateString, Format, System.Globalization.CultureInfo.InvariantCulture) : DateTime.MinValue;
            /// <summary>
            /// Fractional seconds and DateTimeKind are dropped here, so a value carrying
            /// milliseconds never equals what the getter later parses back. The date setters
            /// therefore see a difference on every such assignment, write again and raise their
            /// event.
            /// </summary>
            public static string DateToString(DateTime date) => (date != DateTime.MinValue) ? date.ToString(Format, System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// Storage names for the settings. Each property reads and writes the entry matching the
        /// exact string, including spelling, case and any trailing space. Editing a value here
        /// points the property at a different entry, and anything saved under the old name is no
        /// longer read.
        /// </summary>
        private static class Keys
        {
            public const string BusinessID = "BusinessID";
            public const string HorseAge = "HorseAge";
            public const string HorseAgeSorting = "HorseAgeSorting";
            public const string HorseType = "HorseType";
            public const string HorseTypeSorting = "HorseTypeSorting";
            public const string Stallion = "Stallion";
            public const string ImminentSales = "ImminentSales";
            public const string ManagingOwnerID = "ManagingOwnerID";
            public const string MeetingID = "MeetingID";
            public const string Pin = "PIN";
            public const string PracitionerID = "practitionerID";
            public const string PropertyFilterID = "ProperyFilterID";
            public const string PropertyID = "propertyID";
            public const string SaleID = "saleID";
            public const string State = "State";
            public const string TrainerID = "trainerID";
            public const string CarerID = "carerID";
            public const string LastLogin = "LastLogin";
            public const string LastAppVersion = "LastAppVersion";
            public const string LastDataReload = "LastDataReload";
            public const string LastAskedForReload = "LastAskedForReload";
            public const string LastWebApiUrl = "LastWebApiUrl";
            public const string LastVoiceNotesWebApiUrl = "LastVoiceNotesWebApiUrl";
            public const string Breed = "Breed";
            public const string BreedSorting = "BreedSorting";
            public const string Sex = "Sex";
            public const string SexSorting = "SexSorting";
            public const string Paddock = "Paddock";
            public const string PaddockSorting = "PaddockSorting";
            public const string ScannerAddress = "ScannerAddress";
            public const string WorkProfileShowProcedureLinking = "WorkProfileShowProcedureLinking";
            public const string CopyWorksheetMessageToComments = "CopyWorksheetMessageToComments";
            public const string WorksheetCollapsed = "WorksheetCollapsed";
            public const string AllowProcedureLinking = "AllowProcedureLinking";
            public const string ProcedureSchedulingEnabledOverride = "ProcedureSchedulingEnabledOverride";
            public const string InvoiceCollapsed = "InvoiceCollapsed";
            public const string CurrencySymbol = "CurrencySymbol";
            public const string ServeScheduleViewBy = "ServeScheduleViewBy";
            public const string HorseProcedureScreenPreferDiary = "HorseProcedureScreenPreferDiary";
            public const string NoteUserFilter = "NoteUserFilter";
            public const string AgentID = "AgentID";
            public const string BookedByID = "BookedByID";
            public const string OwnerID = "OwnerID";
            public const string HorseID = "HorseID";
            public const string StallionID = "StallionID";
            public const string SeasonFilter = "SeasonFilter";
            public const string AccountManager = "AccountManager";
            public const string ContractPrintedFilter = "ContractPrintedFilter";
            public const string ProcedureTypeFilter = "ProcedureTypeFilter ";
            public const string DateRangeFilter = "DateRangeFilter";
            public const string ShowHorseBranding = "ShowHorseBranding";
        }

        /// <summary>
        /// Each event carries no arguments and is raised after the new value has been written, so a
        /// handler that reads the property sees the update. AllowProcedureLinking and
        /// ProcedureSchedulingEnabledOverride are exceptions, since their getters can still read
        /// false. Handlers run synchronously on the thread doing the assignment.
        /// </summary>
        public event Action BusinessChanged;
        public event Action HorseAgeChanged;
        public event Action HorseAgeSortingChanged;
        public event Action HorseTypeChanged;
        public event Action HorseTypeSortingChanged;
        public event Action StallionChanged;
        public event Action ImminentSalesChanged;
        public event Action ManagingOwnerChanged;
        public event Action MeetingChanged;
        public event Action PinChanged;
        public event Action PractitionerChanged;
        public event Action PropertyChanged;
        public event Action ProperyFilterChanged;
        public event Action SaleChanged;
        public event Action StateChanged;
        public event Action TrainerChanged;
        public event Action CarerChanged;
        public event Action LastDataReloadChanged;
        public event Action LastAskedForReloadChanged;
        public event Action LastLoginChanged;
        public event Action LastAppVersionChanged;
        public event Action LastWebApiUrlChanged;
        public event Action LastVoiceNotesWebApiUrlChanged;
        public event Action BreedChanged;
        public event Action BreedSortingChanged;
        public event Action SexChanged;
        public event Action SexSortingChanged;
        public event Action PaddockChanged;
        public event Action PaddockSortingChanged;
        public event Action ScannerAddressChanged;
        public event Action WorkProfileShowProcedureLinkingChanged;
        public event Action CopyWorksheetMessageToCommentsChanged;
        public event Action AllowProcedureLinkingSettingChanged;
        public event Action ProcedureSchedulingEnabledOverrideSettingChanged;
        public event Action WorksheetCollapsedChanged;
        public event Action InvoiceCollapsedChanged;
        public event Action CurrencySymbolChanged;
        public event Action ServeScheduleViewByChanged;
        public event Action HorseProcedureScreenPreferDiaryChanged;
        public event Action NoteUserFilterChanged;
        public event Action AgentIDChanged;
        public event Action BookedByIDChanged;
        public event Action OwnerIDChanged;
        public event Action HorseIDChanged;
        public event Action StallionIDChanged;
        public event Action SeasonFilterChanged;
        public event Action AccountManagerChanged;
        public event Action ContractPrintedFilterChanged;
        public event Action ProcedureTypeFilterChanged;
        public event Action DateRangeFilterChanged;
        public event Action ShowHorseBrandingChanged;

        /// <summary>
        /// All reads and writes go through this store; apart from the three cached IDs below, this
        /// class holds no setting values itself.
        /// </summary>
        readonly ISettingsReaderWriter ReaderWriter;

        /// <summary>
        /// The reader-writer is kept as given, with no null check, so a null one makes the first
        /// property access throw NullReferenceException.
        /// </summary>
        public AldeTroSettings(ISettingsReaderWriter readerWriter)
        {
            ReaderWriter = readerWriter;
        }

        /// <summary>
        /// The integer settings share this pattern: the getter asks the store every time, and with
        /// the Android store a missing key reads as 0. The setter's comparison reads the store once
        /// more, so assigning the current value writes nothing and raises no event.
        /// </summary>
        public int BusinessID
        {
            get { return ReaderWriter.GetInt(Keys.BusinessID); }
            set
            {
                if (value != BusinessID)
                {
                    ReaderWriter.SetInt(Keys.BusinessID, value);
                    BusinessChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// String settings compare with string.Equals, an ordinal, case-sensitive check in which
        /// null and empty differ. For example, assigning an empty string over a missing entry (read
        /// as null) is stored and raises HorseAgeChanged.
        /// </summary>
        public string HorseAge
        {
            get { return ReaderWriter.GetString(Keys.HorseAge); }
            set
            {
                if (!string.Equals(value, HorseAge))
                {
                    ReaderWriter.SetString(Keys.HorseAge, value);
                    HorseAgeChanged?.Invoke();
                }
            }
        }
        public string HorseAgeSorting
        {
            get { return ReaderWriter.GetString(Keys.HorseAgeSorting); }
            set
            {
                if (!string.Equals(value, HorseAgeSorting))
                {
                    ReaderWriter.SetString(Keys.HorseAgeSorting, value);
                    HorseAgeSortingChanged?.Invoke();
                }
            }
        }
        public string Stallion
        {
            get { return ReaderWriter.GetString(Keys.Stallion); }
            set
            {
                if (!string.Equals(value, Stallion))
                {
                    ReaderWriter.SetString(Keys.Stallion, value);
                    StallionChanged?.Invoke();
                }
            }
        }
        public string HorseType
        {
            get { return ReaderWriter.GetString(Keys.HorseType); }
            set
            {
                if (!string.Equals(value, HorseType))
                {
                    ReaderWriter.SetString(Keys.HorseType, value);
                    HorseTypeChanged?.Invoke();
                }
            }
        }
        public string HorseTypeSorting
        {
            get { return ReaderWriter.GetString(Keys.HorseTypeSorting); }
            set
            {
                if (!string.Equals(value, HorseTypeSorting))
                {
                    ReaderWriter.SetString(Keys.HorseTypeSorting, value);
                    HorseTypeSortingChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// Boolean settings follow the same compare-then-write pattern; with the Android store a
        /// missing key reads as false.
        /// </summary>
        public bool ImminentSales
        {
            get { return ReaderWriter.GetBoolean(Keys.ImminentSales); }
            set
            {
                if (value != ImminentSales)
                {
                    ReaderWriter.SetBoolean(Keys.ImminentSales, value);
                    ImminentSalesChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// The stored text is parsed on every read, so a missing entry gives DateTime.MinValue,
        /// which Reset also writes to mean no date.
        /// </summary>
        public DateTime LastDataReload
        {
            get { return DateFormatting.StringToDate(ReaderWriter.GetString(Keys.LastDataReload)); }
            set
            {
                // The comparison is against the re-parsed stored value, which has whole-second
                // precision.
                if (value != LastDataReload)
                {
                    // MinValue becomes null here, so assigning MinValue stores null rather than a
                    // formatted date.
                    string dateString = DateFormatting.DateToString(value);
                    ReaderWriter.SetString(Keys.LastDataReload, dateString);
                    LastDataReloadChanged?.Invoke();
                }
            }
        }
        public DateTime LastAskedForReload
        {
            get { return DateFormatting.StringToDate(ReaderWriter.GetString(Keys.LastAskedForReload)); }
            set
            {
                if (value != LastAskedForReload)
                {
                    string dateString = DateFormatting.DateToString(value);
                    ReaderWriter.SetString(Keys.LastAskedForReload, dateString);
                    LastAskedForReloadChanged?.Invoke();
                }
            }
        }
        public int ManagingOwnerID
        {
            get { return ReaderWriter.GetInt(Keys.ManagingOwnerID); }
            set
            {
                if (value != ManagingOwnerID)
                {
                    ReaderWriter.SetInt(Keys.ManagingOwnerID, value);
                    ManagingOwnerChanged?.Invoke();
                }
            }
        }
        public int MeetingID
        {
            get { return ReaderWriter.GetInt(Keys.MeetingID); }
            set
            {
                if (value != MeetingID)
                {
                    ReaderWriter.SetInt(Keys.MeetingID, value);
                    MeetingChanged?.Invoke();
                }
            }
        }
        public string Pin
        {
            get { return ReaderWriter.GetString(Keys.Pin); }
            set
            {
                // Here, and in the other string settings that use !=, the operator does the same
                // ordinal, null-sensitive comparison as string.Equals.
                if (value != Pin)
                {
                    ReaderWriter.SetString(Keys.Pin, value);
                    PinChanged?.Invoke();
                }
            }
        }
        public int PractitionerID
        {
            get { return ReaderWriter.GetInt(Keys.PracitionerID); }
            set
            {
                if (value != PractitionerID)
                {
                    ReaderWriter.SetInt(Keys.PracitionerID, value);
                    PractitionerChanged?.Invoke();
                }
            }
        }
        public int PropertyFilterID
        {
            get { return ReaderWriter.GetInt(Keys.PropertyFilterID); }
            set
            {
                if (value != PropertyFilterID)
                {
                    ReaderWriter.SetInt(Keys.PropertyFilterID, value);
                    ProperyFilterChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Cached copy of the stored PropertyID, where -1 means not yet loaded. After the first
        /// get, reads come from this field and no longer consult the store. A change made to the
        /// same key through another settings instance, or directly through the reader-writer, is
        /// not seen here.
        /// </summary>
        private int _propertyID = -1;
        public int PropertyID
        {
            get {
                // If the stored value is itself -1, the cache never looks loaded and every get
                // reads the store again.
                if(_propertyID == -1)
                {
                    _propertyID = ReaderWriter.GetInt(Keys.PropertyID);
                }
                return _propertyID;
            }
            set
            {
                // The setter compares with the field, not the getter. Before the first read the
                // field is -1, so assigning the value already stored still writes it and raises
                // PropertyChanged. Assigning -1 at that point matches the marker and does nothing.
                if (value != _propertyID)
                {
                    _propertyID = value;
                    ReaderWriter.SetInt(Keys.PropertyID, value);
                    PropertyChanged?.Invoke();
                }
            }
        }
        public int SaleID
        {
            get { return ReaderWriter.GetInt(Keys.SaleID); }
            set
            {
                if (value != SaleID)
                {
                    ReaderWriter.SetInt(Keys.SaleID, value);
                    SaleChanged?.Invoke();
                }
            }
        }
        public string State
        {
            get { return ReaderWriter.GetString(Keys.State); }
            set
            {
                if (value != State)
                {
                    ReaderWriter.SetString(Keys.State, value);
                    StateChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Cached the same way as PropertyID, with -1 as the not-loaded marker and the same setter
        /// behaviour before the first read.
        /// </summary>
        private int _trainerID = -1;
        public int TrainerID
        {
            get {
                if (_trainerID == -1)
                {
                    _trainerID = ReaderWriter.GetInt(Keys.TrainerID);
                }

                return _trainerID;
            }
            set
            {
                if (value != _trainerID)
                {
                    _trainerID = value;
                    ReaderWriter.SetInt(Keys.TrainerID, value);
                    TrainerChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Same cache scheme as PropertyID and TrainerID.
        /// </summary>
        private int _carerID = -1;
        public int CarerID
        {
            get
            {
                if (_carerID == -1)
                {
                    _carerID = ReaderWriter.GetInt(Keys.CarerID);
                }

                return _carerID;
            }
            set
            {
                if (value != _carerID)
                {
                    _carerID = value;
                    ReaderWriter.SetInt(Keys.CarerID, value);
                    CarerChanged?.Invoke();
                }
            }
        }

        public string LastLogin
        {
            get { return ReaderWriter.GetString(Keys.LastLogin); }
            set
            {
                if (value != LastLogin)
                {
                    ReaderWriter.SetString(Keys.LastLogin, value);
                    LastLoginChanged?.Invoke();
                }
            }
        }
        public string LastAppVersion
        {
            get { return ReaderWriter.GetString(Keys.LastAppVersion); }
            set
            {
                if (value != LastAppVersion)
                {
                    ReaderWriter.SetString(Keys.LastAppVersion, value);
                    LastAppVersionChanged?.Invoke();
                }
            }
        }
        public string LastWebApiUrl
        {
            get { return ReaderWriter.GetString(Keys.LastWebApiUrl); }
            set
            {
                if (value != LastWebApiUrl)
                {
                    ReaderWriter.SetString(Keys.LastWebApiUrl, value);
                    LastWebApiUrlChanged?.Invoke();
                }
            }
        }
        public string LastVoiceNotesWebApiUrl
        {
            get { return ReaderWriter.GetString(Keys.LastVoiceNotesWebApiUrl); }
            set
            {
                if (value != LastVoiceNotesWebApiUrl)
                {
                    ReaderWriter.SetString(Keys.LastVoiceNotesWebApiUrl, value);
                    LastVoiceNotesWebApiUrlChanged?.Invoke();
                }
            }
        }
        public string Breed
        {
            get { return ReaderWriter.GetString(Keys.Breed); }
            set
            {
                if (!string.Equals(value, Breed))
                {
                    ReaderWriter.SetString(Keys.Breed, value);
                    BreedChanged?.Invoke();
                }
            }
        }
        public string BreedSorting
        {
            get { return ReaderWriter.GetString(Keys.BreedSorting); }
            set
            {
                if (!string.Equals(value, BreedSorting))
                {
                    ReaderWriter.SetString(Keys.BreedSorting, value);
                    BreedSortingChanged?.Invoke();
                }
            }
        }
        public string Sex
        {
            get { return ReaderWriter.GetString(Keys.Sex); }
            set
            {
                if (!string.Equals(value, Sex))
                {
                    ReaderWriter.SetString(Keys.Sex, value);
                    SexChanged?.Invoke();
                }
            }
        }
        public string SexSorting
        {
            get { return ReaderWriter.GetString(Keys.SexSorting); }
            set
            {
                if (!string.Equals(value, SexSorting))
                {
                    ReaderWriter.SetString(Keys.SexSorting, value);
                    SexSortingChanged?.Invoke();
                }
            }
        }
        public string Paddock
        {
            get { return ReaderWriter.GetString(Keys.Paddock); }
            set
            {
                if (!string.Equals(value, Paddock))
                {
                    ReaderWriter.SetString(Keys.Paddock, value);
                    PaddockChanged?.Invoke();
                }
            }
        }
        public string PaddockSorting
        {
            get { return ReaderWriter.GetString(Keys.PaddockSorting); }
            set
            {
                if (!string.Equals(value, PaddockSorting))
                {
                    ReaderWriter.SetString(Keys.PaddockSorting, value);
                    PaddockSortingChanged?.Invoke();
                }
            }
        }
        public string ScannerAddress
        {
            get { return ReaderWriter.GetString(Keys.ScannerAddress); }
            set
            {
                if (!string.Equals(value, ScannerAddress))
                {
                    ReaderWriter.SetString(Keys.ScannerAddress, value);
                    ScannerAddressChanged?.Invoke();
                }
            }
        }
        public bool WorkProfileShowProcedureLinking
        {
            get { return ReaderWriter.GetBoolean(Keys.WorkProfileShowProcedureLinking); }
            set
            {
                if (value != WorkProfileShowProcedureLinking)
                {
                    ReaderWriter.SetBoolean(Keys.WorkProfileShowProcedureLinking, value);
                    WorkProfileShowProcedureLinkingChanged?.Invoke();
                }
            }
        }
        public bool CopyWorksheetMessageToComments
        {
            get { return ReaderWriter.GetBoolean(Keys.CopyWorksheetMessageToComments); }
            set
            {
                if (value != CopyWorksheetMessageToComments)
                {
                    ReaderWriter.SetBoolean(Keys.CopyWorksheetMessageToComments, value);
                    CopyWorksheetMessageToCommentsChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// Reads false whenever App.Config reports procedure scheduling enabled, whatever is
        /// stored. When App.Config is null, the null-conditional comparison is not true and the
        /// stored value is returned.
        /// </summary>
        public bool AllowProcedureLinking
        {
            get
            {
                if (App.Config?.ProcedureSchedulingEnabled == true)
                {
                    return false;
                }
                return ReaderWriter.GetBoolean(Keys.AllowProcedureLinking);
            }
            set
            {
                // The comparison uses the gated getter. While scheduling is enabled, assigning
                // false is skipped. Assigning true is stored and raises the event on every
                // assignment, even though reads keep returning false.
                if (value != AllowProcedureLinking)
                {
                    ReaderWriter.SetBoolean(Keys.AllowProcedureLinking, value);
                    AllowProcedureLinkingSettingChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// Gated by the same App.Config flag as AllowProcedureLinking, with the same setter
        /// behaviour while that flag is on.
        /// </summary>
        public bool ProcedureSchedulingEnabledOverride
        {
            get
            {
                if (App.Config?.ProcedureSchedulingEnabled == true)
                {
                    return false;
                }
                return ReaderWriter.GetBoolean(Keys.ProcedureSchedulingEnabledOverride);
            }
            set
            {
                if (value != ProcedureSchedulingEnabledOverride)
                {
                    ReaderWriter.SetBoolean(Keys.ProcedureSchedulingEnabledOverride, value);
                    ProcedureSchedulingEnabledOverrideSettingChanged?.Invoke();
                }
            }
        }
        public bool WorksheetCollapsed
        {
            get { return ReaderWriter.GetBoolean(Keys.WorksheetCollapsed); }
            set
            {
                if (value != WorksheetCollapsed)
                {
                    ReaderWriter.SetBoolean(Keys.WorksheetCollapsed, value);
                    WorksheetCollapsedChanged?.Invoke();
                }
            }
        }
        public bool InvoiceCollapsed
        {
            get { return ReaderWriter.GetBoolean(Keys.InvoiceCollapsed); }
            set
            {
                if (value != InvoiceCollapsed)
                {
                    ReaderWriter.SetBoolean(Keys.InvoiceCollapsed, value);
                    InvoiceCollapsedChanged?.Invoke();
                }
            }
        }
        public string CurrencySymbol
        {
            get { return ReaderWriter.GetString(Keys.CurrencySymbol); }
            set
            {
                if (!string.Equals(value, CurrencySymbol))
                {
                    ReaderWriter.SetString(Keys.CurrencySymbol, value);
                    CurrencySymbolChanged?.Invoke();
                }
            }
        }
        public int ServeScheduleViewBy
        {
            get { return ReaderWriter.GetInt(Keys.ServeScheduleViewBy); }
            set
            {
                if (value != ServeScheduleViewBy)
                {
                    ReaderWriter.SetInt(Keys.ServeScheduleViewBy, value);
                    ServeScheduleViewByChanged?.Invoke();
                }
            }
        }
        #region Horse Procedure Screen
        public bool HorseProcedureScreenPreferDiary
        {
            get { return ReaderWriter.GetBoolean(Keys.HorseProcedureScreenPreferDiary); }
            set
            {
                if (value != HorseProcedureScreenPreferDiary)
                {
                    ReaderWriter.SetBoolean(Keys.HorseProcedureScreenPreferDiary, value);
                    HorseProcedureScreenPreferDiaryChanged?.Invoke();
                }
            }
        }
        #endregion
        #region Note List
        /// <summary>
        /// Compared with != like Pin, so replacing null with an empty filter string still counts as
        /// a change and raises NoteUserFilterChanged.
        /// </summary>
        public string NoteUserFilter
        {
            get { return ReaderWriter.GetString(Keys.NoteUserFilter); }
            set
            {
                if (value != NoteUserFilter)
                {
                    ReaderWriter.SetString(Keys.NoteUserFilter, value);
                    NoteUserFilterChanged?.Invoke();
                }
            }
        }
        #endregion
        #region Booking Filter
        /// <summary>
        /// The booking filter IDs read 0 when unset, and ResetBookingFilter assigns 0 to clear
        /// them.
        /// </summary>
        public int AgentID
        {
            get { return ReaderWriter.GetInt(Keys.AgentID); }
            set
            {
                if (value != AgentID)
                {
                    ReaderWriter.SetInt(Keys.AgentID, value);
                    AgentIDChanged?.Invoke();
                }
            }
        }
        public int BookedByID
        {
            get { return ReaderWriter.GetInt(Keys.BookedByID); }
            set
            {
                if (value != BookedByID)
                {
                    ReaderWriter.SetInt(Keys.BookedByID, value);
                    BookedByIDChanged?.Invoke();
                }
            }
        }
        public int OwnerID
        {
            get { return ReaderWriter.GetInt(Keys.OwnerID); }
            set
            {
                if (value != OwnerID)
                {
                    ReaderWriter.SetInt(Keys.OwnerID, value);
                    OwnerIDChanged?.Invoke();
                }
            }
        }
        public int HorseID
        {
            get { return ReaderWriter.GetInt(Keys.HorseID); }
            set
            {
                if (value != HorseID)
                {
                    ReaderWriter.SetInt(Keys.HorseID, value);
                    HorseIDChanged?.Invoke();
                }
            }
        }
        public int StallionID
        {
            get { return ReaderWriter.GetInt(Keys.StallionID); }
            set
            {
                if (value != StallionID)
                {
                    ReaderWriter.SetInt(Keys.StallionID, value);
                    StallionIDChanged?.Invoke();
                }
            }
        }
        public int SeasonFilter
        {
            get { return ReaderWriter.GetInt(Keys.SeasonFilter); }
            set
            {
                if (value != SeasonFilter)
                {
                    ReaderWriter.SetInt(Keys.SeasonFilter, value);
                    SeasonFilterChanged?.Invoke();
                }
            }
        }
        public string AccountManager
        {
            get { return ReaderWriter.GetString(Keys.AccountManager); }
            set
            {
                if (value != AccountManager)
                {
                    ReaderWriter.SetString(Keys.AccountManager, value);
                    AccountManagerChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// Reset does not clear this setting; only ResetBookingFilter sets it back to 0.
        /// </summary>
        public int ContractPrintedFilter
        {
            get { return ReaderWriter.GetInt(Keys.ContractPrintedFilter); }
            set
            {
                if (value != ContractPrintedFilter)
                {
                    ReaderWriter.SetInt(Keys.ContractPrintedFilter, value);
                    ContractPrintedFilterChanged?.Invoke();
                }
            }
        }
        #endregion
        #region Procedures Filter
        /// <summary>
        /// Reset and ResetProcedureTypes both clear this to null; the event fires only if a
        /// non-null value was stored.
        /// </summary>
        public string ProcedureTypeFilter
        {
            get { return ReaderWriter.GetString(Keys.ProcedureTypeFilter); }
            set
            {
                if (value != ProcedureTypeFilter)
                {
                    ReaderWriter.SetString(Keys.ProcedureTypeFilter, value);
                    ProcedureTypeFilterChanged?.Invoke();
                }
            }
        }
        #endregion
        #region Scan
        /// <summary>
        /// Stored as one string: the formatted start, the separator, then the formatted end. An
        /// unset bound is written as an empty part, because DateToString returns null for MinValue
        /// and concatenating null adds nothing.
        /// </summary>
        public (DateTime StartDate, DateTime EndDate) DateRangeFilter
        {
            get
            {
                // Defaults when nothing is stored. MinValue.Date equals MinValue, and
                // MaxValue.Date is the last representable day at midnight, so the default range
                // spans every date.
                DateTime startDate = DateTime.MinValue.Date;
                DateTime endDate = DateTime.MaxValue.Date;
                string rangeString = ReaderWriter.GetString(Keys.DateRangeFilter);
                if (string.IsNullOrWhiteSpace(rangeString))
                {
                    return (startDate, endDate);
                }

                // Split always returns at least one element. When the separator is absent,
                // split[0] holds the whole text and the end keeps its MaxValue.Date default.
                var split = rangeString.Split(RANGE_SEPARATOR, System.StringSplitOptions.None);
                if (split.Length > 0)
                {
                    // An empty start part parses to MinValue.
                    startDate = DateFormatting.StringToDate(split[0]);
                }

                if (split.Length > 1)
                {
                    // An empty end part, written when EndDate was MinValue, parses to MinValue
                    // rather than to the MaxValue.Date default.
                    endDate = DateFormatting.StringToDate(split[1]);
                }
                return (startDate, endDate);
            }
            set
            {
                // Worked case: the Reset value (MinValue.Date, MaxValue.Date) formats the start as
                // null, giving an empty first part, then the separator and the formatted end. Read
                // back, the empty part yields MinValue and the end parses to MaxValue.Date, so the
                // pair round-trips.
                var rangeString = DateFormatting.DateToString(value.StartDate) + RANGE_SEPARATOR + DateFormatting.DateToString(value.EndDate);
                // Compares against the raw stored text rather than the parsed getter, so no
                // parsing happens on assignment; any textual difference counts as a change.
                if (rangeString != ReaderWriter.GetString(Keys.DateRangeFilter))
                {
                    ReaderWriter.SetString(Keys.DateRangeFilter, rangeString);
                    DateRangeFilterChanged?.Invoke();
                }
            }
        }
        #endregion
        #region Brand
        public bool ShowHorseBranding
        {
            get { return ReaderWriter.GetBoolean(Keys.ShowHorseBranding); }
            set 
            {
                if (value != ShowHorseBranding)
                {
                    ReaderWriter.SetBoolean(Keys.ShowHorseBranding, value);
                    ShowHorseBrandingChanged?.Invoke();
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns most settings to empty values by assigning through the setters, so only values
        /// that differ are written. Their events fire one after another in this order, and a
        /// handler running part-way through sees some settings reset and others not. Pin,
        /// LastLogin, LastAppVersion, LastVoiceNotesWebApiUrl, ScannerAddress, CurrencySymbol,
        /// ServeScheduleViewBy, AllowProcedureLinking, ContractPrintedFilter and the sorting
        /// settings other than PaddockSorting are left as stored.
        /// </summary>
        public void Reset()
        {
            Breed = null;
            BusinessID = 0;
            // On a fresh instance with 0 already stored, the cache still holds -1, so this
            // assignment writes 0 again and raises CarerChanged. PropertyID and TrainerID behave
            // the same below.
            CarerID = 0;
            HorseAge = null;
            HorseType = null;
            Stallion = null;
            ImminentSales = false;
            // MinValue is stored as null, which reads back as MinValue.
            LastDataReload = DateTime.MinValue;
            LastAskedForReload = DateTime.MinValue;
            LastWebApiUrl = null;
            ManagingOwnerID = 0;
            MeetingID = 0;
            Paddock = null;
            PractitionerID = 0;
            PropertyID = 0;
            PropertyFilterID = 0;
            SaleID = 0;
            Sex = null;
            State = null;
            TrainerID = 0;
            WorkProfileShowProcedureLinking = false;
            CopyWorksheetMessageToComments = false;
            InvoiceCollapsed = false;
            WorksheetCollapsed = false;
            PaddockSorting = null;
            HorseProcedureScreenPreferDiary = false;
            NoteUserFilter = null;

            AgentID = 0;
            BookedByID = 0;
            OwnerID = 0;
            HorseID = 0;
            StallionID = 0;
            SeasonFilter = 0;
            AccountManager = null;
            ProcedureTypeFilter = null;
            // Writes the same default the getter returns for an empty entry, so either way the
            // getter returns the full range after Reset.
            DateRangeFilter = (DateTime.MinValue.Date, DateTime.MaxValue.Date);
            // While App.Config enables procedure scheduling, the getter already reads false, so
            // this assignment writes nothing and the stored value is left unchanged.
            ProcedureSchedulingEnabledOverride = false;
            ShowHorseBranding = false;
        }

        /// <summary>
        /// Clears the horse list filter settings, each through its setter, so events fire only for
        /// values that change.
        /// </summary>
        public void ResetFilter()
        {
            Breed = null;
            HorseAge = null;
            HorseType = null;
            Paddock = null;
            PaddockSorting = null;
            PropertyID = 0;
            Sex = null;
            HorseID = 0;
            TrainerID = 0;
            PractitionerID = 0;
            PropertyFilterID = 0;
            // A static member of HorseFilterBuilder rather than a stored setting; it is set
            // directly and raises none of this class's events.
            HorseFilterBuilder.BroodmaresAndProgeny = false;
        }

        /// <summary>
        /// Clears the booking filter settings. HorseID is not cleared here, though Reset and
        /// ResetFilter both clear it.
        /// </summary>
        public void ResetBookingFilter()
        {
            AgentID = 0;
            BookedByID = 0;
            OwnerID = 0;
            StallionID = 0;
            SeasonFilter = 0;
            AccountManager = null;
            ContractPrintedFilter = 0;
        }

        /// <summary>
        /// Clears only AccountManager, which ResetBookingFilter also clears.
        /// </summary>
        public void ResetPersonFilter()
        {
            AccountManager = null;
        }

        public void ResetProcedureTypes()
        {
            ProcedureTypeFilter = null;
        }
    }
}
