// Talroto replacement, written from the app's calls to the maker's library: the JSON-over-HTTP client.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talroto.Net
{
	/// <summary>
	/// A synchronous JSON-over-HTTP client for one URL: GET with the query parameters, POST with a
	/// JSON body, the response read as JSON. Both use the given serializer settings. HTTP goes
	/// through the system's default handler, so the proxy and certificate settings of the
	/// environment apply.
	/// </summary>
	public class JsonClient
	{
		readonly string Url;
		readonly JsonSerializerSettings Settings;

		/// <summary>
		/// Initialises a new instance for the given URL (without a query).
		/// </summary>
		public JsonClient(string url, JsonSerializerSettings settings)
		{
			Url = url ?? throw new ArgumentNullException(nameof(url));
			Settings = settings ?? new JsonSerializerSettings();
		}

		/// <summary>
		/// The query parameters sent with <see cref="Get{T}"/>.
		/// </summary>
		public UrlQueryBuilder Query { get; } = new UrlQueryBuilder();

		/// <summary>
		/// Sends a GET of the URL with the query and reads the response as a T.
		/// </summary>
		/// <exception cref="HttpRequestException">The server answered with an error; the message
		/// holds the server's text.</exception>
		public T Get<T>()
		{
			return Send<T>(new HttpRequestMessage(HttpMethod.Get, Url + Query));
		}

		/// <summary>
		/// Sends a POST of the body, as JSON, to the URL and reads the response as a T. For a WCF
		/// wrapped request the body is an object whose property names are the parameter names.
		/// </summary>
		/// <exception cref="HttpRequestException">The server answered with an error; the message
		/// holds the server's text.</exception>
		public T Post<T>(object body)
		{
			return Send<T>(PostRequest(body));
		}

		/// <summary>
		/// Sends a POST of the body, as JSON, to the URL, ignoring any response body.
		/// </summary>
		/// <exception cref="HttpRequestException">The server answered with an error; the message
		/// holds the server's text.</exception>
		public void Post(object body)
		{
			Send<object>(PostRequest(body), read: false);
		}

		HttpRequestMessage PostRequest(object body)
		{
			var json = JsonConvert.SerializeObject(body, Settings);
			return new HttpRequestMessage(HttpMethod.Post, Url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
		}

		T Send<T>(HttpRequestMessage request, bool read = true)
		{
			request.Headers.Accept.ParseAdd("application/json");

			// One client per call, so each call picks up the current default proxy.
			using (var http = new HttpClient())
			using (request)
			using (var response = http.Send(request))
			{
				if (!response.IsSuccessStatusCode)
				{
					var text = ReadText(response);
					throw new HttpRequestException(
						$"{(int)response.StatusCode} ({response.ReasonPhrase}) from {request.Method} {Url}: {text}",
						null,
						response.StatusCode);
				}

				if (!read)
					return default(T);

				using (var reader = new JsonTextReader(new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8)))
					return JsonSerializer.Create(Settings).Deserialize<T>(reader);
			}
		}

		/// <summary>
		/// The response body as text; a body that is a single JSON string gives that string.
		/// </summary>
		static string ReadText(HttpResponseMessage response)
		{
			string text;
			using (var reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8))
				text = reader.ReadToEnd();

			try
			{
				if (JToken.Parse(text) is JValue value && value.Type == JTokenType.String)
					return (string)value;
			}
			catch (JsonReaderException)
			{
			}
			return text;
		}
	}
}
