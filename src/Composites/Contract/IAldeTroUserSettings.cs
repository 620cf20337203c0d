/*
 * Describes a user's settings as one flat set of read-write properties: account identity and
 * credentials, server, database and FTP connection details, integer IDs, many Boolean switches
 * named after the screen or feature they govern, and allow-lists of ledgers, barns and horse
 * attributes. Every member has both a getter and a setter, and the interface declares no
 * validation, so keeping the values consistent with one another is left to implementations and
 * callers.
 */
using System;

namespace AldeTro.Composites.Contract
{

	public interface IAldeTroUserSettings
	{

		Int32 AldeTroConfigID { get; set; }
		String Domain { get; set; }
		/// <summary>
		/// FTP host, user name and password are kept as three separate plain strings.
		/// </summary>
		String FtpHost { get; set; }
		String FtpUserName { get; set; }
		String FtpPassword { get; set; }
		/// <summary>
		/// Nothing in this contract rules out null or empty arrays, so code that reads any array
		/// setting here has to handle both.
		/// </summary>
		String[] HorseViewBys { get; set; }
		Boolean IsVet { get; set; }
		/// <summary>
		/// ParmsLocalMin and ParmsLocalMax are separate integers, and nothing here enforces that
		/// one is not greater than the other.
		/// </summary>
		Int32 ParmsLocalMin { get; set; }
		Int32 ParmsLocalMax { get; set; }

		/// <summary>
		/// Boolean switches follow, each named after the screen or feature it governs, such as
		/// MainScreen, HorseScreen, Procedures or WorkEntry; their order in the list carries no
		/// meaning.
		/// </summary>
		Boolean MainScreenShowProcedures { get; set; }
		Boolean MainScreenShowRunners { get; set; }
		Boolean MainScreenShowLameness { get; set; }
		Boolean DiaryScreenShowCounts { get; set; }
		Boolean HorseScreenShowNotes { get; set; }
		String[] HorseScreenInsuranceItems { get; set; }
		Boolean MainScreenShowPeople { get; set; }
		Boolean ProceduresScreenShowCosts { get; set; }
		Boolean ProceduresKeepHorseOnSave { get; set; }
		Boolean ProceduresAllowInvoiceMessageEdit { get; set; }
		Boolean ServeScheduleAllowEdit { get; set; }
		Boolean ProceduresKeepProcedureOnSave { get; set; }
		Boolean ProceduresToClientsEnabled { get; set; }
		Boolean MainScreenShowWeights { get; set; }
		Boolean HasAutoComms { get; set; }
		Boolean NoteEntryAllowed { get; set; }
		Boolean MainScreenShowNewsFeed { get; set; }
		Boolean ProceduresScreenShowTreatments { get; set; }
		Boolean HorseScreenSendSMS { get; set; }
		Boolean HorseScreenModifyOwnership { get; set; }
		Boolean HorseScreenShowProcedures { get; set; }
		Boolean HorseScreenShowRaceDetails { get; set; }
		Boolean HorseScreenShowDocumentsAndPhotos { get; set; }
		Boolean MainScreenShowWorkItems { get; set; }
		Boolean ProceduresGroupByHorse { get; set; }
		Boolean MainScreenShowWorkReport { get; set; }
		Boolean ProcedureSchedulingEnabled { get; set; }
		Int32 SignatureID { get; set; }
		Boolean MainScreenShowWorkMatrix { get; set; }
		String Country { get; set; }
		Boolean CanChangeSaleStatus { get; set; }
		Boolean AuctioneerCanModifyWorkItems { get; set; }
		Boolean WorkEntryDisableAsyncEntry { get; set; }
		String[] WorkProfiles { get; set; }
		Boolean MicrochipScannerEnabled { get; set; }
		Boolean HorseScreenShowCareerStats { get; set; }
		Boolean MainScreenShowBreedingProcedures { get; set; }
		Boolean WorkEntryAllowMultiDate { get; set; }
		Boolean VoiceNotesAllowSkipNoteCreation { get; set; }
		Boolean WorkEntryShowHorsesNotInTraining { get; set; }
		/// <summary>
		/// Unlike AllowedLedgers and AllowedBarnIDs, which are Int32 arrays, allowed procedure type
		/// IDs are held in a single string whose format this interface does not define.
		/// </summary>
		String AllowedProcedureTypeIDs { get; set; }
		Int32 PractitionerID { get; set; }
		Int32 PropertyID { get; set; }
		Boolean PersonScreenShowNotes { get; set; }
		Boolean HorseScreenShowSaleInfo { get; set; }
		Boolean HorseScreenShowSchemes { get; set; }
		Boolean PersonScreenShowBookings { get; set; }
		Boolean PersonScreenShowBillingNotes { get; set; }
		Boolean MainScreenShowBookings { get; set; }
		Boolean ServeScheduleMarkCompletedOnly { get; set; }
		Boolean ProcedureEntryHideLocationStatus { get; set; }
		Boolean MainScreenShowDiary { get; set; }
		Boolean MainScreenShowSchedule { get; set; }
		Boolean MainScreenShowVetList { get; set; }
		Boolean MainScreenShowMareFoaled { get; set; }
		Boolean MainScreenShowMareScans { get; set; }
		Boolean MainScreenShowPregnancyScan { get; set; }
		String DatabaseName { get; set; }
		String ServerName { get; set; }
		Int32 ServiceProviderID { get; set; }
		Boolean MobileServeScheduleShowAllMares { get; set; }
		Boolean ServeScheduleRequireConfirmation { get; set; }

		/// <summary>
		/// Gets or sets the user ID.
		/// </summary>
		/// <value>The user ID.</value>
		String UserID { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		String Password { get; set; }

		/// <summary>
		/// Gets or sets the surname.
		/// </summary>
		/// <value>The surname.</value>
		String Surname { get; set; }

		/// <summary>
		/// Gets or sets the given name.
		/// </summary>
		/// <value>The given name.</value>
		String GivenName { get; set; }

		/// <summary>
		/// Gets or sets the e-mail.
		/// </summary>
		/// <value>The e-mail.</value>
		String Email { get; set; }

		/// <summary>
		/// This is the only nullable ID in the contract, so it alone can be left unset; check
		/// HasValue before reading Value.
		/// </summary>
		Int32? PremierPersonID { get; set; }
		Boolean MultiAttachmentsSupported { get; set; }
		Boolean NoteRegistrySupported { get; set; }
		Boolean ProceduresPaddockRequired { get; set; }
		Boolean HorseLedgerFiltering { get; set; }
		Boolean ProcedureLedgerFiltering { get; set; }
		/// <summary>
		/// Allow-lists: ledgers and barns by Int32 ID, then horse breeds, sexes, ages and types by
		/// string.
		/// </summary>
		Int32[] AllowedLedgers { get; set; }
		Int32[] AllowedBarnIDs { get; set; }
		String[] AllowedHorseBreeds { get; set; }
		String[] AllowedHorseSexes { get; set; }
		String[] AllowedHorseAges { get; set; }
		String[] AllowedHorseTypes { get; set; }
		Boolean AllowServerSelect { get; set; }

	}

}
