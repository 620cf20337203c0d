// Stands in for the mobile web API (`…/json.svc/<Method>`, the contract of src/Api/IAldeTroDataApi.cs): the methods the app's jobs call.
using System.Text.Json.Nodes;

namespace AldeTro.Server
{
	/// <summary>
	/// The JSON methods of the mobile web API, in the WCF form the app's client uses: GET methods
	/// take u, p, v and their other values in the query; POST methods take a wrapped JSON object
	/// whose members are the parameter names (UserName, Password, ClientVersion, ...). A reply is
	/// the bare JSON value. A bad log in is answered 400 with the JSON string
	/// "Log in failure. Please check UserID and Password.".
	/// </summary>
	sealed class JsonApi
	{
		/// <summary>
		/// Methods that download a whole table of the user's provider; the table is the name without "Get".
		/// </summary>
		static readonly string[] Downloads =
		{
			"GetAccountManagerClients", "GetAddresses", "GetAdHocReportFields", "GetAdHocReportParameters",
			"GetAdHocReportParameterValues", "GetAdHocReportPermissions", "GetAdHocReportViews", "GetAdHocValueList",
			"GetCommsNumbers", "GetFileSettings", "GetLocations", "GetPersonRoles", "GetShares", "GetHorseInterests",
			"GetProcedureHistory", "GetHorseTypes", "GetHorsePaddocks", "GetStallionBookings", "GetPrivateOwners",
			"GetFloatTrainers", "GetLamenesses", "GetHorseSales", "GetHorseSaleDefaults", "GetSaleDefinitions",
			"GetAdHocReports", "GetLocationStatuses", "GetPaddocks", "GetParms", "GetPeople", "GetProcedures",
			"GetProcedureLinks", "GetProcedureLinkHistories", "GetProcedureLinkIntervals", "GetProceduresPending",
			"GetProcedureTypes", "GetRoles", "GetWorkProfiles", "GetWorkProfileCommentFragments", "GetWorkProfileFilters",
			"GetWorkProfileItemsReminders", "GetServiceDetails", "GetStudCategories", "GetMeetings", "GetNominations",
			"GetPlaces", "GetRaces", "GetHorsesRaceClub",
		};

		readonly Store Store;
		readonly Dictionary<string, Func<Call, JsonNode>> Methods;

		/// <summary>
		/// Creates the API over the store.
		/// </summary>
		public JsonApi(Store store, Reports reports)
		{
			Store = store;
			Methods = new Dictionary<string, Func<Call, JsonNode>>(StringComparer.OrdinalIgnoreCase)
			{
				["LogIn"] = LogIn,
				["GetHorses"] = c => Rows(c.Table("Horses").Where(h => Wire.Bool(h["CurrentHorse"]))),
				["GetNonCurrentHorses"] = c => Rows(c.Table("Horses").Where(h => !Wire.Bool(h["CurrentHorse"]))),
				["GetHorseWeights"] = GetHorseWeights,
				["GetNoteRegistryUsers"] = c => Rows(Store.Users.Where(u => Wire.Int(u["ServiceProviderID"]) == c.Session.Provider.ID)
					.Select(u => new JsonObject { ["UserName"] = (string)u["UserID"] })),
				["GetHorseById"] = c => c.Session.Provider.Find("Horses", c.QInt("hid"))?.DeepClone(),
				["GetHorseByMicrochip"] = GetHorseByMicrochip,
				["FindHorsesByMicrochipNameOrDam"] = FindHorses,
				["MatchHorse"] = MatchHorse,
				["UpdateHorse"] = c => Update(c, "Horses", c.BodyObject("H")),
				["InsertHorse"] = InsertHorse,
				["GetSharesForHorse"] = c => Rows(c.Table("Shares").Where(s => Wire.Int(s["HID"]) == c.QInt("horseID"))),
				["InsertOrUpdateShares"] = c => Rows(c.BodyArray("Shares").Select(s => Upsert(c, "Shares", s))),
				["GetNotesForEntity"] = c => Rows(NotesFor(c, "Notes")),
				["GetNoteRegistryNotesForEntity"] = c => Rows(NotesFor(c, "NoteRegistryNotes")),
				["InsertNotes"] = c => Rows(c.BodyArray("Notes").Select(n => Insert(c, "Notes", n))),
				["UpdateNote"] = c => Update(c, "Notes", c.BodyObject("Note")),
				["InsertNoteRegistryNote"] = c => Insert(c, "NoteRegistryNotes", Stamp(c, c.BodyObject("noteRegistryNote"), "NotesCreatedBy")),
				["UpdateNoteRegistryNote"] = c => Update(c, "NoteRegistryNotes", Stamp(c, c.BodyObject("Note"), "NotesModifiedBy")),
				["GetProcedureHistoryForHorse"] = c => Rows(c.Table("ProcedureHistory")
					.Where(h => Wire.Int(h["HorseID"]) == c.QInt("horseID") && !Wire.Bool(h["Expired"]))),
				["GetMobileRunners"] = c => Rows(Racing.Runners(c.Session.Provider, 0, null)),
				["GetMobileRunnersFarrier"] = c => Rows(Racing.Runners(c.Session.Provider, c.QInt("trainerID"), c.Q("state"))),
				["GetMobileRaceEntries"] = c => Rows(Racing.Entries(c.Session.Provider, c.QInt("horseID"), results: false)),
				["GetMobileRaceResults"] = c => Rows(Racing.Entries(c.Session.Provider, c.QInt("horseID"), results: true)),
				["GetAtTheRacesLinkForNominationID"] = c => Racing.ReplayLink(c.Session.Provider, c.QInt("nominationId")),
				["GetPhotosForEntity"] = c => Rows(Photos(c).Where(p => Wire.Int(p["EntityID"]) == c.QInt("entityID"))),
				["GetRecentPhotosForEntity"] = c => Rows(Photos(c).Where(p => Wire.DateOrMin(p["DateAdded"]) >= DateTime.Today.AddDays(-30))),
				["CloudStorageInfo"] = c => new JsonObject { ["Enabled"] = c.Session.Provider.CloudStorage },
				["UploadPhoto"] = UploadPhoto,
				["UnexpirePhoto"] = UnexpirePhoto,
				["AddOrUpdatePersonData"] = AddOrUpdatePersonData,
				["GetAdHocReportData"] = reports.Data,
				["GetAdHocValueListValues"] = reports.ValueListValues,
				["InsertProcedurePending"] = c => Insert(c, "ProceduresPending", c.BodyObject("ProcedurePending")),
				["InsertProcedurePendings"] = c => Rows(c.BodyArray("ProcedurePendings").Select(p => Insert(c, "ProceduresPending", p))),
				["UpdateProcedurePending"] = c => Update(c, "ProceduresPending", c.BodyObject("ProcedurePending")),
				["SyncEntities"] = SyncEntities,
			};
			foreach (var name in Downloads)
			{
				var table = name.Substring(3);
				Methods[name] = c => Rows(c.Table(table));
			}
		}

		/// <summary>
		/// Whether the method is one of the API's JSON methods.
		/// </summary>
		public bool Has(string method) => Methods.ContainsKey(method) || string.Equals(method, "ChangePassword", StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Answers one call of the method.
		/// </summary>
		public async Task Handle(HttpContext http, string method)
		{
			var body = await Call.ReadBody(http);
			JsonNode result;
			lock (Store.Gate)
			{
				if (string.Equals(method, "ChangePassword", StringComparison.OrdinalIgnoreCase))
				{
					ChangePassword(body);
					result = null;
				}
				else
				{
					var call = new Call(Store, http, body);
					result = Methods[method](call);
				}
			}
			http.Response.ContentType = "application/json; charset=utf-8";
			await http.Response.WriteAsync(result?.ToJsonString(Wire.Options) ?? "null");
		}

		#region Users

		JsonNode LogIn(Call c)
		{
			var settings = Wire.Clone(c.Session.Provider.Settings);
			foreach (var p in c.Session.User)
			{
				if (p.Key != "Password" && p.Key != "CanEmulate")
					settings[p.Key] = p.Value?.DeepClone();
			}
			settings["UserID"] = c.Session.UserID;
			return settings;
		}

		void ChangePassword(JsonObject body)
		{
			var session = Store.LogIn(Wire.Str(Wire.Get(body, "UserName")), Wire.Str(Wire.Get(body, "OldPassword")));
			var password = Wire.Str(Wire.Get(body, "NewPassword"));
			if (string.IsNullOrEmpty(password))
				throw new ApiException(400, "The new password cannot be empty.");
			session.Login["Password"] = password;
		}

		#endregion

		#region Horses

		JsonNode GetHorseWeights(Call c)
		{
			var weighings = c.Table("Procedures").Where(p => Wire.Bool(p["IsWeight"])).Select(p => Wire.Int(p["ProcedureID"])).ToHashSet();
			return Rows(c.Table("ProcedureHistory")
				.Where(h => weighings.Contains(Wire.Int(h["ProcedureID"])) && Wire.Dec(h["Weight"]) != 0 && !Wire.Bool(h["Expired"]))
				.Select(h => new JsonObject
				{
					["RowGuid"] = Wire.Str(h["EntityGuid"]) ?? new Guid(Wire.Int(h["ProcedureHistoryID"]), 0, 0, new byte[8]).ToString(),
					["HorseID"] = Wire.Int(h["HorseID"]),
					["WeighDate"] = h["ProcedureDate"]?.DeepClone(),
					["Weight"] = Wire.Dec(h["Weight"]),
				}));
		}

		JsonNode GetHorseByMicrochip(Call c)
		{
			var chip = c.Q("microchip");
			if (string.IsNullOrWhiteSpace(chip))
				return null;
			return Store.Studbook.FirstOrDefault(h => SameText(h["Microchip"], chip))?.DeepClone();
		}

		/// <summary>
		/// The provider's horses, then the studbook's (with HorseID 0), whose microchip is the text
		/// or whose name or dam contains it.
		/// </summary>
		JsonNode FindHorses(Call c)
		{
			var text = (c.Q("searchText") ?? string.Empty).Trim();
			if (text.Length == 0)
				return new JsonArray();
			bool Matches(JsonObject h) => SameText(h["Microchip"], text)
				|| (Wire.Str(h["Name"]) ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase)
				|| (Wire.Str(h["Dam"]) ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase);
			return Rows(c.Table("Horses").Where(Matches).Concat(Store.Studbook.Where(Matches)).Take(50));
		}

		/// <summary>
		/// The provider's horse that the details describe: by ID, else by microchip, else by sire,
		/// dam and foaling date, else by name; null when none matches.
		/// </summary>
		JsonNode MatchHorse(Call c)
		{
			var horses = c.Table("Horses");
			var id = Wire.Int(c.B("horseID"));
			var chip = Wire.Str(c.B("microchip"));
			var name = Wire.Str(c.B("name"));
			var sire = Wire.Str(c.B("sire"));
			var dam = Wire.Str(c.B("dam"));
			var dob = Wire.DateOrMin(c.B("dob")).Date;
			var match = (id > 0 ? horses.FirstOrDefault(h => Wire.Int(h["HorseID"]) == id) : null)
				?? (!string.IsNullOrWhiteSpace(chip) ? horses.FirstOrDefault(h => SameText(h["Microchip"], chip)) : null)
				?? (!string.IsNullOrEmpty(sire) && !string.IsNullOrEmpty(dam)
					? horses.FirstOrDefault(h => SameText(h["Sire"], sire) && SameText(h["Dam"], dam) && Wire.DateOrMin(h["DOB"]).Date == dob)
					: null)
				?? (!string.IsNullOrEmpty(name) && !name.Equals("Unnamed Foal", StringComparison.OrdinalIgnoreCase)
					? horses.FirstOrDefault(h => SameText(h["Name"], name))
					: null);
			return match?.DeepClone();
		}

		JsonNode InsertHorse(Call c)
		{
			var horse = c.BodyObject("H");
			horse["CurrentHorse"] = true;
			return Insert(c, "Horses", horse);
		}

		static bool SameText(JsonNode node, string text)
		{
			var s = Wire.Str(node);
			return !string.IsNullOrEmpty(s) && string.Equals(s.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Notes and photos

		static IEnumerable<JsonObject> NotesFor(Call c, string table)
		{
			var id = c.QInt("entityID");
			var type = c.Q("entityType");
			return c.Table(table)
				.Where(n => Wire.Int(n["EntityID"]) == id && string.Equals(Wire.Str(n["EntityType"]), type, StringComparison.OrdinalIgnoreCase) && !Wire.Bool(n["Expired"]))
				.OrderByDescending(n => Wire.DateOrMin(n["NotesDate"]));
		}

		static JsonObject Stamp(Call c, JsonObject note, string byMember)
		{
			note["LastUpdated"] = Wire.Date(DateTime.Now);
			note[byMember] = c.Session.UserID;
			return note;
		}

		static IEnumerable<JsonObject> Photos(Call c)
		{
			var type = c.Q("entityType");
			return c.Table("Photos")
				.Where(p => string.Equals(Wire.Str(p["EntityType"]), type, StringComparison.OrdinalIgnoreCase) && !Wire.Bool(p["Expired"]))
				.OrderByDescending(p => Wire.DateOrMin(p["Created"]));
		}

		/// <summary>
		/// Adds the photo record. With the contents in base64 the bytes are kept at once; without
		/// them the photo stays expired until its bytes reach cloud storage and UnexpirePhoto names
		/// the token cloud storage gave.
		/// </summary>
		JsonNode UploadPhoto(Call c)
		{
			var contents = Wire.Str(c.B("fileContents"));
			var extension = Wire.Str(c.B("extension")) ?? string.Empty;
			var photo = new JsonObject
			{
				["EntityID"] = Wire.Int(c.B("entityID")),
				["EntityType"] = Wire.Str(c.B("entityType")),
				["Created"] = c.B("photoDate")?.DeepClone() ?? Wire.Date(DateTime.Now),
				["DateAdded"] = Wire.Date(DateTime.Now),
				["ImageExtn"] = extension.StartsWith('.') || extension.Length == 0 ? extension : "." + extension,
				["FileType"] = Wire.Str(c.B("fileType")),
				["Title"] = Wire.Str(c.B("title")),
				["Description"] = Wire.Str(c.B("originalFileName")),
				["FromID"] = Wire.Int(c.B("fromID")),
				["Width"] = c.B("width")?.DeepClone(),
				["Height"] = c.B("height")?.DeepClone(),
			};
			if (contents == null)
				photo["Expired"] = true;
			var inserted = Insert(c, "Photos", photo);
			if (contents != null)
				Store.Files[Wire.Int(inserted["PhotoID"])] = Convert.FromBase64String(contents);
			return inserted;
		}

		JsonNode UnexpirePhoto(Call c)
		{
			var id = Wire.Int(c.B("id"));
			var photo = c.Session.Provider.Find("Photos", id) ?? throw new ApiException(400, "Photo " + id + " not found.");
			if (!Store.CloudTokens.TryGetValue(id, out var token) || token != Wire.Str(c.B("cloudToken")))
				throw new ApiException(400, "The cloud token does not match the stored file of photo " + id + ".");
			photo["Expired"] = false;
			return null;
		}

		#endregion

		#region People

		/// <summary>
		/// Saves the person, their address (in place of their stored primary one), roles and numbers,
		/// deletes the numbers named, and answers the person as now stored: every role and number of
		/// theirs with the IDs given.
		/// </summary>
		JsonNode AddOrUpdatePersonData(Call c)
		{
			var package = c.BodyObject("PersonPackaged");
			var person = Upsert(c, "People", Wire.Clone(package["Person"].AsObject()));
			var personID = Wire.Int(person["PersonID"]);

			JsonObject address;
			if (package["Address"] is JsonObject given)
			{
				given = Wire.Clone(given);
				given["PersonID"] = personID;
				given["LastModified"] = Wire.Date(DateTime.Now);
				var stored = c.Table("Addresses").FirstOrDefault(a => Wire.Int(a["PersonID"]) == personID && Wire.Bool(a["PrimaryAddress"]));
				given["AddressID"] = stored == null ? 0 : Wire.Int(stored["AddressID"]);
				address = Upsert(c, "Addresses", given);
			}
			else
			{
				address = c.Table("Addresses").FirstOrDefault(a => Wire.Int(a["PersonID"]) == personID)
					?? Insert(c, "Addresses", new JsonObject { ["PersonID"] = personID, ["PrimaryAddress"] = true });
			}

			if (package["PersonRoles"] is JsonArray roles)
			{
				c.Table("PersonRoles").RemoveAll(r => Wire.Int(r["PersonID"]) == personID);
				foreach (var role in roles.OfType<JsonObject>())
				{
					var r = Wire.Clone(role);
					r["PersonID"] = personID;
					Insert(c, "PersonRoles", r);
				}
			}

			var deleted = (Wire.Get(c.Body, "commsToDelete") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(d => Wire.Int(d["CommsID"])).ToHashSet();
			c.Table("CommsNumbers").RemoveAll(n => Wire.Int(n["PersonID"]) == personID && deleted.Contains(Wire.Int(n["CommsID"])));
			if (package["CommsNumbers"] is JsonArray numbers)
			{
				foreach (var number in numbers.OfType<JsonObject>().Where(n => !deleted.Contains(Wire.Int(n["CommsID"])) || Wire.Int(n["CommsID"]) == 0))
				{
					var n = Wire.Clone(number);
					n["PersonID"] = personID;
					n["LastModified"] = Wire.Date(DateTime.Now);
					Upsert(c, "CommsNumbers", n);
				}
			}

			return new JsonObject
			{
				["Person"] = person.DeepClone(),
				["PersonRoles"] = Rows(c.Table("PersonRoles").Where(r => Wire.Int(r["PersonID"]) == personID)),
				["FloatTrainer"] = package["FloatTrainer"]?.DeepClone(),
				["Address"] = address.DeepClone(),
				["CommsNumbers"] = Rows(c.Table("CommsNumbers").Where(n => Wire.Int(n["PersonID"]) == personID)),
			};
		}

		#endregion

		#region Procedures

		/// <summary>
		/// Applies a sync payload: each procedure history, lameness and pending procedure is matched
		/// by its EntityGuid, else by its ID, and updated, or else added with a new ID. References to
		/// a procedure history given a new ID in the same payload are changed to that ID. The payload
		/// comes back with the rows as stored.
		/// </summary>
		JsonNode SyncEntities(Call c)
		{
			var payload = c.BodyObject("payload");
			var historyIds = new Dictionary<int, int>();
			var result = new JsonObject();
			if (payload["ProcedureHistories"] is JsonArray histories)
			{
				result["ProcedureHistories"] = Rows(histories.OfType<JsonObject>().Select(h =>
				{
					var oldID = Wire.Int(h["ProcedureHistoryID"]);
					var stored = Sync(c, "ProcedureHistory", Wire.Clone(h));
					historyIds[oldID] = Wire.Int(stored["ProcedureHistoryID"]);
					return stored;
				}).ToList());
			}
			JsonObject Relink(JsonObject row)
			{
				row = Wire.Clone(row);
				if (historyIds.TryGetValue(Wire.Int(row["ProcedureHistoryID"]), out var id) && id != 0)
					row["ProcedureHistoryID"] = id;
				return row;
			}
			if (payload["Lamenesses"] is JsonArray lamenesses)
				result["Lamenesses"] = Rows(lamenesses.OfType<JsonObject>().Select(l => Sync(c, "Lamenesses", Relink(l))).ToList());
			if (payload["ProceduresPending"] is JsonArray pending)
				result["ProceduresPending"] = Rows(pending.OfType<JsonObject>().Select(p => Sync(c, "ProceduresPending", Relink(p))).ToList());
			return result;
		}

		JsonObject Sync(Call c, string table, JsonObject row)
		{
			var key = Store.Keys[table];
			var guid = Wire.Str(row["EntityGuid"]);
			var existing = (!string.IsNullOrEmpty(guid) && guid != Guid.Empty.ToString()
					? c.Table(table).FirstOrDefault(r => string.Equals(Wire.Str(r["EntityGuid"]), guid, StringComparison.OrdinalIgnoreCase))
					: null)
				?? c.Session.Provider.Find(table, Wire.Int(row[key]));
			if (existing == null)
				return Insert(c, table, row);
			row[key] = Wire.Int(existing[key]);
			if (string.IsNullOrEmpty(guid) && existing["EntityGuid"] != null)
				row["EntityGuid"] = existing["EntityGuid"].DeepClone();
			return c.Session.Provider.Put(table, row);
		}

		#endregion

		#region Rows

		/// <summary>
		/// Adds the row under a new ID and answers a copy.
		/// </summary>
		JsonObject Insert(Call c, string table, JsonObject row) => Store.Insert(c.Session.Provider, table, row);

		/// <summary>
		/// Replaces the stored row with the same ID (the client always sends the whole row).
		/// </summary>
		static JsonObject Update(Call c, string table, JsonObject row)
		{
			var id = Wire.Int(row[Store.Keys[table]]);
			if (c.Session.Provider.Find(table, id) == null)
				throw new ApiException(400, $"{table}: no row {id}.");
			return Wire.Clone(c.Session.Provider.Put(table, Wire.Clone(row)));
		}

		JsonObject Upsert(Call c, string table, JsonObject row)
		{
			var id = Wire.Int(row[Store.Keys[table]]);
			return id > 0 && c.Session.Provider.Find(table, id) != null ? Update(c, table, row) : Insert(c, table, row);
		}

		static JsonArray Rows(IEnumerable<JsonObject> rows)
		{
			return new JsonArray(rows.Select(r => (JsonNode)r.DeepClone()).ToArray());
		}

		#endregion
	}

	/// <summary>
	/// One call: the caller's session and the values sent in the query or the wrapped JSON body.
	/// </summary>
	sealed class Call
	{
		readonly HttpContext Http;

		/// <summary>
		/// Logs the caller in with u and p from the query, or UserName and Password from the body.
		/// </summary>
		public Call(Store store, HttpContext http, JsonObject body)
		{
			Http = http;
			Body = body;
			Session = body != null
				? store.LogIn(Wire.Str(Wire.Get(body, "UserName")), Wire.Str(Wire.Get(body, "Password")))
				: store.LogIn(Q("u"), Q("p"));
		}

		/// <summary>
		/// The caller's session.
		/// </summary>
		public Session Session { get; }

		/// <summary>
		/// The wrapped JSON body of a POST; null for a GET.
		/// </summary>
		public JsonObject Body { get; }

		/// <summary>
		/// A query value; null when missing.
		/// </summary>
		public string Q(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;

		/// <summary>
		/// An integer query value; 0 when missing.
		/// </summary>
		public int QInt(string name) => int.TryParse(Q(name), out var i) ? i : 0;

		/// <summary>
		/// A member of the body; null when missing.
		/// </summary>
		public JsonNode B(string name) => Wire.Get(Body, name);

		/// <summary>
		/// A copy of an object member of the body.
		/// </summary>
		public JsonObject BodyObject(string name) => (B(name) as JsonObject ?? throw new ApiException(400, name + " is missing.")).DeepClone().AsObject();

		/// <summary>
		/// The objects of an array member of the body.
		/// </summary>
		public IEnumerable<JsonObject> BodyArray(string name) => (B(name) as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(Wire.Clone).ToList();

		/// <summary>
		/// A table of the caller's provider.
		/// </summary>
		public List<JsonObject> Table(string name) => Session.Provider.Table(name);

		/// <summary>
		/// Reads the JSON object of a POST; null for other requests.
		/// </summary>
		public static async Task<JsonObject> ReadBody(HttpContext http)
		{
			if (!HttpMethods.IsPost(http.Request.Method))
				return null;
			using var reader = new StreamReader(http.Request.Body);
			var text = await reader.ReadToEndAsync();
			return text.Length == 0 ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
		}
	}
}
