using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace AldeTro.Services
{
	/// <summary>
	/// Calls the methods of a SOAP 1.1 web service at Url, one HTTP request per call.
	/// </summary>
	public abstract class SoapHttpClient : IDisposable
	{
		private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		private readonly HttpClient Http = new HttpClient();

		private readonly XNamespace ServiceNamespace;

		protected SoapHttpClient(string url, string serviceNamespace)
		{
			Url = url;
			ServiceNamespace = serviceNamespace;
		}

		/// <summary>
		/// The address of the service.
		/// </summary>
		public string Url { get; set; }

		/// <summary>
		/// Posts the method with its parameters, in order, and returns the method's result
		/// element ({namespace}{method}Result). A SOAP fault is thrown as a FaultException with
		/// the fault's text; any other failed status as an HttpRequestException.
		/// </summary>
		protected XElement Invoke(string method, params (string Name, object Value)[] parameters)
		{
			var envelope = new XElement(Soap + "Envelope",
				new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
				new XElement(Soap + "Body",
					new XElement(ServiceNamespace + method,
						parameters.Select(p => new XElement(ServiceNamespace + p.Name, ToXmlText(p.Value))))));

			using (var request = new HttpRequestMessage(HttpMethod.Post, Url))
			{
				request.Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
				request.Headers.Add("SOAPAction", "\"" + ServiceNamespace.NamespaceName + method + "\"");

				using (var response = Http.Send(request))
				{
					// SOAP 1.1 sends a fault with status 500.
					if (response.StatusCode != HttpStatusCode.InternalServerError)
						response.EnsureSuccessStatusCode();

					var body = XDocument.Load(response.Content.ReadAsStream()).Root.Element(Soap + "Body");

					var fault = body.Element(Soap + "Fault");
					if (fault != null)
						throw new FaultException((string)fault.Element("faultstring"));

					return body.Element(ServiceNamespace + method + "Response").Element(ServiceNamespace + method + "Result");
				}
			}
		}

		/// <summary>
		/// Reads a data set or data table written as an XML schema followed by a diffgram.
		/// </summary>
		protected static T ReadData<T>(XElement result) where T : IXmlSerializable, new()
		{
			var data = new T();
			using (var reader = result.CreateReader())
			{
				reader.MoveToContent();
				data.ReadXml(reader);
			}
			return data;
		}

		private static string ToXmlText(object value)
		{
			switch (value)
			{
				case DateTime date:
					return XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind);
				case int number:
					return XmlConvert.ToString(number);
				default:
					return Convert.ToString(value);
			}
		}

		public void Dispose()
		{
			Http.Dispose();
		}
	}
}
