using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AldeTro.Api.Client.JsonConverters;
using Newtonsoft.Json;
using Talroto.Net;
using Xunit;

namespace AldeTro.Tests.TalrotoLibrary
{
	public class JsonClientTests
	{
		public class Reply
		{
			public int ID { get; set; }
			public DateTime When { get; set; }
			public Dictionary<string, int> IDs { get; set; }
		}

		// The settings AldeTroJsonApiClient gives every client.
		static JsonSerializerSettings AppSettings()
		{
			var s = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate };
			s.Converters.Add(new AldeTroJsonApiDateTimeConverter());
			s.Converters.Add(new DataContractDictionaryConverter());
			return s;
		}

		static readonly DateTime When = new DateTime(2023, 11, 14, 22, 13, 20);
		const string WhenJson = @"""\/Date(1700000000000)\/""";

		[Fact]
		public async Task GetSendsTheQueryAndReadsDatesAndKeyValueDictionaries()
		{
			using (var server = new OneRequestServer(200, @"{""ID"":7,""When"":" + WhenJson + @",""IDs"":[{""Key"":""horse"",""Value"":5}]}"))
			{
				var client = new JsonClient(server.Url + "GetThing", AppSettings());
				client.Query.Parameters["u"] = "a b&c";
				client.Query.Parameters["id"] = 3;
				client.Query.Parameters["flag"] = true;
				client.Query.Parameters["none"] = null;

				var reply = client.Get<Reply>();
				var request = await server.Request;

				Assert.Equal("GET /GetThing?u=a%20b%26c&id=3&flag=true", request.Method + " " + request.Url);
				Assert.Equal(7, reply.ID);
				Assert.Equal(When, reply.When);
				Assert.Equal(DateTimeKind.Unspecified, reply.When.Kind);
				Assert.Equal(5, reply.IDs["horse"]);
			}
		}

		[Fact]
		public async Task PostSendsTheWrappedBodyWithDefaultsLeftOut()
		{
			using (var server = new OneRequestServer(200, @"{""ID"":9}"))
			{
				var client = new JsonClient(server.Url + "InsertThing", AppSettings());

				var reply = client.Post<Reply>(new { UserName = "u", when = When, count = 0, ClientVersion = "1.0" });
				var request = await server.Request;

				Assert.Equal("POST /InsertThing", request.Method + " " + request.Url);
				Assert.StartsWith("application/json", request.ContentType);
				Assert.Equal(@"{""UserName"":""u"",""when"":" + WhenJson + @",""ClientVersion"":""1.0""}", request.Body);
				Assert.Equal(9, reply.ID);
			}
		}

		[Theory]
		[InlineData(400, @"""Log in failure. Please check UserID and Password.""", "Log in failure. Please check UserID and Password.")]
		[InlineData(500, "Emulatee userID does not exist", "Emulatee userID does not exist")]
		public void AnErrorResponseThrowsWithTheServersText(int status, string body, string expected)
		{
			using (var server = new OneRequestServer(status, body))
			{
				var client = new JsonClient(server.Url + "LogIn", AppSettings());

				var ex = Assert.Throws<HttpRequestException>(() => client.Post(new { UserName = "u" }));

				Assert.Contains(expected, ex.ToString());
				Assert.Equal((HttpStatusCode)status, ex.StatusCode);
			}
		}

		/// <summary>
		/// Answers one request on a free loopback port, with the proxy switched off meanwhile.
		/// </summary>
		sealed class OneRequestServer : IDisposable
		{
			readonly HttpListener Listener = new HttpListener();
			readonly IWebProxy SavedProxy = HttpClient.DefaultProxy;

			public string Url { get; }

			public Task<(string Method, string Url, string ContentType, string Body)> Request { get; }

			public OneRequestServer(int status, string responseBody)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();

				Url = "http://127.0.0.1:" + port + "/";
				Listener.Prefixes.Add(Url);
				Listener.Start();
				HttpClient.DefaultProxy = new WebProxy();

				Request = Task.Run(() =>
				{
					var context = Listener.GetContext();
					string body;
					using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						body = reader.ReadToEnd();

					var bytes = Encoding.UTF8.GetBytes(responseBody);
					context.Response.StatusCode = status;
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
					return (context.Request.HttpMethod, context.Request.RawUrl, context.Request.ContentType, body);
				});
			}

			public void Dispose()
			{
				HttpClient.DefaultProxy = SavedProxy;
				Listener.Close();
			}
		}
	}
}
