using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using AldeTro.Services.RacingData;
using AldeTro.Services.Treatments;
using Xunit;

namespace AldeTro.Tests.UI
{
    public class SoapClientTests
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Service = "http://vendor.example/";

        /// <summary>
        /// A SOAP 1.1 response whose result element holds the data set or table as schema and
        /// diffgram, as the service writes it.
        /// </summary>
        static string Response(string method, IXmlSerializable data)
        {
            var writer = new StringWriter();
            using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { NewLineHandling = NewLineHandling.Entitize, OmitXmlDeclaration = true }))
            {
                xml.WriteStartElement("soap", "Envelope", Soap.NamespaceName);
                xml.WriteStartElement("soap", "Body", Soap.NamespaceName);
                xml.WriteStartElement(method + "Response", Service.NamespaceName);
                xml.WriteStartElement(method + "Result", Service.NamespaceName);
                data.WriteXml(xml);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            return writer.ToString();
        }

        static XElement Call(LoopbackServer server, string method)
        {
            var request = server.Requests.Single();
            Assert.Equal("POST", request.Method);
            Assert.Equal("\"http://vendor.example/" + method + "\"", request.Headers["SOAPAction"]);
            Assert.StartsWith("text/xml", request.Headers["Content-Type"]);
            return XDocument.Parse(request.Body).Root.Element(Soap + "Body").Element(Service + method);
        }

        [Fact]
        public void RacingDataSendsTheRaceAndReadsTheRaceAndRunnerTables()
        {
            var fields = new DataSet("Fields");
            var race = fields.Tables.Add("Race");
            race.Columns.Add("RaceName", typeof(string));
            race.Columns.Add("PrizeMoney", typeof(string));
            race.Rows.Add("R3 Maiden Plate", "$20,000");
            var runners = fields.Tables.Add("Runners");
            runners.Columns.Add("Caption", typeof(string));
            runners.Columns.Add("Details", typeof(string));
            runners.Columns.Add("RaceEntryCode", typeof(int));
            runners.Rows.Add("1 Bold Runner", "Barrier 4\r\nJockey A. Rider", 551);

            using (var server = new LoopbackServer(200, "text/xml; charset=utf-8", Response("GetMobileFieldsDS", fields)))
            using (var service = new RacingDataService { Url = server.Url + "RacingData.asmx" })
            {
                var ds = service.GetMobileFieldsDS(9001, 452);

                var call = Call(server, "GetMobileFieldsDS");
                Assert.Equal("/RacingData.asmx", server.Requests[0].Path);
                Assert.Equal("9001", call.Element(Service + "raceID").Value);
                Assert.Equal("452", call.Element(Service + "serviceProviderID").Value);

                Assert.Equal("R3 Maiden Plate", (string)ds.Tables[0].Rows[0][0]);
                Assert.Equal("$20,000", (string)ds.Tables[0].Rows[0][1]);
                Assert.Equal("Barrier 4\r\nJockey A. Rider", (string)ds.Tables[1].Rows[0][1]);
                Assert.Equal(551, (int)ds.Tables[1].Rows[0][2]);
            }
        }

        [Fact]
        public void TreatmentsSendTheDateRangeAndReadDatesAndNulls()
        {
            var table = new DataTable("Treatments");
            foreach (var column in new[] { "Provider", "Name", "Microchip", "WorksheetMessage", "Comments", "ProcedureDescription", "ProcedureTypeName", "Practitioner" })
                table.Columns.Add(column, typeof(string));
            table.Columns.Add("ProcedureDate", typeof(DateTime));
            table.Columns.Add("DateClear", typeof(DateTime));
            var row = table.NewRow();
            row["Name"] = "Bold Runner";
            row["ProcedureDate"] = new DateTime(2024, 3, 1);
            table.Rows.Add(row);

            using (var server = new LoopbackServer(200, "text/xml; charset=utf-8", Response("TreatmentsForGridExternalRange", table)))
            using (var service = new TreatmentService { Url = server.Url })
            {
                var result = service.TreatmentsForGridExternalRange(452, new DateTime(2024, 2, 15), new DateTime(2024, 3, 15), 2);

                var call = Call(server, "TreatmentsForGridExternalRange");
                Assert.Equal("452", call.Element(Service + "serviceProviderID").Value);
                Assert.Equal(new DateTime(2024, 2, 15), XmlConvert.ToDateTime(call.Element(Service + "from").Value, XmlDateTimeSerializationMode.Unspecified));
                Assert.Equal(new DateTime(2024, 3, 15), XmlConvert.ToDateTime(call.Element(Service + "to").Value, XmlDateTimeSerializationMode.Unspecified));
                Assert.Equal("2", call.Element(Service + "treatmentType").Value);

                var read = result.Rows.Cast<DataRow>().Single();
                Assert.Equal("Bold Runner", read["Name"]);
                Assert.Equal(new DateTime(2024, 3, 1), ((DateTime)read["ProcedureDate"]).Date);
                Assert.IsType<DBNull>(read["DateClear"]);
                Assert.IsType<DBNull>(read["Provider"]);
            }
        }

        [Fact]
        public void AFaultIsThrownWithItsText()
        {
            var fault = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", "Race not found"))));

            using (var server = new LoopbackServer(500, "text/xml; charset=utf-8", fault.ToString()))
            using (var service = new RacingDataService { Url = server.Url })
            {
                var ex = Assert.Throws<FaultException>(() => service.GetMobileFieldsDS(1, 2));
                Assert.Equal("Race not found", ex.Message);
            }
        }
    }
}
