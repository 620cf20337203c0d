/*
 * Wraps the remote data service as a set of typed calls. Each public method builds a fresh JSON
 * client aimed at ServiceUrl plus an endpoint path, sends one GET or POST, and returns the decoded
 * result. No call spells out its own endpoint. Instead, the calling method's name is captured with
 * CallerMemberName and looked up on IAldeTroDataApi. The path before '?' in that method's
 * WebInvokeAttribute UriTemplate is then kept in a static, lock-guarded cache. Read calls send
 * credentials and client version as the u, p and v query parameters and add their own filters.
 * Write calls post an anonymous object whose member names become the JSON keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Talroto.Net;
using Talroto.Text;
using AldeTro.Api.Client.JsonConverters;
using AldeTro.Composites;
using AldeTro.Entities;
using AldeTro.Sync;
using Newtonsoft.Json;

namespace AldeTro.Api.Client
{
	/// <summary>
	/// Implements IAldeTroDataApi over HTTP with JSON. An instance holds only the base URL and a
	/// version string, and no connection or session survives between calls, because each method
	/// creates and discards its own JsonClient. Each public method's name is used to find its
	/// endpoint. Renaming a method therefore changes its URL unless IAldeTroDataApi is renamed to
	/// match. The name must also identify exactly one interface method.
	/// </summary>
	public class AldeTroJsonApiClient : IAldeTroDataApi
	{
		#region Fields

		/// <summary>
		/// Backing store for ServiceUrl. Assignments through the property always leave it ending in
		/// '/'.
		/// </summary>
		string serviceUrl;

		#endregion

		#region Properties

		/// <summary>
		/// Value for the 'v' parameter for all API calls, which tells the server what version of the client is calling it.
		/// </summary>
		public string ClientVersion { get; }

		/// <summary>
		/// The base URL for the service, NOT including the name of the method itself.
		/// Includes trailing slash.
		/// </summary>
		public string ServiceUrl
		{
			get { return serviceUrl; }
			set
			{
				// Appends one slash only when it is missing, so a base such as 'host/api' becomes
				// 'host/api/' and 'host/api/' stays as it is. Null is not checked here; EndsWith
				// is called on the value directly.
				if (!value.EndsWith("/"))
					value += "/";
				serviceUrl = value;
			}
		}

		#endregion

		#region Lifecycle

		/// <param name="serviceUrl">The full base URL of the WCF service.</param>
		/// <param name="clientVersion">Value for the 'v' parameter for all API calls, which tells the server what version of the client is calling it.</param>
		public AldeTroJsonApiClient(string serviceUrl, string clientVersion)
		{
			// Both arguments are required up front. A null or empty value for either throws
			// ArgumentException before any property is set, so construction fails instead of
			// producing a client with no base URL or version.
			if (string.IsNullOrEmpty(serviceUrl))
				throw new ArgumentException("ServiceUrl cannot be null or empty.");
			if (string.IsNullOrEmpty(clientVersion))
				throw new ArgumentException("ClientVersion cannot be null or empty.");

			// Normalises the trailing slash on the local argument. The ServiceUrl setter repeats
			// the same check, so later assignments through the property keep the same form.
			if (!serviceUrl.EndsWith("/"))
				serviceUrl += "/";

			ServiceUrl = serviceUrl;
			// Kept for callers to read. The API methods below each send the clientVersion argument
			// of their own call as 'v', not this property.
			ClientVersion = clientVersion;
		}

		#endregion


		#region Essential Methods

		/// <summary>
		/// Shows the read pattern every GET here follows. StandardJsonClientForCurrentMethod
		/// receives the name 'GetAccountManagerClients' from the compiler, resolves its endpoint
		/// and sets u, p and v. Get then decodes the response as the requested array type.
		/// </summary>
		public AccountManagerClient[] GetAccountManagerClients(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AccountManagerClient[]>();
		}


		#region AldeTroLegacy: GetAddresses
		/// <summary>
		/// saleID goes under the literal query key 'saleID'. Query keys in this file are fixed
		/// strings, so renaming a C# parameter does not change what is sent, and nothing here
		/// checks the keys against the service.
		/// </summary>
		public Address[] GetAddresses(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<Address[]>();
		}
		#endregion AldeTroLegacy: GetAddresses


		#region AldeTroLegacy: GetAdHocReports
		/// <summary>
		/// This and the following ad hoc report reads take no filter beyond the credentials. They
		/// differ only in the endpoint resolved from each method name and in the array type
		/// decoded.
		/// </summary>
		public AdHocReport[] GetAdHocReports(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocReport[]>();
		}
		#endregion AldeTroLegacy: GetAdHocReports


		#region AldeTroLegacy: GetAdHocReportFields
		public AdHocReportField[] GetAdHocReportFields(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocReportField[]>();
		}
		#endregion AldeTroLegacy: GetAdHocReportFields


		#region AldeTroLegacy: GetAdHocReportParameters
		public AdHocReportParameter[] GetAdHocReportParameters(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocReportParameter[]>();
		}
		#endregion AldeTroLegacy: GetAdHocReportParameters


		#region AldeTroLegacy: GetAdHocReportParameterValues
		/// <summary>
		/// The values are fetched as one flat array for every parameter at once; no report or
		/// parameter id is sent in the query.
		/// </summary>
		public AdHocReportParameterValue[] GetAdHocReportParameterValues(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocReportParameterValue[]>();
		}
		#endregion AldeTroLegacy: GetAdHocReportParameterValues


		#region AldeTroLegacy: GetAdHocReportPermissions
		public AdHocReportPermission[] GetAdHocReportPermissions(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocReportPermission[]>();
		}
		#endregion AldeTroLegacy: GetAdHocReportPermissions


		#region AldeTroLegacy: GetAdHocReportViews
		public AdHocReportView[] GetAdHocReportViews(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocReportView[]>();
		}
		#endregion AldeTroLegacy: GetAdHocReportViews
	

		#region AldeTroLegacy: GetAdHocValueList
		/// <summary>
		/// Despite the singular name, this returns an array. The values inside a list come from
		/// GetAdHocValueListValues, which posts the chosen list back.
		/// </summary>
		public AdHocValueList[] GetAdHocValueList(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AdHocValueList[]>();
		}
		#endregion AldeTroLegacy: GetAdHocValueList

	
		#region AldeTroLegacy: GetAtTheRacesLinkForNominationID
		/// <summary>
		/// Argument order differs from the saleID reads above: nominationId comes before
		/// clientVersion here. Callers using positional arguments must follow each signature rather
		/// than assume a common layout. The body is decoded as a single JSON string.
		/// </summary>
		public string GetAtTheRacesLinkForNominationID(string userName, string password, int nominationId, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["nominationId"] = nominationId;
			return c.Get<string>();
		}
		#endregion AldeTroLegacy: GetAtTheRacesLinkForNominationID

		
		#region AldeTroLegacy: GetCommsNumbers
		/// <summary>
		/// Same saleID filter as GetAddresses. GetCommsNumbersForPerson below returns the same
		/// type, filtered by person instead.
		/// </summary>
		public CommsNumber[] GetCommsNumbers(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<CommsNumber[]>();
		}
		#endregion AldeTroLegacy: GetCommsNumbers


		#region AldeTroLegacy: GetCommsNumbersForPerson
		/// <summary>
		/// Filters by personID rather than sale. The key is the literal 'personID', shared with the
		/// other per-person reads in this class.
		/// </summary>
		public CommsNumber[] GetCommsNumbersForPerson(string userName, string password, int personID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["personID"] = personID;
			return c.Get<CommsNumber[]>();
		}
		#endregion AldeTroLegacy: GetCommsNumbersForPerson

		
		#region AldeTroLegacy: GetCloudToken
		/// <summary>
		/// clientVersion is optional here. When omitted it is null, and that null becomes the 'v'
		/// parameter; the ClientVersion property is not used as a fallback.
		/// </summary>
		public string GetCloudToken(string userName, string password, int photoID, string clientVersion = null)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["photoID"] = photoID;
			return c.Get<string>();
		}
		#endregion AldeTroLegacy: GetCloudToken


		#region AldeTroLegacy: GetCurrencySymbol
		/// <summary>
		/// Sends the currency code under the all-lower-case key 'currencycode' and decodes the
		/// reply as one JSON string.
		/// </summary>
		public string GetCurrencySymbol(string userName, string password, string currencycode, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["currencycode"] = currencycode;
			return c.Get<string>();
		}
		#endregion AldeTroLegacy: GetCurrencySymbol


		#region AldeTroLegacy: GetFileSettings
		public FileSetting[] GetFileSettings(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<FileSetting[]>();
		}
		#endregion AldeTroLegacy: GetFileSettings


		#region AldeTroLegacy: GetFloatTrainers
		public FloatTrainer[] GetFloatTrainers(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<FloatTrainer[]>();
		}
		#endregion AldeTroLegacy: GetFloatTrainers


		#region AldeTroLegacy: GetHorseInterests
		/// <summary>
		/// Filters by sale like the other saleID reads. The array is decoded with the shared
		/// settings, so members missing from the JSON are given their default values.
		/// </summary>
		public HorseInterest[] GetHorseInterests(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<HorseInterest[]>();
		}
		#endregion AldeTroLegacy: GetHorseInterests


		#region AldeTroLegacy: GetHorsePaddocks
		public HorsePaddock[] GetHorsePaddocks(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<HorsePaddock[]>();
		}
		#endregion AldeTroLegacy: GetHorsePaddocks


		#region AldeTroLegacy: GetHorses
		/// <summary>
		/// Sends saleID and imminent. Here both follow clientVersion, while GetHorseSaleDefaults
		/// puts them before it and GetHorseSales splits them around it. The three signatures are
		/// not interchangeable positionally.
		/// </summary>
		public Horse[] GetHorses(string userName, string password, string clientVersion, int saleID, bool imminent)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			c.Query.Parameters["imminent"] = imminent;
			return c.Get<Horse[]>();
		}
		#endregion AldeTroLegacy: GetHorses
		

		#region AldeTroLegacy: GetHorseById
		/// <summary>
		/// Returns one Horse rather than an array. The id goes under the short key 'hid', not
		/// 'horseID' as in the other per-horse reads.
		/// </summary>
		public Horse GetHorseById(string userName, string password, int hid, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["hid"] = hid;
			return c.Get<Horse>();
		}
		#endregion AldeTroLegacy: GetHorseById


		#region AldeTroLegacy: GetHorsesRaceClub
		public HorseRaceClub[] GetHorsesRaceClub(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<HorseRaceClub[]>();
		}
		#endregion AldeTroLegacy: GetHorsesRaceClub


		#region AldeTroLegacy: GetHorseSaleDefaults
		/// <summary>
		/// saleID and imminent come before clientVersion in this signature, unlike GetHorses; the
		/// query keys are the same.
		/// </summary>
		public HorseSaleDefault[] GetHorseSaleDefaults(string userName, string password, int saleID, bool imminent, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			c.Query.Parameters["imminent"] = imminent;
			return c.Get<HorseSaleDefault[]>();
		}
		#endregion AldeTroLegacy: GetHorseSaleDefaults


		#region AldeTroLegacy: GetHorseSales
		/// <summary>
		/// Here clientVersion sits between saleID and imminent. Named arguments avoid swapping the
		/// bool and the version string.
		/// </summary>
		public HorseSale[] GetHorseSales(string userName, string password, int saleID, string clientVersion, bool imminent)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			c.Query.Parameters["imminent"] = imminent;
			return c.Get<HorseSale[]>();
		}
		#endregion AldeTroLegacy: GetHorseSales


		#region AldeTroLegacy: GetHorsePretrainingInfo
		/// <summary>
		/// Takes a date of arrival but sends only its calendar day, formatted below, and decodes
		/// the reply as a string.
		/// </summary>
		public string GetHorsePretrainingInfo(string userName, string password, string clientVersion, int horseID, DateTime dateofArrival)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			// Date drops the time of day. The invariant culture fixes the English month
			// abbreviation, so the text is always a two-digit day, a three-letter month and a
			// four-digit year joined by hyphens, regardless of the machine's culture.
			c.Query.Parameters["dateofArrival"] = dateofArrival.Date.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
			return c.Get<string>();
		}
		#endregion AldeTroLegacy: GetHorsePretrainingInfo


		#region AldeTroLegacy: GetHorseTypes
		public HorseType[] GetHorseTypes(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<HorseType[]>();
		}
		#endregion AldeTroLegacy: GetHorseTypes


		#region AldeTroLegacy: GetHorseWeights
		public HorseWeight[] GetHorseWeights(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<HorseWeight[]>();
		}
		#endregion AldeTroLegacy: GetHorseWeights


		#region AldeTroLegacy: GetLocations
		/// <summary>
		/// Filters by sale. LocationStatus values come from the separate unfiltered
		/// GetLocationStatuses call.
		/// </summary>
		public Location[] GetLocations(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<Location[]>();
		}
		#endregion AldeTroLegacy: GetLocations


		#region AldeTroLegacy: GetLocationStatuses
		public LocationStatus[] GetLocationStatuses(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<LocationStatus[]>();
		}
		#endregion AldeTroLegacy: GetLocationStatuses


		#region AldeTroLegacy: GetMeetings
		public Meeting[] GetMeetings(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Meeting[]>();
		}
		#endregion AldeTroLegacy: GetMeetings


		#region AldeTroLegacy: GetLamenesses
		public Lameness[] GetLamenesses(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Lameness[]>();
		}
		#endregion AldeTroLegacy: GetLamenesses


		#region AldeTroLegacy: GetNominations
		public Nomination[] GetNominations(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Nomination[]>();
		}
		#endregion AldeTroLegacy: GetNominations


		#region AldeTroLegacy: GetNonCurrentHorses
		/// <summary>
		/// Returns the same Horse type as GetHorses but sends no saleID or imminent. Which horses
		/// come back is decided entirely by the endpoint this name resolves to.
		/// </summary>
		public Horse[] GetNonCurrentHorses(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Horse[]>();
		}
		#endregion AldeTroLegacy: GetNonCurrentHorses

		
		#region AldeTroLegacy: GetPaddocks
		public Paddock[] GetPaddocks(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Paddock[]>();
		}
		#endregion AldeTroLegacy: GetPaddocks


		#region AldeTroLegacy: GetParms
		public Parm[] GetParms(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Parm[]>();
		}
		#endregion AldeTroLegacy: GetParms


		#region AldeTroLegacy: GetPeople
		/// <summary>
		/// The people list is filtered by sale. Single-person lookups are done by
		/// GetPersonByPersonID or GetPersonByDebtorNumber.
		/// </summary>
		public Person[] GetPeople(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<Person[]>();
		}
		#endregion AldeTroLegacy: GetPeople


		#region AldeTroLegacy: GetBookingsForPerson
		/// <summary>
		/// Per-person read keyed by 'personID'; the response is decoded as an array of bookings.
		/// </summary>
		public PersonBooking[] GetBookingsForPerson(string userName, string password, int personID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["personID"] = personID;
			return c.Get<PersonBooking[]>();
		}
		#endregion AldeTroLegacy: GetBookingsForPerson


		#region AldeTroLegacy: GetPersonByDebtorNumber
		public Person GetPersonByDebtorNumber(string userName, string password, string debtorNumber, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			// The debtor number is percent-encoded before it is put in the query, so 'A/1 2' is
			// stored as 'A%2F1%202'. Uri.EscapeDataString throws ArgumentNullException if
			// debtorNumber is null.
			c.Query.Parameters["debtorNumber"] = Uri.EscapeDataString(debtorNumber);
			return c.Get<Person>();
		}
		#endregion AldeTroLegacy: GetPersonByDebtorNumber


		#region AldeTroLegacy: GetPersonByPersonID
		public Person GetPersonByPersonID(string userName, string password, int personID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["personID"] = personID;
			return c.Get<Person>();
		}
		#endregion AldeTroLegacy: GetPersonByPersonID


		#region AldeTroLegacy: GetPersonRoles
		public PersonRole[] GetPersonRoles(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<PersonRole[]>();
		}
		#endregion AldeTroLegacy: GetPersonRoles


		#region AldeTroLegacy: GetPlaces
		public Place[] GetPlaces(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Place[]>();
		}
		#endregion AldeTroLegacy: GetPlaces


		#region AldeTroLegacy: GetPrivateOwners
		/// <summary>
		/// clientVersion defaults to null, which is then sent as the 'v' parameter.
		/// </summary>
		public PrivateOwner[] GetPrivateOwners(string userName, string password, string clientVersion = null)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<PrivateOwner[]>();
		}
		#endregion AldeTroLegacy: GetPrivateOwners

		
		#region AldeTroLegacy: GetPrimaryAddressByPersonID
		/// <summary>
		/// Returns one Address, the primary one for the person, rather than the array that
		/// GetAddresses returns for a sale.
		/// </summary>
		public Address GetPrimaryAddressByPersonID(string userName, string password, int personID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["personID"] = personID;
			return c.Get<Address>();
		}
		#endregion AldeTroLegacy: GetPrimaryAddressByPersonID


		#region AldeTroLegacy: GetProcedureHistory
		public ProcedureHistory[] GetProcedureHistory(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<ProcedureHistory[]>();
		}
		#endregion AldeTroLegacy: GetProcedureHistory


		#region AldeTroLegacy: GetProcedures
		public Procedure[] GetProcedures(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Procedure[]>();
		}
		#endregion AldeTroLegacy: GetProcedures


		#region AldeTroLegacy: GetProcedureLinks
		public ProcedureLinks[] GetProcedureLinks(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<ProcedureLinks[]>();
		}
		#endregion AldeTroLegacy: GetProcedureLinks


		#region AldeTroLegacy: GetProcedureLinkHistories
		public ProcedureLinkHistory[] GetProcedureLinkHistories(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<ProcedureLinkHistory[]>();
		}
		#endregion AldeTroLegacy: GetProcedureLinkHistories


		#region AldeTroLegacy: GetProcedureLinkIntervals
		public ProcedureLinkInterval[] GetProcedureLinkIntervals(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<ProcedureLinkInterval[]>();
		}
		#endregion AldeTroLegacy: GetProcedureLinkIntervals


		#region AldeTroLegacy: GetProceduresPending
		/// <summary>
		/// Sends the same saleID and imminent pair as GetHorses, under the same keys.
		/// </summary>
		public ProcedurePending[] GetProceduresPending(string userName, string password, string clientVersion, int saleID, bool imminent)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			c.Query.Parameters["imminent"] = imminent;
			return c.Get<ProcedurePending[]>();
		}
		#endregion AldeTroLegacy: GetProceduresPending


		#region AldeTroLegacy: GetProceduresPendingByID
		/// <summary>
		/// Only procedurePendingID is required. saleID and imminent default to 0 and false, and
		/// both are added to the query on every call, including when left at their defaults.
		/// </summary>
		public ProcedurePending GetProceduresPendingByID(string userName, string password, int procedurePendingID, string clientVersion = null, int saleID = 0, bool imminent = false)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["procedurePendingID"] = procedurePendingID;
			c.Query.Parameters["saleID"] = saleID;
			c.Query.Parameters["imminent"] = imminent;
			return c.Get<ProcedurePending>();
		}
		#endregion AldeTroLegacy: GetProceduresPendingByID


		#region AldeTroLegacy: GetProcedureTypes
		public ProcedureType[] GetProcedureTypes(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<ProcedureType[]>();
		}
		#endregion AldeTroLegacy: GetProcedureTypes


		#region AldeTroLegacy: GetRaces
		public Race[] GetRaces(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Race[]>();
		}
		#endregion AldeTroLegacy: GetRaces


		#region AldeTroLegacy: GetRecentPhotosForEntity
		public Photo[] GetRecentPhotosForEntity(string userName, string password, string entityType, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["entityType"] = entityType;
			return c.Get<Photo[]>();
		}
		#endregion AldeTroLegacy: GetRecentPhotosForEntity


		#region AldeTroLegacy: GetRoles
		public Role[] GetRoles(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<Role[]>();
		}
		#endregion AldeTroLegacy: GetRoles


		#region AldeTroLegacy: GetSaleDefinitions
		public SaleDefinition[] GetSaleDefinitions(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<SaleDefinition[]>();
		}
		#endregion AldeTroLegacy: GetSaleDefinitions


		#region AldeTroLegacy: GetServiceDetails
		public ServiceDetail[] GetServiceDetails(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<ServiceDetail[]>();
		}
		#endregion AldeTroLegacy: GetServiceDetails


		#region AldeTroLegacy: GetShares
		public Share[] GetShares(string userName, string password, string clientVersion, int saleID)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<Share[]>();
		}
		#endregion AldeTroLegacy: GetShares


		#region AldeTroLegacy: GetSharesForHorse
		public Share[] GetSharesForHorse(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<Share[]>();
		}
		#endregion AldeTroLegacy: GetSharesForHorse


		#region AldeTroLegacy: GetStallionBookings
		public StallionBooking[] GetStallionBookings(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<StallionBooking[]>();
		}
		#endregion AldeTroLegacy: GetStallionBookings


		#region AldeTroLegacy: GetStudCategories
		public StudCategory[] GetStudCategories(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<StudCategory[]>();
		}
		#endregion AldeTroLegacy: GetStudCategories


		#region AldeTroLegacy: GetTreatmentInternal
		/// <summary>
		/// Sends the date as formatted text plus an integer mode. The mode value is passed through
		/// untouched.
		/// </summary>
		public Treatment[] GetTreatmentInternal(string userName, string password, DateTime treatmentDate, int mode, string clientVersion)
		{
			// SpecifyKind keeps the ticks and only clears any Utc or Local marker. No conversion
			// between time zones happens, so the wall-clock time the caller passed is the one
			// sent.
			treatmentDate = DateTime.SpecifyKind(treatmentDate, DateTimeKind.Unspecified);

			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			// The pattern has no zone or offset part, so a value at half past two in the afternoon
			// is sent as its date followed by ' 14:30:00'.
			c.Query.Parameters["treatmentDate"] = treatmentDate.ToString("yyyy-MM-dd HH:mm:ss");
			c.Query.Parameters["mode"] = mode;
			return c.Get<Treatment[]>();
		}
		#endregion AldeTroLegacy: GetTreatmentInternal

		
		#region AldeTroLegacy: GetServeScheduleForViewBy
		/// <summary>
		/// Same date handling as GetTreatmentInternal. It also sends whoAmI and the viewBy string,
		/// which GetServeSchedules omits.
		/// </summary>
		public ServeScheduleWeb[] GetServeScheduleForViewBy(string userName, string password, DateTime date, int whoAmI, string viewBy, string clientVersion)
		{
			date = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);

			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["date"] = date.ToString("yyyy-MM-dd HH:mm:ss");
			c.Query.Parameters["whoAmI"] = whoAmI;
			c.Query.Parameters["viewBy"] = viewBy;
			return c.Get<ServeScheduleWeb[]>();
		}
		#endregion AldeTroLegacy: GetServeScheduleForViewBy


		#region AldeTroLegacy: GetServeSchedules
		/// <summary>
		/// Same date and whoAmI as GetServeScheduleForViewBy but without viewBy. The three schedule
		/// reads return the same ServeScheduleWeb array type.
		/// </summary>
		public ServeScheduleWeb[] GetServeSchedules(string userName, string password, DateTime date, int whoAmI, string clientVersion)
		{
			date = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);

			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["date"] = date.ToString("yyyy-MM-dd HH:mm:ss");
			c.Query.Parameters["whoAmI"] = whoAmI;
			return c.Get<ServeScheduleWeb[]>();
		}
		#endregion AldeTroLegacy: GetServeSchedules


		#region AldeTroLegacy: GetServeSchedule
		/// <summary>
		/// The plainest schedule read: only the date is added to the credentials.
		/// </summary>
		public ServeScheduleWeb[] GetServeSchedule(string userName, string password, DateTime date, string clientVersion)
		{
			date = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);

			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["date"] = date.ToString("yyyy-MM-dd HH:mm:ss");
			return c.Get<ServeScheduleWeb[]>();
		}
		#endregion AldeTroLegacy: GetServeSchedule


		#region AldeTroLegacy: GetAllStallions
		/// <summary>
		/// GetAllStallions and GetAllStandingStallion have identical bodies and return the same
		/// StallionStub type. Which stallions are returned depends only on the endpoint each method
		/// name resolves to.
		/// </summary>
		public StallionStub[] GetAllStallions(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<StallionStub[]>();
		}
		#endregion AldeTroLegacy: GetAllStallions


		#region AldeTroLegacy: GetAllStandingStallion
		public StallionStub[] GetAllStandingStallion(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<StallionStub[]>();
		}
		#endregion AldeTroLegacy: GetAllStandingStallion


		#region AldeTroLegacy: GetWorkProfiles
		/// <summary>
		/// The work profile reads below have no filters. Comment fragments are the only ones
		/// trimmed after download.
		/// </summary>
		public WorkProfile[] GetWorkProfiles(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<WorkProfile[]>();
		}
		#endregion AldeTroLegacy: GetWorkProfiles


		#region AldeTroLegacy: GetWorkProfileCommentFragments
		public WorkProfileCommentFragment[] GetWorkProfileCommentFragments(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			// Expired fragments are dropped here, after Get, so callers see only current ones. For
			// example, five fragments with two marked Expired yield an array of three. The request
			// itself carries no expiry filter.
			return c.Get<WorkProfileCommentFragment[]>().Where(fragment => !fragment.Expired).ToArray();
		}
		#endregion AldeTroLegacy: GetWorkProfileCommentFragments


		#region AldeTroLegacy: GetWorkProfileItemsReminders
		public WorkProfileItemsReminder[] GetWorkProfileItemsReminders(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<WorkProfileItemsReminder[]>();
		}
		#endregion AldeTroLegacy: GetWorkProfileItemsReminders


		#region AldeTroLegacy: GetWorkProfileFilters
		public WorkProfileFilter[] GetWorkProfileFilters(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<WorkProfileFilter[]>();
		}
		#endregion AldeTroLegacy: GetWorkProfileFilters

		
		#region AldeTroLegacy: InsertTalrotoAudit
		/// <summary>
		/// Shows the write pattern. The URL is still resolved from this method's name, but the
		/// credentials travel in the JSON body instead of the query. Each member name of the
		/// anonymous object ('UserName', 'Password', 'Audit', 'ClientVersion') becomes a JSON key,
		/// so renaming a member changes what is sent.
		/// </summary>
		public TalrotoAudit InsertTalrotoAudit(string userName, string password, TalrotoAudit audit, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<TalrotoAudit>(new
			{
				UserName = userName,
				Password = password,
				Audit = audit,
				ClientVersion = clientVersion
			});
		}
		#endregion AldeTroLegacy: InsertTalrotoAudit


		#region AldeTroLegacy: InsertHorse
		/// <summary>
		/// The horse goes under the one-letter key 'H'. UpdateHorse and UpdateHorseTrainer post the
		/// same shape and differ only in the endpoint their names resolve to.
		/// </summary>
		public Horse InsertHorse(string userName, string password, Horse h, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Horse>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				H = h
			});
		}
		#endregion AldeTroLegacy: InsertHorse


		#region AldeTroLegacy: InsertNotes
		/// <summary>
		/// Posts the whole notes array under 'Notes' in one request and decodes the array that
		/// comes back.
		/// </summary>
		public Note[] InsertNotes(string userName, string password, Note[] notes, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Note[]>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				Notes = notes
			});
		}
		#endregion AldeTroLegacy: InsertNotes

		#region AldeTroLegacy: InsertNoteRegistryNote
		/// <summary>
		/// Unlike the other entity keys in this file, this one is camel case, 'noteRegistryNote'.
		/// The serializer writes member names as they are declared, so that casing is what the
		/// request carries.
		/// </summary>
		public NoteRegistryNote InsertNoteRegistryNote(string userName, string password, NoteRegistryNote noteRegistryNote, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<NoteRegistryNote>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				noteRegistryNote = noteRegistryNote
			});
		}
		#endregion AldeTroLegacy: InsertNoteRegistryNote


		#region AldeTroLegacy: InsertProcedure
		public Procedure InsertProcedure(string userName, string password, Procedure procedure, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Procedure>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				Procedure = procedure
			});
		}
		#endregion AldeTroLegacy: InsertProcedure


		#region AldeTroLegacy: InsertProcedurePending
		/// <summary>
		/// The record goes under 'ProcedurePending', the same key UpdateProcedurePending uses.
		/// InsertProcedurePendings below uses the plural 'ProcedurePendings' for an array.
		/// </summary>
		public ProcedurePending InsertProcedurePending(string userName, string password, ProcedurePending pp, string clientVersion)
		{
			var wc = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return wc.Post<ProcedurePending>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				ProcedurePending = pp
			});
		}
		#endregion AldeTroLegacy: InsertProcedurePending

		
		#region AldeTroLegacy: InsertLinkedProcedures
		/// <summary>
		/// Posts the linked procedure items as an array under 'LinkedProcedures' and returns the
		/// array decoded from the reply.
		/// </summary>
		public LinkedProcedureAddItems[] InsertLinkedProcedures(string userName, string password, LinkedProcedureAddItems[] linkedProcedures, string clientVersion)
		{
			var wc = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return wc.Post<LinkedProcedureAddItems[]>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				LinkedProcedures = linkedProcedures
			});
		}
		#endregion AldeTroLegacy: InsertLinkedProcedures

		#region AldeTroLegacy: InsertProcedurePendings
		public ProcedurePending[] InsertProcedurePendings(string userName, string password, ProcedurePending[] procedurePendings, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<ProcedurePending[]>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				ProcedurePendings = procedurePendings
			});
		}
		#endregion AldeTroLegacy: InsertProcedurePendings


		#region AldeTroLegacy: InsertProcedureType
		/// <summary>
		/// Same body layout as UpdateProcedureType; only the endpoint differs.
		/// </summary>
		public ProcedureType InsertProcedureType(string userName, string password, ProcedureType procedureType, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<ProcedureType>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				ProcedureType = procedureType
			});
		}
		#endregion AldeTroLegacy: InsertProcedureType


		#region AldeTroLegacy: InsertShares
		/// <summary>
		/// InsertShares, UpdateShares and InsertOrUpdateShares all post the array under 'Shares'
		/// with the same four keys. Only the endpoint chosen by each method name differs.
		/// </summary>
		public Share[] InsertShares(string userName, string password, Share[] shares, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Share[]>(new
			{
				UserName = userName,
				Password = password,
				Shares = shares,
				ClientVersion = clientVersion
			});
		}
		#endregion AldeTroLegacy: InsertShares


		#region AldeTroLegacy: InsertOrUpdateWorkProfileItemsReminder
		/// <summary>
		/// Posts one reminder under the key 'WorkProfileItemsReminder'. Whether it is inserted or
		/// updated is left to the endpoint.
		/// </summary>
		public WorkProfileItemsReminder InsertOrUpdateWorkProfileItemsReminder(string userName, string password, WorkProfileItemsReminder workProfileItemsReminder, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<WorkProfileItemsReminder>(new
			{
				UserName = userName,
				Password = password,
				WorkProfileItemsReminder = workProfileItemsReminder,
				ClientVersion = clientVersion
			});
		}
		#endregion AldeTroLegacy: InsertOrUpdateWorkProfileItemsReminder


		#region AldeTroLegacy: LogIn
		/// <summary>
		/// Login is a GET. The credentials go as the u and p query parameters, and the reply is
		/// decoded as the user's settings.
		/// </summary>
		public AldeTroUserSettings LogIn(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<AldeTroUserSettings>();
		}
		#endregion AldeTroLegacy: LogIn


		#region AldeTroLegacy: UpdateHorse
		public Horse UpdateHorse(string userName, string password, Horse h, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Horse>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				H = h
			});
		}
		#endregion AldeTroLegacy: UpdateHorse


		#region AldeTroLegacy: ShortListHorse
		/// <summary>
		/// Posts the horse id, two DateTime values and the button text under camel-case keys that
		/// match the parameter names. Unlike MatchHorse and UploadPhoto, the dates keep whatever
		/// Kind the caller gave them when they reach the date converter.
		/// </summary>
		public Horse ShortListHorse(string userName, string password, int horseid, DateTime shortlisteddate, string shortlistButtonValue, DateTime dateRecorded, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			var response = c.Post<Horse>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				horseid = horseid,
				shortlisteddate = shortlisteddate,
				shortlistButtonValue = shortlistButtonValue,
				dateRecorded = dateRecorded
			});
			var stableName = response.StableName;
			return response;
		}
		#endregion AldeTroLegacy: ShortListHorse


		#region AldeTroLegacy: UpdateHorseTrainer
		/// <summary>
		/// Same 'H' body as InsertHorse and UpdateHorse; the endpoint resolved from this name is
		/// the only difference.
		/// </summary>
		public Horse UpdateHorseTrainer(string userName, string password, Horse h, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Horse>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				H = h
			});
		}
		#endregion AldeTroLegacy: UpdateHorseTrainer


		#region AldeTroLegacy: UpdateProcedure
		public Procedure UpdateProcedure(string userName, string password, Procedure procedure, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Procedure>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				Procedure = procedure
			});
		}
		#endregion AldeTroLegacy: UpdateProcedure


		#region AldeTroLegacy: UpdateProcedurePending
		/// <summary>
		/// Same body as InsertProcedurePending: one record under 'ProcedurePending'.
		/// </summary>
		public ProcedurePending UpdateProcedurePending(string userName, string password, ProcedurePending pp, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<ProcedurePending>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				ProcedurePending = pp
			});
		}
		#endregion AldeTroLegacy: UpdateProcedurePending


		#region AldeTroLegacy: UpdateProcedureType
		public ProcedureType UpdateProcedureType(string userName, string password, ProcedureType procedureType, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<ProcedureType>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				ProcedureType = procedureType
			});
		}
		#endregion AldeTroLegacy: UpdateProcedureType


		#region AldeTroLegacy: UpdateShares
		/// <summary>
		/// Identical body to InsertShares and InsertOrUpdateShares.
		/// </summary>
		public Share[] UpdateShares(string userName, string password, Share[] shares, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Share[]>(new
			{
				UserName = userName,
				Password = password,
				Shares = shares,
				ClientVersion = clientVersion
			});
		}
		#endregion AldeTroLegacy: UpdateShares
		
		
		#region AldeTroLegacy: InsertOrUpdateShares
		/// <summary>
		/// Same four-key body as the other share writes; the endpoint name selects insert-or-update
		/// behaviour.
		/// </summary>
		public Share[] InsertOrUpdateShares(string userName, string password, Share[] shares, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Share[]>(new
			{
				UserName = userName,
				Password = password,
				Shares = shares,
				ClientVersion = clientVersion
			});
		}
		#endregion AldeTroLegacy: InsertOrUpdateShares




		#endregion  Essential Methods


		#region Specialized Sync Methods

		/// <summary>
		/// procedureHistory and lamenesses are shorthand members, so their JSON keys are taken from
		/// the parameter names. Renaming either parameter changes the request body.
		/// UpdateLamenessScoring posts exactly the same shape.
		/// </summary>
		public LamenessPackaged AddLamenessScoring(string userName, string password, ProcedureHistory procedureHistory, Lameness[] lamenesses, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<LamenessPackaged>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				procedureHistory,
				lamenesses
			});
		}


		/// <summary>
		/// saleID travels in the body as a number next to the person, not as a query parameter as
		/// in the read calls.
		/// </summary>
		public ProfilePerson AddPersonToBuyerRegistrationProfile(string userName, string password, Person person, int saleID, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<ProfilePerson>(new
			{
				UserName = userName,
				Password = password,
				person,
				saleID,
				ClientVersion = clientVersion
			});
		}




		/// <summary>
		/// The shorthand member makes the JSON key 'floatTrainer', matching the parameter name.
		/// InsertOrUpdateFloatTrainer uses the same key.
		/// </summary>
		public PersonPackaged AddTrainerToDB(string userName, string password,  FloatTrainer floatTrainer, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<PersonPackaged>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				floatTrainer
			});
		}


		/// <summary>
		/// The packaged person and the comms numbers to delete go together in one request under
		/// 'PersonPackaged' and 'commsToDelete'. The reply is decoded as a PersonPackaged.
		/// </summary>
		public PersonPackaged AddOrUpdatePersonData(string userName, string password, PersonPackaged personPackaged, CommsNumber[] commsToDelete, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<PersonPackaged>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				PersonPackaged = personPackaged,
				commsToDelete = commsToDelete
			});
		}


		/// <summary>
		/// There is no 'Password' key in this body. It carries OldPassword and NewPassword instead,
		/// and the untyped Post hands nothing back to the caller.
		/// </summary>
		public void ChangePassword(string userName, string oldPassword, string newPassword, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			c.Post(new
			{
				UserName = userName,
				ClientVersion = clientVersion,
				OldPassword = oldPassword,
				NewPassword = newPassword,
			});
		}


		/// <summary>
		/// One free-text value under 'searchText'. Which horse fields it is compared with is
		/// decided by the endpoint, not here.
		/// </summary>
		public Horse[] FindHorsesByMicrochipNameOrDam(string userName, string password, string searchText, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["searchText"] = searchText;
			return c.Get<Horse[]>();
		}


		/// <summary>
		/// Returns one summary object for the mare given under 'mareID'.
		/// </summary>
		public BreedingSummary GetBreedingSummary(string userName, string password, int mareID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["mareID"] = mareID;
			return c.Get<BreedingSummary>();
		}

		public Horse GetHorseByMicrochip(string userName, string password, string microchip, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["microchip"] = microchip;
			return c.Get<Horse>();
		}


		public LamenessPackaged[] GetHorseLamenessScorings(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<LamenessPackaged[]>();
		}


		/// <summary>
		/// Sends both horseID and saleID, narrowing GetHorseSales to one horse.
		/// </summary>
		public HorseSale[] GetHorseSalesForHorse(string userName, string password, int horseID, int saleID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<HorseSale[]>();
		}


		/// <summary>
		/// Only saleID is sent; no imminent flag, unlike GetHorseSales.
		/// </summary>
		public HorseSale[] GetLotsWithSlipForSale(string userName, string password, int saleID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["saleID"] = saleID;
			return c.Get<HorseSale[]>();
		}


		public MobileListItem[] GetMobileMeetingEntriesForVetting(string userName, string password, int mid, string clientVersion)
		{
			// The extra converter is added through the additionalSetUp hook, after the shared date
			// converter. Json.NET consults converters in list order, so the date converter still
			// comes first. The addition affects only this call's client, because every call builds
			// fresh settings.
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion, s => {
				s.Converters.Add(new DataContractDictionaryConverter());
			});
			c.Query.Parameters["mid"] = mid;
			return c.Get<MobileListItem[]>();
		}


		public MobileListItem[] GetMobileMeetings(string userName, string password, string clientVersion)
		{
			// Same extra converter as GetMobileMeetingEntriesForVetting. The other
			// MobileRunnersResult reads below use the shared settings only.
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion, s => {
				s.Converters.Add(new DataContractDictionaryConverter());
			});
			return c.Get<MobileListItem[]>();
		}


		public MobileRunnersResult[] GetMobileRunners(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<MobileRunnersResult[]>();
		}


		/// <summary>
		/// Adds trainerID and a free-form state string to the credentials; both are sent as given.
		/// </summary>
		public MobileRunnersResult[] GetMobileRunnersFarrier(string userName, string password, int trainerID, string state, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["trainerID"] = trainerID;
			c.Query.Parameters["state"] = state;
			return c.Get<MobileRunnersResult[]>();
		}


		/// <summary>
		/// GetMobileRaceEntries and GetMobileRaceResults send identical queries keyed by horseID.
		/// Only the endpoint derived from each name differs.
		/// </summary>
		public MobileRunnersResult[] GetMobileRaceEntries(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<MobileRunnersResult[]>();
		}


		public MobileRunnersResult[] GetMobileRaceResults(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<MobileRunnersResult[]>();
		}


		/// <summary>
		/// Four ids go into the query under their own names. Each one is sent even when it is 0.
		/// </summary>
		public TextResponse[] GetHorseInfoForWorkEntryScreen(string userName, string password, int horseID, int workProfileID, int saleID, int horseSaleID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			c.Query.Parameters["workProfileID"] = workProfileID;
			c.Query.Parameters["saleID"] = saleID;
			c.Query.Parameters["horseSaleID"] = horseSaleID;
			return c.Get<TextResponse[]>();
		}


		/// <summary>
		/// Entity reads pair an id with an entityType string. The same two keys are used by the
		/// note, note registry and photo reads that follow.
		/// </summary>
		public Note[] GetNotesForEntity(string userName, string password, int entityID, string entityType, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["entityID"] = entityID;
			c.Query.Parameters["entityType"] = entityType;
			return c.Get<Note[]>();
		}


		public NoteRegistryNote[] GetNoteRegistryNotesForEntity(string userName, string password, int entityID, string entityType, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["entityID"] = entityID;
			c.Query.Parameters["entityType"] = entityType;
			return c.Get<NoteRegistryNote[]>();
		}


		/// <summary>
		/// Same query as GetNoteRegistryNotesForEntity but decodes a single note, which the
		/// endpoint name marks as the latest.
		/// </summary>
		public NoteRegistryNote GetLatestNoteRegistryNoteForEntity(string userName, string password, int entityID, string entityType, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["entityID"] = entityID;
			c.Query.Parameters["entityType"] = entityType;
			return c.Get<NoteRegistryNote>();
		}


		public NoteRegistryUser[] GetNoteRegistryUsers(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<NoteRegistryUser[]>();
		}


		/// <summary>
		/// Same entityID and entityType keys as the note reads. GetRecentPhotosForEntity sends only
		/// the type.
		/// </summary>
		public Photo[] GetPhotosForEntity(string userName, string password, int entityID, string entityType, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["entityID"] = entityID;
			c.Query.Parameters["entityType"] = entityType;
			return c.Get<Photo[]>();
		}


		public ProcedureHistory[] GetProcedureHistoryForHorse(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<ProcedureHistory[]>();
		}


		public Scheme[] GetSchemesForHorse(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<Scheme[]>();
		}

		/// <summary>
		/// One object per horse, keyed by horseID like GetCareerStatsSummary below.
		/// </summary>
		public HorseSoldInformation GetSoldInformationForHorse(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<HorseSoldInformation>();
		}

		public CareerStatsSummary GetCareerStatsSummary(string userName, string password, int horseID, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["horseID"] = horseID;
			return c.Get<CareerStatsSummary>();
		}


		/// <summary>
		/// Same 'floatTrainer' body key as AddTrainerToDB; the reply is decoded as a FloatTrainer
		/// rather than a PersonPackaged.
		/// </summary>
		public FloatTrainer InsertOrUpdateFloatTrainer(string userName, string password, FloatTrainer floatTrainer, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<FloatTrainer>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				floatTrainer
			});
		}


		public Horse MatchHorse(string userName, string password, int horseID, string microchip, string name, string sire, string dam, DateTime dob, string clientVersion)
		{
			// Only dob has its Kind cleared before posting, keeping the caller's calendar value.
			// The shorthand members produce the keys horseID, microchip, name, sire, dam and dob.
			dob = DateTime.SpecifyKind(dob, DateTimeKind.Unspecified);

			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Horse>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				horseID,
				microchip,
				name,
				sire,
				dam,
				dob
			});
		}


		/// <summary>
		/// Free-text search under 'searchString'. SearchRisaTrainers uses the same key for
		/// trainers.
		/// </summary>
		public Person[] SearchPeople(string userName, string password, string searchString, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["searchString"] = searchString;
			return c.Get<Person[]>();
		}


		public FloatTrainer[] SearchRisaTrainers(string userName, string password, string searchString, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			c.Query.Parameters["searchString"] = searchString;
			return c.Get<FloatTrainer[]>();
		}


		/// <summary>
		/// Same body as AddLamenessScoring; only the endpoint resolved from this name differs.
		/// </summary>
		public LamenessPackaged UpdateLamenessScoring(string userName, string password, ProcedureHistory procedureHistory, Lameness[] lamenesses, string clientVersion)
		{
			var wc = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return wc.Post<LamenessPackaged>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				procedureHistory,
				lamenesses
			});
		}


		/// <summary>
		/// Posts a single note under 'Note' and decodes the note returned by the service.
		/// </summary>
		public Note UpdateNote(string userName, string password, Note note, string clientVersion)
		{
			var wc = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return wc.Post<Note>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				Note = note
			});
		}


		/// <summary>
		/// Sends the note under 'Note', whereas InsertNoteRegistryNote uses 'noteRegistryNote'. The
		/// two requests name the entity differently.
		/// </summary>
		public NoteRegistryNote UpdateNoteRegistryNote(string userName, string password, NoteRegistryNote note, string clientVersion)
		{
			var wc = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return wc.Post<NoteRegistryNote>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				Note = note,
			});
		}


		public Photo UploadPhoto(string userName, string password, int entityID, string entityType, DateTime photoDate, string extension, string fileType, string title, string originalFileName, int fromID, int? width, int? height, string fileContents, string clientVersion, int? saleID = null)
		{
			// Clears the Kind of photoDate so its clock time is sent unchanged, as MatchHorse does
			// for dob.
			photoDate = DateTime.SpecifyKind(photoDate, DateTimeKind.Unspecified);

			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			// The file travels as the fileContents string alongside its metadata. Under
			// IgnoreAndPopulate, members at their default are left out of the JSON entirely rather
			// than sent as 0 or null. That covers a fromID of 0 and a null width, height or
			// saleID.
			return c.Post<Photo>(new
			{
				UserName = userName,
				Password = password,
				ClientVersion = clientVersion,
				entityID,
				entityType,
				photoDate,
				extension,
				fileType,
				title,
				originalFileName,
				fromID,
				width,
				height,
				fileContents,
				saleID,
			});
		}

		/// <summary>
		/// The photo id is posted under the key 'id', not 'photoID'. With the shared settings, an
		/// id of 0 would be omitted from the body.
		/// </summary>
		public void UnexpirePhoto(string userName, string password, int photoID, string cloudToken, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			c.Post(new
			{
				UserName = userName,
				Password = password,
				id = photoID,
				cloudToken = cloudToken,
				ClientVersion = clientVersion
			});
		}

		/// <summary>
		/// The method shares its name with its return type. CallerMemberName still supplies
		/// 'CloudStorageInfo', and that name is resolved on the interface like any other.
		/// </summary>
		public CloudStorageInfo CloudStorageInfo(string userName, string password, string clientVersion)
		{
			var c = StandardJsonClientForCurrentMethod(userName, password, clientVersion);
			return c.Get<CloudStorageInfo>();
		}

		/// <summary>
		/// Posts a whole Photo object under 'Photo', unlike UploadPhoto, which spreads the fields
		/// out as separate keys.
		/// </summary>
		public Photo UploadPhotoProper(string userName, string password, Photo photo, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<Photo>(new
			{
				UserName = userName,
				Password = password,
				Photo = photo,
				ClientVersion = clientVersion
			});
		}


		/// <summary>
		/// The stubs go under the shorthand key 'syncStubs'. The untyped Post returns nothing.
		/// </summary>
		public void SyncProceduresPending(string userName, string password, ProcedurePending[] syncStubs, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			c.Post(new
			{
				UserName = userName,
				Password = password,
				syncStubs,
				ClientVersion = clientVersion
			});
		}


		/// <summary>
		/// Round trip: the outgoing payload is posted under 'payload' and the reply is decoded as a
		/// new SyncPayload. Both directions use the shared date converter and default-value rules.
		/// </summary>
		public SyncPayload SyncEntities(string userName, string password, SyncPayload payload, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<SyncPayload>(new
			{
				UserName = userName,
				Password = password,
				payload,
				ClientVersion = clientVersion
			});
		}


		/// <summary>
		/// Although it reads data, this is a POST because a whole AdHocValueList object is sent as
		/// input.
		/// </summary>
		public AdHocValueListValue[] GetAdHocValueListValues(string userName, string password, AdHocValueList adHocValueList, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<AdHocValueListValue[]>(new
			{
				UserName = userName,
				Password = password,
				AdHocValueList = adHocValueList,
				ClientVersion = clientVersion
			});
		}


		/// <summary>
		/// parameterDictionaryJson is already JSON text. It is posted as a string value, so it
		/// arrives quoted and escaped inside the outer JSON rather than as a nested object. The
		/// body keys SelectedAdHocReportParameters and SelectedAdHocReportParameterValues differ
		/// from the parameter names.
		/// </summary>
		public AdHocReportDataRow[] GetAdHocReportData(string userName, string password, AdHocReport adHocReport, AdHocReportParameter[] parameterFields, string parameterDictionaryJson, string clientVersion)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod());
			return c.Post<AdHocReportDataRow[]>(new
			{
				UserName = userName,
				Password = password,
				AdHocReport = adHocReport,
				SelectedAdHocReportParameters = parameterFields,
				SelectedAdHocReportParameterValues = parameterDictionaryJson,
				ClientVersion = clientVersion
			});
		}

		#endregion Specialized Sync Methods



		#region This parser how needs to support both ISO strings and /Date() strings

		/// <summary>
		/// Every request's client is built here from fresh settings. The optional hook may then add
		/// converters or change options before the JsonClient is created, so changes made for one
		/// call never reach another.
		/// </summary>
		JsonClient CreateJsonClient(string url, Action<JsonSerializerSettings> additionalSetUp = null)
		{
			var s = CreateSerializerSettings();

			// Without a hook the shared defaults are used unchanged.
			if (additionalSetUp != null)
				additionalSetUp(s);

			return new JsonClient(url, s);
		}

		/// <summary>
		/// The serializer settings of every call, which BasicSync's own SyncEntities request uses too.
		/// </summary>
		internal static JsonSerializerSettings CreateSerializerSettings()
		{
			// IgnoreAndPopulate has two effects. When writing, members equal to their default
			// value (0, false, null) are skipped. When reading, members missing from the JSON are
			// set to their default value.
			var s =
				new JsonSerializerSettings {
					DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
				};
			// Added first, so this converter sits ahead of any converter a hook appends later.
			s.Converters.Add(new AldeTroJsonApiDateTimeConverter());
			return s;
		}

		#endregion This parser how needs to support both ISO strings and /Date() strings


		#region Implementation

		/// <summary>
		/// The compiler fills methodName with the calling public method's name, and it is passed on
		/// explicitly. Otherwise ResolveFullWebApiUrlForCurrentMethod would capture
		/// 'StandardJsonClientForCurrentMethod' itself. The u, p and v keys are set here once, and
		/// each read method then adds its own keys to the same query.
		/// </summary>
		JsonClient StandardJsonClientForCurrentMethod(string userName, string password, string clientVersion, Action<JsonSerializerSettings> additionalSetUp = null, [System.Runtime.CompilerServices.CallerMemberName] string methodName = null)
		{
			var c = CreateJsonClient(ResolveFullWebApiUrlForCurrentMethod(methodName), additionalSetUp);
			c.Query.Parameters["u"] = userName;
			c.Query.Parameters["p"] = password;
			c.Query.Parameters["v"] = clientVersion;
			return c;
		}

		/// <remarks>Doesn't assume the method name equals the Web API method name; the URI template of the
		/// matching <see cref="IAldeTroDataApi"/> method is used instead.</remarks>
		internal string ResolveFullWebApiUrlForCurrentMethod([System.Runtime.CompilerServices.CallerMemberName] string methodName = null)
		{
			// When a public write method calls this directly, CallerMemberName supplies that
			// method's name. The base already ends in '/' through the ServiceUrl setter.
			return UrlUtil.Combine(ServiceUrl, Reflect.ResolveWebApiMethodName(methodName));
		}

		#endregion Implementation

		/// <summary>
		/// Process-wide cache from client method name to endpoint path, shared by every instance.
		/// The reflection below runs once per distinct name; later calls use the dictionary.
		/// </summary>
		static class Reflect
		{
			public static string ResolveWebApiMethodName(string methodName)
			{
				var s = default(string);
				// Dictionary is not built for concurrent writers, and Add throws on a duplicate
				// key. Running the reflection inside the same lock stops two threads that both
				// miss on a new name from adding it twice.
				lock (WebApiUrisForMethodNames) {
					if (WebApiUrisForMethodNames.TryGetValue(methodName, out s))         // the lookup and the first add share one lock
						return s;

					// Finds the IAldeTroDataApi method with this name and reads its
					// WebInvokeAttribute UriTemplate. It keeps the part before '?' and strips
					// leading slashes, so '/GetHorses?u={u}&p={p}' becomes 'GetHorses'. The name
					// must match exactly one interface method carrying that attribute. Otherwise
					// this line throws, nothing is cached, and the next call tries again.
					s = typeof(IAldeTroDataApi).GetMethod(methodName).GetCustomAttribute<System.ServiceModel.Web.WebInvokeAttribute>().UriTemplate.Split(new[] { '?' })[0].TrimStart('/');
					WebApiUrisForMethodNames.Add(methodName, s);
					return s;
				}
			}

			/// <summary>
			/// Written only inside the lock above and never cleared, so it holds at most one entry
			/// per distinct calling method name.
			/// </summary>
			static readonly Dictionary<string, string> WebApiUrisForMethodNames = new Dictionary<string, string>();
		}
	}
}
