/*
 * Holds one user's configuration as a plain settable object that implements IAldeTroUserSettings.
 * It covers login and identity details, connection and FTP values, screen display switches,
 * feature switches, and allow-list values for barns, ledgers, horse attributes and procedure
 * types. Every member except ServiceProviderID is an auto-property with no checks. Strings and
 * arrays therefore stay null, and numbers stay zero, until they are assigned. ServiceProviderID
 * stores the absolute value of whatever it is given.
 */
using System;
using AldeTro.Composites.Contract;

namespace AldeTro.Composites
{
    public class AldeTroUserSettings : IAldeTroUserSettings
    {
        #region Properties

        // Entities

        public int AldeTroConfigID { get; set; }

        public string Domain { get; set; }

        // Web Service

        public string FtpHost { get; set; }

        /// <summary>
        /// The FTP credentials and the API key are kept as plain strings, with no format or
        /// presence check.
        /// </summary>
        public string FtpUserName { get; set; }

        public string FtpPassword { get; set; }

        public string PedigreeAPIKey { get; set; }

        /// <summary>
        /// Array members such as HorseViewBys stay null until assigned, so readers must allow for
        /// null as well as for an empty array.
        /// </summary>
        public string[] HorseViewBys { get; set; }

        // Local

        public bool IsVet { get; set; }

        /// <summary>
        /// ParmsLocalMin and ParmsLocalMax are set independently, and nothing here keeps Min at or
        /// below Max.
        /// </summary>
        public int ParmsLocalMin { get; set; }

        public int ParmsLocalMax { get; set; }

        // Display

        public bool MainScreenShowProcedures { get; set; }

        /// <summary>
        /// The Display and Features sections hold plain bools that default to false, so every
        /// switch reads as off until set.
        /// </summary>
        public bool MainScreenShowRunners { get; set; }

        public bool MainScreenShowLameness { get; set; }

        public bool DiaryScreenShowCounts { get; set; }

        public bool HorseScreenShowNotes { get; set; }

        public string[] HorseScreenInsuranceItems { get; set; }

        // Features

        public bool MainScreenShowPeople { get; set; }

        public bool ProceduresScreenShowCosts { get; set; }

        public bool ProceduresKeepHorseOnSave { get; set; }

        public bool ProceduresKeepProcedureOnSave { get; set; }

        public bool ProceduresToClientsEnabled { get; set; }

        public bool MainScreenShowWeights { get; set; }

        public bool HasAutoComms { get; set; }

        public bool NoteEntryAllowed { get; set; }

        public bool MainScreenShowNewsFeed { get; set; }

        public bool ProceduresScreenShowTreatments { get; set; }

        public bool HorseScreenSendSMS { get; set; }

        public bool HorseScreenModifyOwnership { get; set; }

        public bool HorseShowPedigree { get; set; }

        public bool HorseScreenShowProcedures { get; set; }

        public bool HorseScreenShowRaceDetails { get; set; }

        public bool HorseScreenShowDocumentsAndPhotos { get; set; }

        public bool MainScreenShowWorkItems { get; set; }

        public bool ProceduresGroupByHorse { get; set; }

        public bool MainScreenShowWorkReport { get; set; }

        public bool ProceduresAllowInvoiceMessageEdit { get; set; }

        public bool ServeScheduleAllowEdit { get; set; }

        public bool ProcedureSchedulingEnabled { get; set; }

        /// <summary>
        /// SignatureID and the other ID ints read 0 when never set.
        /// </summary>
        public int SignatureID { get; set; }

        public bool MainScreenShowWorkMatrix { get; set; }

        public string Country { get; set; }

        public bool CanChangeSaleStatus { get; set; }

        public bool AuctioneerCanModifyWorkItems { get; set; }

        public bool WorkEntryDisableAsyncEntry { get; set; }

        public string[] WorkProfiles { get; set; }

        public bool MicrochipScannerEnabled { get; set; }

        /// <summary>
        /// ImminentSalesFromDays and ImminentSalesToDays are unchecked, so From may exceed To and
        /// either may be negative.
        /// </summary>
        public int ImminentSalesFromDays { get; set; }

        public int ImminentSalesToDays { get; set; }

        public bool HorseScreenShowCareerStats { get; set; }

        public bool MainScreenShowBreedingProcedures { get; set; }

        public bool WorkEntryAllowMultiDate { get; set; }

        public bool VoiceNotesAllowSkipNoteCreation { get; set; }

        public bool WorkEntryShowHorsesNotInTraining { get; set; }

        /// <summary>
        /// Unlike the array-typed Allowed members that follow, procedure type IDs are held in a
        /// single string whose format is not defined here.
        /// </summary>
        public string AllowedProcedureTypeIDs { get; set; }

        public int[] AllowedBarnIDs { get; set; }

        public string[] AllowedHorseAges { get; set; }

        public string[] AllowedHorseTypes { get; set; }

        public string[] AllowedHorseSexes { get; set; }

        public string[] AllowedHorseBreeds { get; set; }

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

        // Login

        public string DatabaseName { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// Backing field that is written only by the ServiceProviderID setter, so it starts at 0
        /// and never holds a negative value.
        /// </summary>
        private int _serviceProviderID;

        public int ServiceProviderID
        {
            get { return _serviceProviderID; }
            // Stores the magnitude, so setting -42 stores 42. Math.Abs throws OverflowException
            // for Int32.MinValue, because its magnitude does not fit in an int, and the field then
            // keeps its old value.
            set { this._serviceProviderID = Math.Abs(value); }
        }

        public bool MobileServeScheduleShowAllMares { get; set; }

        public bool AllowServerSelect { get; set; }

        public bool ServeScheduleRequireConfirmation { get; set; }

        public string UserID { get; set; }

        public string Password { get; set; }

        public string Surname { get; set; }

        public string GivenName { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Nullable, so null marks an unset value that is distinct from 0.
        /// </summary>
        public int? PremierPersonID { get; set; }

        public bool MultiAttachmentsSupported { get; set; }

        public bool NoteRegistrySupported { get; set; }

        public bool ProceduresPaddockRequired { get; set; }

        public bool HorseLedgerFiltering { get; set; }

        public bool ProcedureLedgerFiltering { get; set; }

        /// <summary>
        /// An int array that is null until assigned, like AllowedBarnIDs.
        /// </summary>
        public int[] AllowedLedgers { get; set; }

        #endregion
    }
}
