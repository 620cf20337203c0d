/*
 * Defines the HTTP contract through which clients read and write horse, person, sale, procedure,
 * note, photo, ad hoc report and sync data as JSON. WCF maps each method to a route. GET methods
 * receive every argument, including user name, password and client version, from query-string
 * variables named in the UriTemplate. POST methods receive one JSON object whose members are named
 * after the parameters. Binding is by name, so the order of variables in a template need not match
 * the parameter order, and the using aliases pin the ad hoc value, report row and career summary
 * types to the Composites namespace.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using AldeTro.Composites;
using AldeTro.Entities; 
using AldeTro.Sync;
using AdHocValueListValue = AldeTro.Composites.AdHocValueListValue;
using AdHocReportDataRow = AldeTro.Composites.AdHocReportDataRow;
using CareerStatsSummary = AldeTro.Composites.CareerStatsSummary;

namespace AldeTro.Api
{
    /// <summary>
    /// Marks the interface as a WCF service contract, so each [OperationContract] method becomes an
    /// endpoint operation; the attributes fix only verbs, routes and formats, and an implementing
    /// class supplies the behaviour. Every method sets BodyStyle to WrappedRequest, which wraps
    /// only the request: a reply is the serialized return value itself, not an object holding it.
    /// Every method takes a user name and a password (ChangePassword takes old and new passwords
    /// instead) plus a client version string, so the credentials travel with each call.
    /// </summary>
    [ServiceContract]
    public interface IAldeTroDataApi
    {
        /// <summary>
        /// Several body parameters need WrappedRequest, since WCF cannot bind more than one
        /// parameter from a bare body. The JSON object must look like {"userName":...,
        /// "password":..., "procedureHistory":{...}, "lamenesses":[...], "clientVersion":...}, and
        /// the reply is a single LamenessPackaged.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/AddLamenessScoring")]
        LamenessPackaged AddLamenessScoring(string userName, string password, ProcedureHistory procedureHistory, Lameness[] lamenesses, string clientVersion);

        /// <summary>
        /// Takes the person and the sale ID as members of the JSON body; saleID must be a JSON
        /// number because the parameter is an int, and the result is one ProfilePerson.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/AddPersonToBuyerRegistrationProfile")]
        ProfilePerson AddPersonToBuyerRegistrationProfile(string userName, string password, Person person, int saleID, string clientVersion);

        /// <summary>
        /// Posts a FloatTrainer under the body member floatTrainer, but the reply is a
        /// PersonPackaged, not the FloatTrainer that was sent, so request and response shapes
        /// differ.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/AddTrainerToDB")]
        PersonPackaged AddTrainerToDB(string userName, string password, FloatTrainer floatTrainer, string clientVersion);

        /// <summary>
        /// The personPackaged parameter is spelled with its full Composites namespace, while the
        /// return type resolves through the usings; commsToDelete is its own array member, so the
        /// numbers to delete are sent next to the person package in the same body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/AddOrUpdatePersonData")]
        PersonPackaged AddOrUpdatePersonData(string userName, string password, AldeTro.Composites.PersonPackaged personPackaged, CommsNumber[] commsToDelete, string clientVersion);

        /// <summary>
        /// Here the credential pair is userName and oldPassword, and newPassword is a third body
        /// member; the void return means a successful call sends no reply body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ChangePassword")]
        void ChangePassword(string userName, string oldPassword, string newPassword, string clientVersion);

        /// <summary>
        /// With no request body, every parameter of a GET must appear as a template variable, for
        /// example /FindHorsesByMicrochipNameOrDam?u=...&amp;p=...&amp;searchText=abc&amp;v=... ; a
        /// searchText left out of the query binds as null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/FindHorsesByMicrochipNameOrDam?u={userName}&p={password}&searchText={searchText}&v={clientVersion}")]
        Horse[] FindHorsesByMicrochipNameOrDam(string userName, string password, string searchText, string clientVersion);

        /// <summary>
        /// Takes only the three common query values and returns an array; an empty array serializes
        /// as the JSON array [].
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAccountManagerClients?u={userName}&p={password}&v={clientVersion}")]
        AccountManagerClient[] GetAccountManagerClients(string userName, string password, string clientVersion);

        /// <summary>
        /// saleID is an int query variable, so a value such as saleID=12 is converted by the WCF
        /// query-string converter, and text that is not an integer fails binding before the method
        /// runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAddresses?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        Address[] GetAddresses(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// First of six ad hoc report lookups (reports, fields, parameters, parameter values,
        /// permissions, views) that take only credentials and version; the contract gives them no
        /// filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocReports?u={userName}&p={password}&v={clientVersion}")]
        AdHocReport[] GetAdHocReports(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns AdHocReportField records; report rows come instead from the POST
        /// GetAdHocReportData, which needs a report and its parameters in the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocReportFields?u={userName}&p={password}&v={clientVersion}")]
        AdHocReportField[] GetAdHocReportFields(string userName, string password, string clientVersion);

        /// <summary>
        /// The AdHocReportParameter records returned here are the same type that GetAdHocReportData
        /// accepts in its parameterFields array, so a client can pass back what it read.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocReportParameters?u={userName}&p={password}&v={clientVersion}")]
        AdHocReportParameter[] GetAdHocReportParameters(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns parameter values under the same three query variables; no report ID is part of
        /// the template, so the call cannot be narrowed to one report.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocReportParameterValues?u={userName}&p={password}&v={clientVersion}")]
        AdHocReportParameterValue[] GetAdHocReportParameterValues(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns AdHocReportPermission records through the same query pattern; u, p and v are the
        /// only template variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocReportPermissions?u={userName}&p={password}&v={clientVersion}")]
        AdHocReportPermission[] GetAdHocReportPermissions(string userName, string password, string clientVersion);

        /// <summary>
        /// The three query keys are the short names u, p and v, not the parameter names, which is
        /// why the template writes {userName} after u= and {password} after p=.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocReportViews?u={userName}&p={password}&v={clientVersion}")]
        AdHocReportView[] GetAdHocReportViews(string userName, string password, string clientVersion);
        
        /// <summary>
        /// Lists AdHocValueList objects; an element can be posted back to GetAdHocValueListValues,
        /// which takes this same type as its body argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocValueList?u={userName}&p={password}&v={clientVersion}")]
        AdHocValueList[] GetAdHocValueList(string userName, string password, string clientVersion);

        /// <summary>
        /// The nominationId variable is bound to the parameter of the same spelling, and the string
        /// reply is serialized as a JSON string literal, quotes included.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAtTheRacesLinkForNominationID?u={userName}&p={password}&nominationId={nominationId}&v={clientVersion}")]
        string GetAtTheRacesLinkForNominationID(string userName, string password, int nominationId, string clientVersion);

        /// <summary>
        /// Takes a single mareID int in the query and returns one BreedingSummary object rather
        /// than an array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetBreedingSummary?u={userName}&p={password}&mareID={mareID}&v={clientVersion}")]
        BreedingSummary GetBreedingSummary(string userName, string password, int mareID, string clientVersion);

        /// <summary>
        /// Uses the same saleID query variable as GetAddresses and GetPeople; the template lists v
        /// before saleID, but WCF matches query variables by name, so their order in a request does
        /// not matter.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetCommsNumbers?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        CommsNumber[] GetCommsNumbers(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// Takes a personID int instead of the saleID that GetCommsNumbers takes; both return
        /// CommsNumber arrays.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetCommsNumbersForPerson?u={userName}&p={password}&personID={personID}&v={clientVersion}")]
        CommsNumber[] GetCommsNumbersForPerson(string userName, string password, int personID, string clientVersion);

        /// <summary>
        /// Returns FileSetting records; no sale or entity argument is accepted.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFileSettings?u={userName}&p={password}&v={clientVersion}")]
        FileSetting[] GetFileSettings(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns FloatTrainer records; writes of this type go through InsertOrUpdateFloatTrainer
        /// or AddTrainerToDB, both of which take a FloatTrainer.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFloatTrainers?u={userName}&p={password}&v={clientVersion}")]
        FloatTrainer[] GetFloatTrainers(string userName, string password, string clientVersion);
        
        /// <summary>
        /// Microchip is a string query variable, so a value containing characters such as &amp; or
        /// spaces must be URL-encoded by the client, for example a space sent as %20.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseByMicrochip?u={userName}&p={password}&microchip={microchip}&v={clientVersion}")]
        Horse GetHorseByMicrochip(string userName, string password, string microchip, string clientVersion);
        
        /// <summary>
        /// Takes saleID as its only extra int argument and returns HorseInterest records.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseInterests?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        HorseInterest[] GetHorseInterests(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// Takes one horseID; the LamenessPackaged elements match what AddLamenessScoring and
        /// UpdateLamenessScoring return, so one client shape serves reads and writes.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseLamenessScorings?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        LamenessPackaged[] GetHorseLamenessScorings(string userName, string password, int horseID, string clientVersion);

        /// <summary>
        /// Returns HorsePaddock records with no filtering argument; Paddock records come from the
        /// separate GetPaddocks call.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorsePaddocks?u={userName}&p={password}&v={clientVersion}")]
        HorsePaddock[] GetHorsePaddocks(string userName, string password, string clientVersion);
        
        /// <summary>
        /// imminent is a bool query variable, so it must be sent as text the query-string converter
        /// accepts for a Boolean, such as true or false, or binding fails before the operation
        /// runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseSaleDefaults?u={userName}&p={password}&saleID={saleID}&imminent={imminent}&v={clientVersion}")]
        HorseSaleDefault[] GetHorseSaleDefaults(string userName, string password, int saleID, bool imminent, string clientVersion);

        /// <summary>
        /// Same arguments as GetHorseSaleDefaults, but clientVersion comes before imminent in the
        /// signature and the template; because binding is by name, reordering either list alone
        /// would not change the URL a client sends.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseSales?u={userName}&p={password}&saleID={saleID}&v={clientVersion}&imminent={imminent}")]
        HorseSale[] GetHorseSales(string userName, string password, int saleID, string clientVersion, bool imminent);
        
        /// <summary>
        /// Takes both a horseID and a saleID as int query variables, unlike GetHorseSales, which
        /// takes only saleID.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseSalesForHorse?u={userName}&p={password}&horseID={horseID}&saleID={saleID}&v={clientVersion}")]
        HorseSale[] GetHorseSalesForHorse(string userName, string password, int horseID, int saleID, string clientVersion);

        /// <summary>
        /// Returns Horse records given saleID and imminent; the same pair appears on GetHorseSales
        /// and GetProceduresPending.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorses?u={userName}&p={password}&v={clientVersion}&saleID={saleID}&imminent={imminent}")]
        Horse[] GetHorses(string userName, string password, string clientVersion, int saleID, bool imminent);

        /// <summary>
        /// The query key is hid, bound to the int parameter hid: a request such as
        /// /GetHorseById?u=...&amp;p=...&amp;hid=42&amp;v=... binds 42 and returns one Horse
        /// object.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseById?u={userName}&p={password}&hid={hid}&v={clientVersion}")]
        Horse GetHorseById(string userName, string password, int hid, string clientVersion);

        /// <summary>
        /// Returns HorseRaceClub records under the three common query variables only.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorsesRaceClub?u={userName}&p={password}&v={clientVersion}")]
        HorseRaceClub[] GetHorsesRaceClub(string userName, string password, string clientVersion);
        
        /// <summary>
        /// Returns the HorseType list with no extra arguments.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseTypes?u={userName}&p={password}&v={clientVersion}")]
        HorseType[] GetHorseTypes(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns HorseWeight records; there is no horse argument, so the call is not narrowed to
        /// one horse.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorseWeights?u={userName}&p={password}&v={clientVersion}")]
        HorseWeight[] GetHorseWeights(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Location records and takes a saleID, like the other saleID lookups.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetLocations?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        Location[] GetLocations(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// Returns LocationStatus records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetLocationStatuses?u={userName}&p={password}&v={clientVersion}")]
        LocationStatus[] GetLocationStatuses(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Lameness records; the same type is sent back as the lamenesses array in
        /// AddLamenessScoring and UpdateLamenessScoring.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetLamenesses?u={userName}&p={password}&v={clientVersion}")]
        Lameness[] GetLamenesses(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns HorseSale records for the given saleID, with the same element type that
        /// GetHorseSales returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetLotsWithSlipForSale?u={userName}&p={password}&saleID={saleID}&v={clientVersion}")]
        HorseSale[] GetLotsWithSlipForSale(string userName, string password, int saleID, string clientVersion);

        /// <summary>
        /// Returns Meeting records; MobileListItem meeting data comes instead from
        /// GetMobileMeetings.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMeetings?u={userName}&p={password}&v={clientVersion}")]
        Meeting[] GetMeetings(string userName, string password, string clientVersion);

        /// <summary>
        /// The query key mid binds to the int parameter mid; the reply is a MobileListItem array,
        /// the same element type as GetMobileMeetings.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMobileMeetingEntriesForVetting?u={userName}&p={password}&mid={mid}&v={clientVersion}")]
        MobileListItem[] GetMobileMeetingEntriesForVetting(string userName, string password, int mid, string clientVersion);

        /// <summary>
        /// Returns MobileListItem records with no argument beyond credentials and version.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMobileMeetings?u={userName}&p={password}&v={clientVersion}")]
        MobileListItem[] GetMobileMeetings(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns MobileRunnersResult records; the farrier, entry and result variants below return
        /// the same type but take extra arguments.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMobileRunners?u={userName}&p={password}&v={clientVersion}")]
        MobileRunnersResult[] GetMobileRunners(string userName, string password, string clientVersion);

        /// <summary>
        /// Adds a trainerID int and a state string to the query; the contract places no limit on
        /// the text state may carry.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMobileRunnersFarrier?u={userName}&p={password}&trainerID={trainerID}&state={state}&v={clientVersion}")]
        MobileRunnersResult[] GetMobileRunnersFarrier(string userName, string password, int trainerID, string state, string clientVersion);

        /// <summary>
        /// Takes one horseID; the result type matches GetMobileRaceResults, so both replies can
        /// share client parsing.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMobileRaceEntries?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        MobileRunnersResult[] GetMobileRaceEntries(string userName, string password, int horseID, string clientVersion);

        /// <summary>
        /// Same signature shape as GetMobileRaceEntries, so only the route name tells the two calls
        /// apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetMobileRaceResults?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        MobileRunnersResult[] GetMobileRaceResults(string userName, string password, int horseID, string clientVersion);

        /// <summary>
        /// Carries four int query variables (horseID, workProfileID, saleID and horseSaleID), each
        /// of which must parse as an integer; the reply is a TextResponse array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetHorseInfoForWorkEntryScreen?u={userName}&p={password}&horseID={horseID}&workProfileID={workProfileID}&saleID={saleID}&horseSaleID={horseSaleID}&v={clientVersion}")]
        TextResponse[] GetHorseInfoForWorkEntryScreen(string userName, string password, int horseID, int workProfileID, int saleID, int horseSaleID, string clientVersion);

        /// <summary>
        /// The query key is dateofarrival while the template variable is {dateofArrival}; WCF
        /// compares template variable names without regard to case, so it still binds to the
        /// DateTime parameter, which is parsed from the query text.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetHorsePretrainingInfo?u={userName}&p={password}&v={clientVersion}&horseID={horseID}&dateofarrival={dateofArrival}")]
        string GetHorsePretrainingInfo(string userName, string password, string clientVersion, int horseID, DateTime dateofArrival);

        /// <summary>
        /// entityID is an int and entityType a string, so one route serves different kinds of
        /// entity; the reply is one NoteRegistryNote rather than the array
        /// GetNoteRegistryNotesForEntity returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetLatestNoteRegistryNoteForEntity?u={userName}&p={password}&entityID={entityID}&entityType={entityType}&v={clientVersion}")]
        NoteRegistryNote GetLatestNoteRegistryNoteForEntity(string userName, string password, int entityID, string entityType, string clientVersion);

        /// <summary>
        /// Returns Nomination records with no argument beyond the common three.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetNominations?u={userName}&p={password}&v={clientVersion}")]
        Nomination[] GetNominations(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Horse records and takes neither the saleID nor the imminent argument that
        /// GetHorses requires.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetNonCurrentHorses?u={userName}&p={password}&v={clientVersion}")]
        Horse[] GetNonCurrentHorses(string userName, string password, string clientVersion);

        /// <summary>
        /// Uses the same entityID and entityType pair as the note registry and photo lookups;
        /// InsertNotes and UpdateNote write the same Note type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetNotesForEntity?u={userName}&p={password}&entityID={entityID}&entityType={entityType}&v={clientVersion}")]
        Note[] GetNotesForEntity(string userName, string password, int entityID, string entityType, string clientVersion);

        /// <summary>
        /// Array form of GetLatestNoteRegistryNoteForEntity, with identical query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetNoteRegistryNotesForEntity?u={userName}&p={password}&entityID={entityID}&entityType={entityType}&v={clientVersion}")]
        NoteRegistryNote[] GetNoteRegistryNotesForEntity(string userName, string password, int entityID, string entityType, string clientVersion);

        /// <summary>
        /// Returns NoteRegistryUser records under the common query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetNoteRegistryUsers?u={userName}&p={password}&v={clientVersion}")]
        NoteRegistryUser[] GetNoteRegistryUsers(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Paddock records; the HorsePaddock type comes from GetHorsePaddocks.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPaddocks?u={userName}&p={password}&v={clientVersion}")]
        Paddock[] GetPaddocks(string userName, string password, string clientVersion);
        
        /// <summary>
        /// Returns Parm records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetParms?u={userName}&p={password}&v={clientVersion}")]
        Parm[] GetParms(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Person records for a saleID; single-person reads go through GetPersonByPersonID
        /// or GetPersonByDebtorNumber.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPeople?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        Person[] GetPeople(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// Takes a personID and returns PersonBooking records.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetBookingsForPerson?u={userName}&p={password}&personID={personID}&v={clientVersion}")]
        PersonBooking[] GetBookingsForPerson(string userName, string password, int personID, string clientVersion);

        /// <summary>
        /// debtorNumber is a string rather than an int, so leading zeros or letters reach the
        /// operation as sent; the reply is one Person.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPersonByDebtorNumber?u={userName}&p={password}&debtorNumber={debtorNumber}&v={clientVersion}")]
        Person GetPersonByDebtorNumber(string userName, string password, string debtorNumber, string clientVersion);
        
        /// <summary>
        /// Int32 is the same type as int, so personID=7 binds to 7 exactly as the int parameters
        /// elsewhere do.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPersonByPersonID?u={userName}&p={password}&personID={personID}&v={clientVersion}")]
        Person GetPersonByPersonID(string userName, string password, Int32 personID, string clientVersion);

        /// <summary>
        /// Returns PersonRole records given a saleID; Role records come separately from GetRoles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPersonRoles?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        PersonRole[] GetPersonRoles(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// Returns Photo records for an entityID and entityType; UploadPhoto and UploadPhotoProper
        /// return the same Photo type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPhotosForEntity?u={userName}&p={password}&entityID={entityID}&entityType={entityType}&v={clientVersion}")]
        Photo[] GetPhotosForEntity(string userName, string password, int entityID, string entityType, string clientVersion);
        
        /// <summary>
        /// Returns Place records with no extra argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPlaces?u={userName}&p={password}&v={clientVersion}")]
        Place[] GetPlaces(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns one Address for a personID; GetAddresses returns an array and takes a saleID
        /// instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPrimaryAddressByPersonID?u={userName}&p={password}&personID={personID}&v={clientVersion}")]
        Address GetPrimaryAddressByPersonID(string userName, string password, int personID, string clientVersion);

        /// <summary>
        /// clientVersion has a C# default of null, which matters only to code compiling against the
        /// interface; over HTTP the value still comes from the v query variable.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetPrivateOwners?u={userName}&p={password}&v={clientVersion}")]
        PrivateOwner[] GetPrivateOwners(string userName, string password, string clientVersion = null);

        /// <summary>
        /// Returns ProcedureHistory records without a horse argument; GetProcedureHistoryForHorse
        /// takes a horseID.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedureHistory?u={userName}&p={password}&v={clientVersion}")]
        ProcedureHistory[] GetProcedureHistory(string userName, string password, string clientVersion);

        /// <summary>
        /// Takes one horseID; each element has the type posted as procedureHistory to the lameness
        /// scoring operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedureHistoryForHorse?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        ProcedureHistory[] GetProcedureHistoryForHorse(string userName, string password, int horseID, string clientVersion);

        /// <summary>
        /// Returns Procedure records; InsertProcedure and UpdateProcedure accept and return the
        /// same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedures?u={userName}&p={password}&v={clientVersion}")]
        Procedure[] GetProcedures(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns ProcedureLinks records; the link histories and intervals are separate calls.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedureLinks?u={userName}&p={password}&v={clientVersion}")]
        ProcedureLinks[] GetProcedureLinks(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns ProcedureLinkHistory records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedureLinkHistories?u={userName}&p={password}&v={clientVersion}")]
        ProcedureLinkHistory[] GetProcedureLinkHistories(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns ProcedureLinkInterval records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedureLinkIntervals?u={userName}&p={password}&v={clientVersion}")]
        ProcedureLinkInterval[] GetProcedureLinkIntervals(string userName, string password, string clientVersion);

        /// <summary>
        /// Takes saleID and imminent as GetHorses does; UpdateProcedurePending and
        /// SyncProceduresPending accept the same ProcedurePending type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProceduresPending?u={userName}&p={password}&v={clientVersion}&saleID={saleID}&imminent={imminent}")]
        ProcedurePending[] GetProceduresPending(string userName, string password, string clientVersion, int saleID, bool imminent);

        /// <summary>
        /// Single-record form: besides procedurePendingID, the template still carries saleID and
        /// imminent, so a client sends the same sale arguments as for the list call.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProceduresPendingByID?u={userName}&p={password}&procedurePendingID={procedurePendingID}&v={clientVersion}&saleID={saleID}&imminent={imminent}")]
        ProcedurePending GetProceduresPendingByID(string userName, string password, int procedurePendingID, string clientVersion, int saleID, bool imminent);

        /// <summary>
        /// Returns ProcedureType records; InsertProcedureType and UpdateProcedureType take and
        /// return the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetProcedureTypes?u={userName}&p={password}&v={clientVersion}")]
        ProcedureType[] GetProcedureTypes(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Race records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetRaces?u={userName}&p={password}&v={clientVersion}")]
        Race[] GetRaces(string userName, string password, string clientVersion);

        /// <summary>
        /// Takes an entityType but no entityID, so unlike GetPhotosForEntity the call is not tied
        /// to one entity.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetRecentPhotosForEntity?u={userName}&p={password}&entityType={entityType}&v={clientVersion}")]
        Photo[] GetRecentPhotosForEntity(string userName, string password, string entityType, string clientVersion);

        /// <summary>
        /// Returns Role records under the common query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetRoles?u={userName}&p={password}&v={clientVersion}")]
        Role[] GetRoles(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns SaleDefinition records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetSaleDefinitions?u={userName}&p={password}&v={clientVersion}")]
        SaleDefinition[] GetSaleDefinitions(string userName, string password, string clientVersion);

        /// <summary>
        /// Takes a horseID and returns Scheme records.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetSchemesForHorse?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        Scheme[] GetSchemesForHorse(string userName, string password, int horseID, string clientVersion);
        
        /// <summary>
        /// Returns ServiceDetail records under the common query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetServiceDetails?u={userName}&p={password}&v={clientVersion}")]
        ServiceDetail[] GetServiceDetails(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns Share records for a saleID; GetSharesForHorse takes a horseID instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetShares?u={userName}&p={password}&v={clientVersion}&saleID={saleID}")]
        Share[] GetShares(string userName, string password, string clientVersion, int saleID);

        /// <summary>
        /// Takes one horseID; InsertShares, UpdateShares and InsertOrUpdateShares post the same
        /// Share type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetSharesForHorse?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        Share[] GetSharesForHorse(string userName, string password, int horseID, string clientVersion);

        /// <summary>
        /// Returns one HorseSoldInformation object for a horseID.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetSoldInformationForHorse?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        HorseSoldInformation GetSoldInformationForHorse(string userName, string password, int horseID, string clientVersion);

        /// <summary>
        /// Returns StallionBooking records, a different type from the PersonBooking records of
        /// GetBookingsForPerson.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetStallionBookings?u={userName}&p={password}&v={clientVersion}")]
        StallionBooking[] GetStallionBookings(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns StudCategory records under the common query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetStudCategories?u={userName}&p={password}&v={clientVersion}")]
        StudCategory[] GetStudCategories(string userName, string password, string clientVersion);

        /// <summary>
        /// treatmentDate is a DateTime and mode an int, both parsed from query text; the contract
        /// gives mode no named values.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetTreatmentInternal?u={userName}&p={password}&treatmentDate={treatmentDate}&mode={mode}&v={clientVersion}")]
        Treatment[] GetTreatmentInternal(string userName, string password, DateTime treatmentDate, int mode, string clientVersion);

        /// <summary>
        /// Adds a viewBy string to the date and whoAmI arguments of GetServeSchedules; all three
        /// serve schedule routes return ServeScheduleWeb arrays.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetServeScheduleForViewBy?u={userName}&p={password}&date={date}&whoAmI={whoAmI}&viewBy={viewBy}&v={clientVersion}")]
        ServeScheduleWeb[] GetServeScheduleForViewBy(string userName, string password, DateTime date, int whoAmI, string viewBy, string clientVersion);

        /// <summary>
        /// Takes a date and a whoAmI int; GetServeSchedule drops whoAmI and
        /// GetServeScheduleForViewBy adds viewBy.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetServeSchedules?u={userName}&p={password}&date={date}&whoAmI={whoAmI}&v={clientVersion}")]
        ServeScheduleWeb[] GetServeSchedules(string userName, string password, DateTime date, int whoAmI, string clientVersion);

        /// <summary>
        /// Takes only the date, whose query key date binds to the DateTime parameter of that name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetServeSchedule?u={userName}&p={password}&date={date}&v={clientVersion}")]
        ServeScheduleWeb[] GetServeSchedule(string userName, string password, DateTime date, string clientVersion);

        /// <summary>
        /// Returns StallionStub records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAllStallions?u={userName}&p={password}&v={clientVersion}")]
        StallionStub[] GetAllStallions(string userName, string password, string clientVersion);

        /// <summary>
        /// Same StallionStub element type and arguments as GetAllStallions; only the route differs.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAllStandingStallion?u={userName}&p={password}&v={clientVersion}")]
        StallionStub[] GetAllStandingStallion(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns WorkProfile records with no filter argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetWorkProfiles?u={userName}&p={password}&v={clientVersion}")]
        WorkProfile[] GetWorkProfiles(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns WorkProfileCommentFragment records under the common query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetWorkProfileCommentFragments?u={userName}&p={password}&v={clientVersion}")]
        WorkProfileCommentFragment[] GetWorkProfileCommentFragments(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns WorkProfileItemsReminder records; single reminders are posted through
        /// InsertOrUpdateWorkProfileItemsReminder.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetWorkProfileItemsReminders?u={userName}&p={password}&v={clientVersion}")]
        WorkProfileItemsReminder[] GetWorkProfileItemsReminders(string userName, string password, string clientVersion);

        /// <summary>
        /// Returns WorkProfileFilter records under the common query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetWorkProfileFilters?u={userName}&p={password}&v={clientVersion}")]
        WorkProfileFilter[] GetWorkProfileFilters(string userName, string password, string clientVersion);

        /// <summary>
        /// Posts one TalrotoAudit as the audit body member and receives one TalrotoAudit in reply.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertTalrotoAudit")]
        TalrotoAudit InsertTalrotoAudit(string userName, string password, TalrotoAudit audit, string clientVersion);

        /// <summary>
        /// The body member is named h after the parameter, so the JSON must read
        /// {"userName":...,"password":...,"h":{...},"clientVersion":...}; a member under any other
        /// key would not bind to h.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertHorse")]
        Horse InsertHorse(string userName, string password, Horse h, string clientVersion);

        /// <summary>
        /// One route covers both insert and update of a FloatTrainer, and it returns a
        /// FloatTrainer.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertOrUpdateFloatTrainer")]
        FloatTrainer InsertOrUpdateFloatTrainer(string userName, string password, FloatTrainer floatTrainer, string clientVersion);

        /// <summary>
        /// Posts a Note array as the notes member and returns a Note array; an empty JSON array []
        /// is a valid value for the member.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertNotes")]
        Note[] InsertNotes(string userName, string password, Note[] notes, string clientVersion);

        /// <summary>
        /// Posts one NoteRegistryNote under the member name noteRegistryNote and returns one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertNoteRegistryNote")]
        NoteRegistryNote InsertNoteRegistryNote(string userName, string password, NoteRegistryNote noteRegistryNote, string clientVersion);

        /// <summary>
        /// Posts a Procedure under the member procedure and returns a Procedure; UpdateProcedure
        /// uses the same body shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertProcedure")]
        Procedure InsertProcedure(string userName, string password, Procedure procedure, string clientVersion);

        /// <summary>
        /// The body member is pp, matching the parameter name, so the JSON must use "pp" as the key
        /// for the ProcedurePending object.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertProcedurePending")]
        ProcedurePending InsertProcedurePending(string userName, string password, ProcedurePending pp, string clientVersion);

        /// <summary>
        /// Posts and returns LinkedProcedureAddItems arrays, with the body member named
        /// linkedProcedures.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertLinkedProcedures")]
        LinkedProcedureAddItems[] InsertLinkedProcedures(string userName, string password, LinkedProcedureAddItems[] linkedProcedures, string clientVersion);

        /// <summary>
        /// One route covers insert and update of a WorkProfileItemsReminder, returning the same
        /// type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertOrUpdateWorkProfileItemsReminder")]
        WorkProfileItemsReminder InsertOrUpdateWorkProfileItemsReminder(string userName, string password, WorkProfileItemsReminder workProfileItemsReminder, string clientVersion);

        /// <summary>
        /// Batch form of InsertProcedurePending: the member procedurePendings is an array, and the
        /// reply is an array of the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertProcedurePendings")]
        ProcedurePending[] InsertProcedurePendings(string userName, string password, ProcedurePending[] procedurePendings, string clientVersion);

        /// <summary>
        /// Posts a ProcedureType under the member name procedureType and returns one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertProcedureType")]
        ProcedureType InsertProcedureType(string userName, string password, ProcedureType procedureType, string clientVersion);

        /// <summary>
        /// Posts a Share array under shares; UpdateShares and InsertOrUpdateShares take the
        /// identical body shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertShares")]
        Share[] InsertShares(string userName, string password, Share[] shares, string clientVersion);

        /// <summary>
        /// Sign-in is a GET with credentials in the query, as in /LogIn?u=...&amp;p=...&amp;v=... ;
        /// the reply is an AldeTroUserSettings object, and the other calls still send u and p
        /// themselves.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/LogIn?u={userName}&p={password}&v={clientVersion}")]
        AldeTroUserSettings LogIn(string userName, string password, string clientVersion);

        /// <summary>
        /// Several primitive body members sit side by side: horseID as a JSON number, microchip,
        /// name, sire and dam as strings, and dob as a DateTime, which DataContractJsonSerializer
        /// expects in the "\/Date(milliseconds)\/" form, where "\/Date(0)\/" is the Unix epoch in
        /// UTC.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/MatchHorse")]
        Horse MatchHorse(string userName, string password, int horseID, string microchip, string name, string sire, string dam, DateTime dob, string clientVersion);

        /// <summary>
        /// As with GetPrivateOwners, clientVersion has a C# default of null that affects only
        /// interface callers; searchString is bound from the query.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SearchPeople?u={userName}&p={password}&searchString={searchString}&v={clientVersion}")]
        Person[] SearchPeople(string userName, string password, string searchString, string clientVersion = null);

        /// <summary>
        /// Takes a searchString query variable and returns FloatTrainer records.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SearchRisaTrainers?u={userName}&p={password}&searchString={searchString}&v={clientVersion}")]
        FloatTrainer[] SearchRisaTrainers(string userName, string password, string searchString, string clientVersion);

        /// <summary>
        /// Same body shape as InsertHorse, with the Horse under the member h, returning a Horse.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateHorse")]
        Horse UpdateHorse(string userName, string password, Horse h, string clientVersion);

        /// <summary>
        /// Mixes an int, two DateTime values and a string in one wrapped body; the members are
        /// named horseid, shortlisteddate, shortlistButtonValue and recordedDate after the
        /// parameters, horseid in lower case.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShortListHorse")]
        Horse ShortListHorse(string userName, string password, int horseid, DateTime shortlisteddate, string shortlistButtonValue, DateTime recordedDate, string clientVersion);

        /// <summary>
        /// Posts a Horse under the member h, as UpdateHorse does, but on its own route.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateHorseTrainer")]
        Horse UpdateHorseTrainer(string userName, string password, Horse h, string clientVersion);

        /// <summary>
        /// The body shape matches AddLamenessScoring: a procedureHistory object plus a lamenesses
        /// array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateLamenessScoring")]
        LamenessPackaged UpdateLamenessScoring(string userName, string password, ProcedureHistory procedureHistory, Lameness[] lamenesses, string clientVersion);
        
        /// <summary>
        /// Posts one Note under the member note and returns one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateNote")]
        Note UpdateNote(string userName, string password, Note note, string clientVersion);

        /// <summary>
        /// Uses the same member name note as UpdateNote but for a NoteRegistryNote, so the route
        /// alone decides which type the body is read as.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateNoteRegistryNote")]
        NoteRegistryNote UpdateNoteRegistryNote(string userName, string password, NoteRegistryNote note, string clientVersion);

        /// <summary>
        /// Posts a Procedure under the member procedure, the same key InsertProcedure uses.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateProcedure")]
        Procedure UpdateProcedure(string userName, string password, Procedure procedure, string clientVersion);

        /// <summary>
        /// Posts the ProcedurePending under the member pp, as InsertProcedurePending does.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateProcedurePending")]
        ProcedurePending UpdateProcedurePending(string userName, string password, ProcedurePending pp, string clientVersion);

        /// <summary>
        /// Posts a ProcedureType under procedureType and returns the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateProcedureType")]
        ProcedureType UpdateProcedureType(string userName, string password, ProcedureType procedureType, string clientVersion);

        /// <summary>
        /// Posts an array body under shares and returns an array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UpdateShares")]
        Share[] UpdateShares(string userName, string password, Share[] shares, string clientVersion);

        /// <summary>
        /// Batch insert-or-update: one shares array member in, one Share array out.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/InsertOrUpdateShares")]
        Share[] InsertOrUpdateShares(string userName, string password, Share[] shares, string clientVersion);
        
        /// <summary>
        /// The method has the same name as its return type, CloudStorageInfo, which C# permits
        /// here; the route is /CloudStorageInfo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CloudStorageInfo?u={userName}&p={password}&v={clientVersion}")]
        CloudStorageInfo CloudStorageInfo(string userName, string password, string clientVersion);

        /// <summary>
        /// photoID is an int query variable, and the string reply is serialized as a JSON string
        /// literal; UnexpirePhoto takes a cloudToken string next to a photoID.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetCloudToken?u={userName}&p={password}&photoID={photoID}&v={clientVersion}")]
        string GetCloudToken(string userName, string password, int photoID, string clientVersion);

        /// <summary>
        /// currencycode is a lower-case string query variable, and the reply is a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetCurrencySymbol?u={userName}&p={password}&currencycode={currencycode}&v={clientVersion}")]
        string GetCurrencySymbol(string userName, string password, string currencycode, string clientVersion);

        /// <summary>
        /// No ResponseFormat is given, so the reply uses the endpoint's default format rather than
        /// the explicit JSON most routes set; the request is a JSON body with the Photo under the
        /// member photo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, UriTemplate = "/UploadPhotoProper")]
        Photo UploadPhotoProper(string userName, string password, Photo photo, string clientVersion);

        /// <summary>
        /// All the photo metadata and the file itself travel as separate body members; width,
        /// height and saleID are int?, so JSON null is accepted for them, and fileContents is a
        /// string, so the file must be sent as text.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/UploadPhoto")]
        Photo UploadPhoto(string userName, string password, int entityID, string entityType, DateTime photoDate, string extension, string fileType, string title, string originalFileName, int fromID, int? width, int? height, string fileContents, string clientVersion, int? saleID);

        /// <summary>
        /// A void POST with no ResponseFormat; it returns nothing and reads photoID, cloudToken and
        /// the credentials from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, UriTemplate = "/UnexpirePhoto")]
        void UnexpirePhoto(string userName, string password, int photoID, string cloudToken, string clientVersion);

        /// <summary>
        /// Posts ProcedurePending records under the member syncStubs with a void return, so no data
        /// comes back, unlike InsertProcedurePendings, which returns its array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, UriTemplate = "/SyncProceduresPending")]
        void SyncProceduresPending(string userName, string password, ProcedurePending[] syncStubs, string clientVersion);

        /// <summary>
        /// Posts a SyncPayload under the member payload and returns one, so the same type carries
        /// data in both directions; the parameter type is written with its full Sync namespace.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SyncEntities")]
        SyncPayload SyncEntities(string userName, string password, AldeTro.Sync.SyncPayload payload, string clientVersion);

        /// <summary>
        /// A read sent as POST because its AdHocValueList argument is a whole object, which the
        /// query-string converter cannot carry; the element type resolves through the using alias
        /// to the Composites AdHocValueListValue.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetAdHocValueListValues")]
        AdHocValueListValue[] GetAdHocValueListValues(string userName, string password, AdHocValueList adHocValueList, string clientVersion);
     
        /// <summary>
        /// Also a POST read, taking the report, the parameterFields array and
        /// parameterDictionaryJson, a string holding JSON that is therefore encoded twice: the
        /// object {"a":1} is sent as the string "{\"a\":1}". The rows resolve through the alias to
        /// the Composites AdHocReportDataRow.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAdHocReportData")]
        AdHocReportDataRow[] GetAdHocReportData(string userName, string password, AdHocReport adHocReport, AdHocReportParameter[] parameterFields, string parameterDictionaryJson, string clientVersion);

        /// <summary>
        /// Takes a horseID in the query and returns one CareerStatsSummary, resolved through the
        /// using alias to the Composites type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetCareerStatsSummary?u={userName}&p={password}&horseID={horseID}&v={clientVersion}")]
        CareerStatsSummary GetCareerStatsSummary(string userName, string password, int horseID, string clientVersion);
    }
}
