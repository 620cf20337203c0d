// Stands in for the file and feed servers: StreamFileOrRedirect, GetBrandImage, NewsFeedXml, cloud storage, the voice-notes API and the version files.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace AldeTro.Server
{
	/// <summary>
	/// The routes that carry files and text rather than JSON rows:
	/// <list type="bullet">
	/// <item>GET {api}StreamFileOrRedirect?u&amp;p&amp;fileid&amp;v: the bytes of the provider's photo or document.</item>
	/// <item>GET {api}GetBrandImage?u&amp;p&amp;brandID&amp;v: the bytes of the provider's photo with EntityType "Brand" for the brand.</item>
	/// <item>GET {api}NewsFeedXml?u&amp;p&amp;breed&amp;v: &lt;myhorses&gt;&lt;feed serviceproviderid&gt;&lt;horse/&gt;...&lt;event/&gt;...: notes,
	/// photos, procedures, entries and results of the provider's current horses (of the breed, when given).</item>
	/// <item>POST {cloud}/v2/files/{sp}/{photoID}?ext=: keeps the body as the photo's bytes, answers the token (text);
	/// GET {cloud}/v2/files/{sp}/{photoID}/{token}: the bytes.</item>
	/// <item>POST {voicenotes}{progress|prerace|postrace}?horseID|nominationID&amp;audioFileName&amp;mediaDate&amp;createNote[&amp;signatureID],
	/// Basic authentication, raw audio body: stores it as an "Audio" photo of the horse, adds a note when createNote
	/// is true, answers the JSON Media.</item>
	/// <item>GET /android/version.txt and /android/message.txt: the latest version and the announcement (text).</item>
	/// </list>
	/// </summary>
	sealed class Media
	{
		readonly Store Store;

		/// <summary>
		/// Creates the routes over the store.
		/// </summary>
		public Media(Store store)
		{
			Store = store;
		}

		/// <summary>
		/// A photo's or document's bytes.
		/// </summary>
		public Task StreamFile(HttpContext http)
		{
			lock (Store.Gate)
			{
				var session = LogIn(http);
				var id = QInt(http, "fileid");
				var photo = session.Provider.Find("Photos", id);
				if (photo == null || Wire.Bool(photo["Expired"]) || !Store.Files.TryGetValue(id, out var bytes))
					throw new ApiException(404, "File " + id + " not found.");
				return File(http, bytes, Wire.Str(photo["ImageExtn"]));
			}
		}

		/// <summary>
		/// A brand's image.
		/// </summary>
		public Task BrandImage(HttpContext http)
		{
			lock (Store.Gate)
			{
				var session = LogIn(http);
				var brandID = QInt(http, "brandID");
				var photo = session.Provider.Table("Photos").FirstOrDefault(p => Wire.Str(p["EntityType"]) == "Brand" && Wire.Int(p["EntityID"]) == brandID && !Wire.Bool(p["Expired"]));
				if (photo == null || !Store.Files.TryGetValue(Wire.Int(photo["PhotoID"]), out var bytes))
					throw new ApiException(404, "Brand " + brandID + " has no image.");
				return File(http, bytes, Wire.Str(photo["ImageExtn"]));
			}
		}

		/// <summary>
		/// The stable news feed: the last 60 days' notes, photos, procedures and results, and the
		/// coming entries, of the provider's current horses.
		/// </summary>
		public Task NewsFeed(HttpContext http)
		{
			XElement feed;
			lock (Store.Gate)
			{
				var session = LogIn(http);
				var p = session.Provider;
				var breed = http.Request.Query["breed"].ToString();
				var horses = p.Table("Horses")
					.Where(h => Wire.Bool(h["CurrentHorse"]) && (breed.Length == 0 || string.Equals(Wire.Str(h["Breed"]), breed, StringComparison.OrdinalIgnoreCase)))
					.ToDictionary(h => Wire.Int(h["HorseID"]));
				var since = DateTime.Today.AddDays(-60);
				var events = new List<XElement>();
				XElement Event(DateTime date, string type, string title, int horseID, string text) =>
					new XElement("event", new XAttribute("date", date.ToString("s", CultureInfo.InvariantCulture)), new XAttribute("type", type),
						new XAttribute("title", title ?? string.Empty), new XAttribute("hid", horseID), text ?? string.Empty);

				foreach (var n in p.Table("Notes").Where(n => Wire.Str(n["EntityType"]) == "Horse" && !Wire.Bool(n["Expired"])))
				{
					var date = Wire.DateOrMin(n["NotesDate"]);
					if (date >= since && horses.ContainsKey(Wire.Int(n["EntityID"])))
						events.Add(Event(date, "Note", Wire.Str(n["NotesSubject"]), Wire.Int(n["EntityID"]), Wire.Str(n["Notes"])));
				}
				foreach (var ph in p.Table("Photos").Where(ph => Wire.Str(ph["EntityType"]) == "Horse" && !Wire.Bool(ph["Expired"])))
				{
					var date = Wire.DateOrMin(ph["Created"]);
					if (date >= since && horses.ContainsKey(Wire.Int(ph["EntityID"])))
					{
						var e = Event(date, Wire.Str(ph["FileType"]) ?? "Photo", Wire.Str(ph["Title"]), Wire.Int(ph["EntityID"]), null);
						e.Add(new XAttribute("photoid", Wire.Int(ph["PhotoID"])), new XAttribute("phototype", Wire.Str(ph["ImageExtn"]) ?? string.Empty));
						events.Add(e);
					}
				}
				foreach (var h in p.Table("ProcedureHistory").Where(h => !Wire.Bool(h["Expired"])))
				{
					var date = Wire.DateOrMin(h["ProcedureDate"]);
					if (date >= since && horses.ContainsKey(Wire.Int(h["HorseID"])))
						events.Add(Event(date, "Procedure", Wire.Str(p.Find("Procedures", Wire.Int(h["ProcedureID"]))?["Description"]), Wire.Int(h["HorseID"]), Wire.Str(h["Comments"])));
				}
				foreach (var e in Racing.AllEntries(p).Where(e => e.RaceTime >= since && horses.ContainsKey(Wire.Int(e.Nomination["HorseID"]))))
				{
					var result = e.RaceTime.Date < DateTime.Today;
					var ev = Event(e.RaceTime.Date, result ? "Results" : "Entries", Racing.RaceTitle(e) + " - " + Wire.Str(e.Place?["PlaceName"]), Wire.Int(e.Nomination["HorseID"]), null);
					ev.Add(new XAttribute("racecode", Wire.Int(e.Race["RaceID"])), new XAttribute("raceentrycode", Wire.Int(e.Nomination["NominationID"])),
						new XAttribute("racetime", e.RaceTime.ToString("s", CultureInfo.InvariantCulture)));
					if (result)
						ev.Add(new XAttribute("finishposition", Wire.Int(e.Nomination["FinishPosition"])));
					events.Add(ev);
				}

				feed = new XElement("feed", new XAttribute("serviceproviderid", p.ID));
				foreach (var id in events.Select(e => (int)e.Attribute("hid")).Distinct())
					feed.Add(FeedHorse(p, horses[id]));
				feed.Add(events);
			}
			http.Response.ContentType = "text/xml; charset=utf-8";
			return http.Response.WriteAsync(new XElement("myhorses", feed).ToString());
		}

		static XElement FeedHorse(Provider p, JsonObject h)
		{
			var location = p.Find("Locations", Wire.Int(h["CurrentLocationID"]));
			var status = location == null ? null : p.Table("LocationStatuses").FirstOrDefault(s => Wire.Int(s["StatusID"]) == Wire.Int(location["StatusID"]));
			var dob = Wire.DateOrMin(h["DOB"]);
			return new XElement("horse",
				new XAttribute("hid", Wire.Int(h["HorseID"])),
				new XAttribute("name", Wire.Str(h["Name"]) ?? string.Empty),
				new XAttribute("sire", Wire.Str(h["Sire"]) ?? string.Empty),
				new XAttribute("age", dob == DateTime.MinValue ? string.Empty : (DateTime.Today.Year - dob.Year) + "yo"),
				new XAttribute("type", Wire.Str(h["TypeOfHorse"]) ?? string.Empty),
				new XAttribute("colour", Wire.Str(h["Colour"]) ?? string.Empty),
				new XAttribute("sex", Wire.Str(h["Sex"]) ?? string.Empty),
				new XAttribute("location", Wire.Str(status?["Description"]) ?? string.Empty),
				new XAttribute("property", Wire.Str(location == null ? null : p.Find("People", Wire.Int(location["PersonID"]))?["DisplayName"]) ?? string.Empty));
		}

		/// <summary>
		/// Cloud storage: a POST keeps the bytes of an existing photo and answers the token; a GET
		/// with the token gives the bytes back.
		/// </summary>
		public async Task CloudStorage(HttpContext http, int serviceProviderID, int photoID, string token)
		{
			if (HttpMethods.IsPost(http.Request.Method))
			{
				var bytes = await ReadBytes(http);
				string issued;
				lock (Store.Gate)
				{
					if (!Store.Providers.TryGetValue(serviceProviderID, out var p) || p.Find("Photos", photoID) == null)
						throw new ApiException(404, $"No photo {photoID} for service provider {serviceProviderID}.");
					Store.Files[photoID] = bytes;
					Store.CloudTokens[photoID] = issued = Guid.NewGuid().ToString("N");
				}
				http.Response.ContentType = "text/plain; charset=utf-8";
				await http.Response.WriteAsync(issued);
				return;
			}
			byte[] stored;
			string ext;
			lock (Store.Gate)
			{
				if (token == null || !Store.CloudTokens.TryGetValue(photoID, out var t) || t != token || !Store.Files.TryGetValue(photoID, out stored))
					throw new ApiException(404, "No such file.");
				ext = Wire.Str(Store.Providers.GetValueOrDefault(serviceProviderID)?.Find("Photos", photoID)?["ImageExtn"]);
			}
			await File(http, stored, ext);
		}

		/// <summary>
		/// A voice note of a horse (progress) or of a nomination's horse (prerace, postrace).
		/// </summary>
		public async Task VoiceNote(HttpContext http, string kind)
		{
			var bytes = await ReadBytes(http);
			JsonObject media;
			lock (Store.Gate)
			{
				var auth = AuthenticationHeaderValue.TryParse(http.Request.Headers.Authorization.ToString(), out var a) && a.Scheme == "Basic"
					? Encoding.UTF8.GetString(Convert.FromBase64String(a.Parameter ?? string.Empty))
					: ":";
				var colon = auth.IndexOf(':');
				var session = Store.LogIn(auth.Substring(0, colon), auth.Substring(colon + 1));
				var p = session.Provider;
				var subType = kind switch { "prerace" => "PreRace", "postrace" => "PostRace", _ => "Progress" };
				var nominationID = QInt(http, "nominationID");
				var horseID = kind == "progress"
					? QInt(http, "horseID")
					: Wire.Int((p.Find("Nominations", nominationID) ?? throw new ApiException(400, "Nomination " + nominationID + " not found."))["HorseID"]);
				if (p.Find("Horses", horseID) == null)
					throw new ApiException(400, "Horse " + horseID + " not found.");
				var fileName = http.Request.Query["audioFileName"].ToString();
				var date = DateTime.TryParseExact(http.Request.Query["mediaDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Today;
				var title = subType + " voice note";
				var photo = Store.Insert(p, "Photos", new JsonObject
				{
					["EntityID"] = horseID,
					["EntityType"] = "Horse",
					["Created"] = Wire.Date(date),
					["DateAdded"] = Wire.Date(DateTime.Now),
					["ImageExtn"] = Path.GetExtension(fileName),
					["FileType"] = "Audio",
					["Title"] = title,
					["Description"] = fileName,
				});
				var photoID = Wire.Int(photo["PhotoID"]);
				Store.Files[photoID] = bytes;
				if (bool.TryParse(http.Request.Query["createNote"], out var createNote) && createNote)
				{
					Store.Insert(p, "Notes", new JsonObject
					{
						["EntityID"] = horseID,
						["EntityType"] = "Horse",
						["NotesDate"] = Wire.Date(date),
						["NotesSubject"] = title,
						["Notes"] = "Voice note " + fileName,
						["SubType"] = subType,
						["SignatureID"] = QInt(http, "signatureID"),
						["PhotoID"] = photoID,
						["NominationID"] = nominationID,
					});
				}
				media = new JsonObject
				{
					["MediaID"] = photoID,
					["HorseID"] = horseID,
					["FileName"] = fileName,
					["Title"] = title,
					["Description"] = fileName,
					["Path"] = "StreamFileOrRedirect?fileid=" + photoID,
					["MediaType"] = "Audio",
					["MediaDate"] = Wire.Date(date),
				};
			}
			http.Response.ContentType = "application/json; charset=utf-8";
			await http.Response.WriteAsync(media.ToJsonString(Wire.Options));
		}

		/// <summary>
		/// version.txt or message.txt.
		/// </summary>
		public Task VersionFile(HttpContext http, string name)
		{
			http.Response.ContentType = "text/plain; charset=utf-8";
			return http.Response.WriteAsync(name == "version.txt" ? Store.Version : Store.Message ?? string.Empty);
		}

		Session LogIn(HttpContext http)
		{
			return Store.LogIn(http.Request.Query["u"], http.Request.Query["p"]);
		}

		static int QInt(HttpContext http, string name)
		{
			return int.TryParse(http.Request.Query[name], out var i) ? i : 0;
		}

		static async Task<byte[]> ReadBytes(HttpContext http)
		{
			var buffer = new MemoryStream();
			await http.Request.Body.CopyToAsync(buffer);
			return buffer.ToArray();
		}

		/// <summary>
		/// Answers the bytes with the content type of the extension.
		/// </summary>
		public static Task File(HttpContext http, byte[] bytes, string extension)
		{
			http.Response.ContentType = (extension ?? string.Empty).ToLowerInvariant() switch
			{
				".jpg" or ".jpeg" => "image/jpeg",
				".png" => "image/png",
				".pdf" => "application/pdf",
				".mp4" => "video/mp4",
				".mp3" => "audio/mpeg",
				".3gp" => "audio/3gpp",
				".txt" => "text/plain",
				_ => "application/octet-stream",
			};
			http.Response.ContentLength = bytes.Length;
			return http.Response.Body.WriteAsync(bytes).AsTask();
		}
	}
}
