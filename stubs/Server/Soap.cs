// Stands in for the two SOAP services: racing data (GetMobileFieldsDS) and treatments (TreatmentsForGridExternalRange).
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace AldeTro.Server
{
	/// <summary>
	/// SOAP 1.1 services, answered on any path (the clients choose it) for a POST with
	/// Content-Type text/xml. Both services use the namespace of src/Services/RacingData/SqlDbType.cs,
	/// and answer a DataSet or DataTable the way .NET web services do: its IXmlSerializable.WriteXml
	/// (an inline xs:schema, then a diffgr:diffgram of the rows) inside the result element, read back
	/// with IXmlSerializable.ReadXml on that element (src/Services/SoapHttpClient.cs). Line breaks in
	/// values are written as character references, so a "\r" survives.
	///
	/// Request (SOAPAction "http://vendor.example/GetMobileFieldsDS"):
	///   &lt;soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"&gt;&lt;soap:Body&gt;
	///     &lt;GetMobileFieldsDS xmlns="http://vendor.example/"&gt;&lt;raceID&gt;int&lt;/raceID&gt;&lt;serviceProviderID&gt;int&lt;/serviceProviderID&gt;&lt;/GetMobileFieldsDS&gt;
	///   &lt;/soap:Body&gt;&lt;/soap:Envelope&gt;
	/// Response: &lt;soap:Body&gt;&lt;GetMobileFieldsDSResponse xmlns="http://vendor.example/"&gt;&lt;GetMobileFieldsDSResult&gt;
	///   DataSet "MobileFields": table "Race" (RaceName, PrizeMoney: string; one row) and table "Runners"
	///   (Caption, Text: string, lines separated by "\r\n"; RaceEntryCode: int, the NominationID)
	///   &lt;/GetMobileFieldsDSResult&gt;&lt;/GetMobileFieldsDSResponse&gt;&lt;/soap:Body&gt;
	///
	/// Request (SOAPAction "http://vendor.example/TreatmentsForGridExternalRange"):
	///   &lt;TreatmentsForGridExternalRange xmlns="http://vendor.example/"&gt;&lt;serviceProviderID&gt;int&lt;/serviceProviderID&gt;
	///   &lt;from&gt;xs:dateTime&lt;/from&gt;&lt;to&gt;xs:dateTime&lt;/to&gt;&lt;treatmentType&gt;int (1 warnings, 2 not cleared,
	///   3 procedures, 4 worksheet)&lt;/treatmentType&gt;&lt;/TreatmentsForGridExternalRange&gt;
	/// Response: &lt;TreatmentsForGridExternalRangeResponse xmlns="http://vendor.example/"&gt;&lt;TreatmentsForGridExternalRangeResult&gt;
	///   DataTable "Treatments": Provider, Name, Microchip, WorksheetMessage, Comments, ProcedureDescription,
	///   ProcedureTypeName, Practitioner (string) and ProcedureDate, DateClear (dateTime, no offset); a
	///   missing value is DBNull
	///   &lt;/TreatmentsForGridExternalRangeResult&gt;&lt;/TreatmentsForGridExternalRangeResponse&gt;
	///
	/// Errors are answered 500 with a soap:Fault whose faultstring is the message.
	/// </summary>
	sealed class Soap
	{
		/// <summary>
		/// The services' XML namespace.
		/// </summary>
		public const string Namespace = "http://vendor.example/";

		const string Envelope = "http://schemas.xmlsoap.org/soap/envelope/";

		readonly Store Store;

		/// <summary>
		/// Creates the services over the store.
		/// </summary>
		public Soap(Store store)
		{
			Store = store;
		}

		/// <summary>
		/// Whether the request is a SOAP call.
		/// </summary>
		public static bool IsSoap(HttpRequest request)
		{
			return HttpMethods.IsPost(request.Method) && (request.ContentType ?? string.Empty).StartsWith("text/xml", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Answers one SOAP call.
		/// </summary>
		public async Task Handle(HttpContext http)
		{
			var buffer = new MemoryStream();
			string operation = null;
			try
			{
				var envelope = await XDocument.LoadAsync(http.Request.Body, LoadOptions.None, http.RequestAborted);
				var call = envelope.Root.Element(XName.Get("Body", Envelope))?.Elements().FirstOrDefault()
					?? throw new ApiException(400, "No soap:Body element.");
				operation = call.Name.LocalName;
				string Arg(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? throw new ApiException(400, "Missing " + name + ".");
				Provider ProviderArg()
				{
					var id = int.Parse(Arg("serviceProviderID"), CultureInfo.InvariantCulture);
					return Store.Providers.TryGetValue(Math.Abs(id), out var p) ? p : throw new ApiException(400, "Unknown service provider " + id + ".");
				}

				using var w = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize });
				w.WriteStartDocument();
				w.WriteStartElement("soap", "Envelope", Envelope);
				w.WriteStartElement("soap", "Body", Envelope);
				w.WriteStartElement(operation + "Response", Namespace);
				w.WriteStartElement(operation + "Result", Namespace);
				lock (Store.Gate)
				{
					switch (operation)
					{
						case "GetMobileFieldsDS":
							((IXmlSerializable)Racing.Fields(ProviderArg(), int.Parse(Arg("raceID"), CultureInfo.InvariantCulture))).WriteXml(w);
							break;
						case "TreatmentsForGridExternalRange":
							((IXmlSerializable)Treatments(ProviderArg(), XmlConvert.ToDateTime(Arg("from"), XmlDateTimeSerializationMode.Unspecified),
								XmlConvert.ToDateTime(Arg("to"), XmlDateTimeSerializationMode.Unspecified),
								int.Parse(Arg("treatmentType"), CultureInfo.InvariantCulture))).WriteXml(w);
							break;
						default:
							throw new ApiException(400, "Unknown operation " + operation + ".");
					}
				}
				w.WriteEndDocument();
			}
			catch (Exception x) when (x is ApiException or XmlException or FormatException)
			{
				buffer = Fault(x.Message);
				http.Response.StatusCode = 500;
			}
			http.Response.ContentType = "text/xml; charset=utf-8";
			buffer.Position = 0;
			await buffer.CopyToAsync(http.Response.Body);
		}

		static MemoryStream Fault(string message)
		{
			var buffer = new MemoryStream();
			var soap = XNamespace.Get(Envelope);
			new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Envelope),
				new XElement(soap + "Body", new XElement(soap + "Fault",
					new XElement("faultcode", "soap:Server"),
					new XElement("faultstring", message))))).Save(buffer);
			return buffer;
		}

		/// <summary>
		/// The provider's treatments between the two dates: 1 warnings (treatments with a clearance
		/// period), 2 not cleared (those still not clear at the end date), 3 procedures (every
		/// treatment), 4 worksheet (pending procedures due in the range).
		/// </summary>
		static DataTable Treatments(Provider p, DateTime from, DateTime to, int type)
		{
			var table = new DataTable("Treatments");
			foreach (var name in new[] { "Provider", "Name", "Microchip", "WorksheetMessage", "Comments", "ProcedureDescription", "ProcedureTypeName", "Practitioner" })
				table.Columns.Add(name, typeof(string));
			foreach (var name in new[] { "ProcedureDate", "DateClear" })
				table.Columns.Add(name, typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;

			var end = to.Date.AddDays(1);
			var rows = type == 4
				? p.Table("ProceduresPending").Where(pp => !Wire.Bool(pp["Expired"]) && Wire.Int(pp["ProcedureHistoryID"]) == 0)
				: p.Table("ProcedureHistory").Where(ph => !Wire.Bool(ph["Expired"]));
			foreach (var row in rows)
			{
				var date = Wire.DateOrMin(row["ProcedureDate"]);
				if (date < from.Date || date >= end)
					continue;
				var procedure = p.Find("Procedures", Wire.Int(row["ProcedureID"]));
				var daysToClear = Wire.Int(procedure?["DaysToClear"]);
				DateTime? clear = daysToClear > 0 ? date.Date.AddDays(daysToClear) : null;
				if ((type == 1 && clear == null) || (type == 2 && !(clear >= end)))
					continue;
				var horse = p.Find("Horses", Wire.Int(row["HorseID"]));
				var procedureType = procedure == null ? null : p.Find("ProcedureTypes", Wire.Int(procedure["ProcedureTypeID"]));
				table.Rows.Add(
					Wire.Str(p.Find("People", Wire.Int(row["ProviderID"]))?["DisplayName"]) ?? p.Name,
					Wire.Str(horse?["Name"]),
					Wire.Str(horse?["Microchip"]),
					Wire.Str(row["WorksheetMessage"]) ?? Wire.Str(procedure?["FormattedWorksheetMessage"]),
					Wire.Str(row["Comments"]),
					Wire.Str(procedure?["Description"]),
					Wire.Str(procedureType?["ProcedureTypeName"]),
					Wire.Str(p.Find("People", Wire.Int(row["PerformedByID"]))?["DisplayName"]),
					date,
					clear.HasValue ? clear.Value : DBNull.Value);
			}
			return table;
		}
	}
}
