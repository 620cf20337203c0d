// Stands in for the app's outside servers (mobile web API, voice notes, cloud storage, version files, reports, SOAP services) and the network to them.
using System.Net;
using AldeTro.Server;

// Usage: Server --ca CA.pem [--port-file FILE] [--port N] [--seed seed.json]
// Serves on 127.0.0.1 only. The proxy port (chosen by the system unless --port is given) is
// written to the port file, then the CA certificate to the CA file: a client can start once the
// CA file exists.
string Option(string name, string fallback = null)
{
	var i = Array.IndexOf(args, "--" + name);
	return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var caFile = Option("ca") ?? throw new ArgumentException("Usage: Server --ca CA.pem [--port-file FILE] [--port N] [--seed seed.json]");
var store = Store.Load(Option("seed", Path.Combine(AppContext.BaseDirectory, "seed.json")));
var reports = new Reports(store);
var api = new JsonApi(store, reports);
var media = new Media(store);
var soap = new Soap(store);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
	k.Listen(IPAddress.Loopback, 0);
	k.Limits.MaxRequestBodySize = null;
});
var app = builder.Build();
app.Run(async http =>
{
	try
	{
		await Route(http);
	}
	catch (ApiException x)
	{
		http.Response.StatusCode = x.Status;
		http.Response.ContentType = "application/json; charset=utf-8";
		await http.Response.WriteAsync(System.Text.Json.JsonSerializer.Serialize(x.Message));
	}
});

Task Route(HttpContext http)
{
	var path = System.Text.RegularExpressions.Regex.Replace(http.Request.Path.Value ?? "/", "/{2,}", "/");
	var segments = path.Trim('/').Split('/');
	var last = segments[^1];
	if (Soap.IsSoap(http.Request))
		return soap.Handle(http);

	var svc = Array.FindIndex(segments, s => s.Equals("json.svc", StringComparison.OrdinalIgnoreCase));
	if (svc >= 0 && svc == segments.Length - 2)
	{
		switch (last)
		{
			case "StreamFileOrRedirect": return media.StreamFile(http);
			case "GetBrandImage": return media.BrandImage(http);
			case "NewsFeedXml": return media.NewsFeed(http);
			case "CrystalReport": return reports.CrystalReport(http);
			case "GetStatement": return reports.Statement(http);
		}
		if (api.Has(last))
			return api.Handle(http, last);
	}

	// {cloud}/v2/files/{sp}/{photoID}[/{token}]
	var files = Array.FindIndex(segments, s => s == "files");
	if (files >= 1 && segments[files - 1] == "v2" && segments.Length - files is 3 or 4
		&& int.TryParse(segments[files + 1], out var sp) && int.TryParse(segments[files + 2], out var photoID))
		return media.CloudStorage(http, sp, photoID, segments.Length - files == 4 ? segments[^1] : null);

	if (HttpMethods.IsPost(http.Request.Method) && last is "progress" or "prerace" or "postrace" && segments.Length >= 2)
		return media.VoiceNote(http, last);

	if (HttpMethods.IsGet(http.Request.Method) && segments.Length >= 2 && segments[^2] == "android" && last is "version.txt" or "message.txt")
		return media.VersionFile(http, last);

	throw new ApiException(404, "Nothing here: " + http.Request.Method + " " + path);
}

await app.StartAsync();
var serverPort = new Uri(app.Urls.First()).Port;
var proxy = new NetworkProxy(serverPort);
var proxyPort = proxy.Start(int.Parse(Option("port", "0")));

void WriteAtomically(string file, string text)
{
	File.WriteAllText(file + ".tmp", text);
	File.Move(file + ".tmp", file, true);
}

if (Option("port-file") is string portFile)
	WriteAtomically(portFile, proxyPort + "\n");
WriteAtomically(caFile, proxy.AuthorityPem);
Console.WriteLine($"Server: proxy on 127.0.0.1:{proxyPort}, CA in {caFile}");
await app.WaitForShutdownAsync();
