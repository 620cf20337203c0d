// Stands in for the outside servers' database: users, and per service provider tables of JSON rows, loaded from seed.json.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AldeTro.Server
{
	/// <summary>
	/// The Server's data, kept in memory and started from the seed file on each run.
	/// Rows are JSON objects whose member names are the app's DataContract property names;
	/// dates are held in the wire form "/Date(ms)/" (wall-clock time written as if it were UTC).
	/// In the seed file a date may also be written as ISO ("2019-09-01", "2024-05-01T09:30")
	/// or relative to the day the Server starts ("@-3" three days ago, "@+10T14:05").
	/// Members that the app does not have are server-side data (for example a nomination's
	/// "FinishPosition" or a photo's "Content", the bytes in base64, which is moved into the file store).
	/// Callers hold <see cref="Gate"/> while they read or change anything.
	/// </summary>
	sealed class Store
	{
		/// <summary>
		/// The key member of each table that the Server writes to or looks rows up in.
		/// </summary>
		public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
		{
			["Addresses"] = "AddressID",
			["CommsNumbers"] = "CommsID",
			["Horses"] = "HorseID",
			["Lamenesses"] = "LamenessID",
			["Locations"] = "LocationID",
			["Meetings"] = "MeetingID",
			["Nominations"] = "NominationID",
			["NoteRegistryNotes"] = "NotesID",
			["Notes"] = "NotesID",
			["People"] = "PersonID",
			["PersonRoles"] = "PersonRoleID",
			["Photos"] = "PhotoID",
			["Places"] = "PlaceID",
			["ProcedureHistory"] = "ProcedureHistoryID",
			["Procedures"] = "ProcedureID",
			["ProceduresPending"] = "ProcedurePendingID",
			["ProcedureTypes"] = "ProcedureTypeID",
			["Races"] = "RaceID",
			["Shares"] = "SHID",
		};

		/// <summary>
		/// Held while a request reads or changes the store.
		/// </summary>
		public readonly object Gate = new object();

		/// <summary>
		/// The users: the provider's settings are merged with the user's own members at log in.
		/// </summary>
		public List<JsonObject> Users { get; } = new List<JsonObject>();

		/// <summary>
		/// Service providers by ID.
		/// </summary>
		public Dictionary<int, Provider> Providers { get; } = new Dictionary<int, Provider>();

		/// <summary>
		/// Horses of the studbook, which the horse searches reach beyond a provider's own horses.
		/// </summary>
		public List<JsonObject> Studbook { get; } = new List<JsonObject>();

		/// <summary>
		/// Uploaded and seeded file contents by photo ID.
		/// </summary>
		public Dictionary<int, byte[]> Files { get; } = new Dictionary<int, byte[]>();

		/// <summary>
		/// The token cloud storage gave for each photo's bytes.
		/// </summary>
		public Dictionary<int, string> CloudTokens { get; } = new Dictionary<int, string>();

		/// <summary>
		/// The latest app version, served as version.txt.
		/// </summary>
		public string Version { get; private set; }

		/// <summary>
		/// The announcement served as message.txt.
		/// </summary>
		public string Message { get; private set; }

		readonly Dictionary<string, int> LastIds = new Dictionary<string, int>();

		/// <summary>
		/// Reads the seed file: { "Version", "Message", "Users": [...], "Studbook": [...],
		/// "Providers": { "ID": { "Name", "CloudStorage", "Settings": {...}, "Tables": { "Horses": [...], ... } } } }.
		/// </summary>
		public static Store Load(string path)
		{
			var seed = JsonNode.Parse(File.ReadAllText(path)).AsObject();
			var store = new Store
			{
				Version = (string)seed["Version"],
				Message = (string)seed["Message"],
			};
			var today = DateTime.Today;
			foreach (var user in seed["Users"].AsArray())
				store.Users.Add(user.AsObject());
			foreach (var horse in seed["Studbook"].AsArray())
				store.Studbook.Add(Wire.SeedDates(horse.AsObject(), today));
			foreach (var p in seed["Providers"].AsObject())
			{
				var provider = new Provider
				{
					ID = int.Parse(p.Key, CultureInfo.InvariantCulture),
					Name = (string)p.Value["Name"],
					CloudStorage = (bool?)p.Value["CloudStorage"] ?? false,
					Settings = p.Value["Settings"].AsObject(),
				};
				foreach (var t in p.Value["Tables"].AsObject())
				{
					var rows = provider.Table(t.Key);
					foreach (var row in t.Value.AsArray())
						rows.Add(Wire.SeedDates(row.AsObject(), today));
				}
				foreach (var photo in provider.Table("Photos"))
				{
					if (photo["Content"] is JsonNode content)
					{
						store.Files[Wire.Int(photo["PhotoID"])] = Convert.FromBase64String((string)content);
						photo.Remove("Content");
					}
				}
				store.Providers.Add(provider.ID, provider);
			}
			return store;
		}

		/// <summary>
		/// A new ID for the table: one past the largest in use by any provider, so IDs are unique server-wide.
		/// </summary>
		public int NextId(string table)
		{
			var key = Keys[table];
			if (!LastIds.TryGetValue(table, out var last))
			{
				last = Providers.Values.SelectMany(p => p.Table(table)).Select(r => Wire.Int(r[key])).DefaultIfEmpty(0).Max();
			}
			LastIds[table] = ++last;
			return last;
		}

		/// <summary>
		/// Adds a copy of the row to the provider's table under a new ID and answers another copy.
		/// </summary>
		public JsonObject Insert(Provider provider, string table, JsonObject row)
		{
			row = Wire.Clone(row);
			row[Keys[table]] = NextId(table);
			provider.Table(table).Add(row);
			return Wire.Clone(row);
		}

		/// <summary>
		/// Finds the user that the name and password log in as. A name "staff:user" lets a user
		/// with "CanEmulate" log in with their own password as another user.
		/// Throws <see cref="ApiException"/> with the texts the app looks for.
		/// </summary>
		public Session LogIn(string userName, string password)
		{
			var name = (userName ?? string.Empty).Trim();
			var user = FindUser(name);
			if (user != null && user["ServiceProviderID"] != null && (string)user["Password"] == password)
				return new Session(this, user, user, name);
			var colon = name.IndexOf(':');
			if (user == null && colon > 0)
			{
				var staff = FindUser(name.Substring(0, colon));
				if (staff != null && (bool?)staff["CanEmulate"] == true && (string)staff["Password"] == password)
				{
					var emulatee = FindUser(name.Substring(colon + 1));
					if (emulatee == null || emulatee["ServiceProviderID"] == null)
						throw new ApiException(400, "Emulatee userID does not exist.");
					return new Session(this, emulatee, staff, name);
				}
			}
			throw new ApiException(400, "Log in failure. Please check UserID and Password.");
		}

		JsonObject FindUser(string name)
		{
			return Users.FirstOrDefault(u => string.Equals((string)u["UserID"], name, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// One service provider: its settings for the log-in reply and its tables.
	/// </summary>
	sealed class Provider
	{
		/// <summary>
		/// The service provider ID.
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// The business name, shown on statements and treatments.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Whether uploads go to cloud storage (CloudStorageInfo.Enabled).
		/// </summary>
		public bool CloudStorage { get; set; }

		/// <summary>
		/// The AldeTroUserSettings members that every user of the provider gets.
		/// </summary>
		public JsonObject Settings { get; set; }

		readonly Dictionary<string, List<JsonObject>> Tables = new Dictionary<string, List<JsonObject>>();

		/// <summary>
		/// The rows of a table, created empty on first use.
		/// </summary>
		public List<JsonObject> Table(string name)
		{
			if (!Tables.TryGetValue(name, out var rows))
				Tables[name] = rows = new List<JsonObject>();
			return rows;
		}

		/// <summary>
		/// The row of a table with the given key, or null.
		/// </summary>
		public JsonObject Find(string table, int id)
		{
			var key = Store.Keys[table];
			return Table(table).FirstOrDefault(r => Wire.Int(r[key]) == id);
		}

		/// <summary>
		/// Puts the row in place of the row with the same key, or adds it.
		/// </summary>
		public JsonObject Put(string table, JsonObject row)
		{
			var rows = Table(table);
			var i = rows.FindIndex(r => Wire.Int(r[Store.Keys[table]]) == Wire.Int(row[Store.Keys[table]]));
			if (i >= 0)
				rows[i] = row;
			else
				rows.Add(row);
			return row;
		}
	}

	/// <summary>
	/// A logged-in user: the user row, the login name and the user's provider.
	/// </summary>
	sealed class Session
	{
		/// <summary>
		/// Creates the session of a user, logged in under the given name with the password of login.
		/// </summary>
		public Session(Store store, JsonObject user, JsonObject login, string userID)
		{
			User = user;
			Login = login;
			UserID = userID;
			Provider = store.Providers[Wire.Int(user["ServiceProviderID"])];
		}

		/// <summary>
		/// The seeded user row.
		/// </summary>
		public JsonObject User { get; }

		/// <summary>
		/// The user whose password was given: the user, or the staff member who emulates them.
		/// </summary>
		public JsonObject Login { get; }

		/// <summary>
		/// The name logged in with (for an emulation, "staff:user").
		/// </summary>
		public string UserID { get; }

		/// <summary>
		/// The user's service provider.
		/// </summary>
		public Provider Provider { get; }
	}

	/// <summary>
	/// An error answered with its status code and text.
	/// </summary>
	sealed class ApiException : Exception
	{
		/// <summary>
		/// Creates the error.
		/// </summary>
		public ApiException(int status, string message) : base(message)
		{
			Status = status;
		}

		/// <summary>
		/// The HTTP status code to answer with.
		/// </summary>
		public int Status { get; }
	}

	/// <summary>
	/// Reading and writing the values of JSON rows in the app's wire format.
	/// </summary>
	static class Wire
	{
		static readonly Regex MsDate = new Regex(@"^/Date\((-?\d+)([+-]\d{4})?\)/$");
		static readonly Regex SeedRelative = new Regex(@"^@([+-]\d+)(?:T(\d{2}):(\d{2}))?$");
		static readonly Regex SeedIso = new Regex(@"^\d{4}-\d{2}-\d{2}(T\d{2}:\d{2}(:\d{2})?)?$");

		/// <summary>
		/// Options for the JSON the Server writes.
		/// </summary>
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};

		/// <summary>
		/// A date in the wire form: the wall-clock time written as if it were UTC.
		/// </summary>
		public static string Date(DateTime value)
		{
			var ms = (long)(DateTime.SpecifyKind(value, DateTimeKind.Utc) - DateTime.UnixEpoch).TotalMilliseconds;
			return "/Date(" + ms.ToString(CultureInfo.InvariantCulture) + ")/";
		}

		/// <summary>
		/// Reads a date in the wire form or ISO form; null for a missing or other value.
		/// </summary>
		public static DateTime? Date(JsonNode node)
		{
			if (node is not JsonValue v || !v.TryGetValue(out string s))
				return null;
			var m = MsDate.Match(s);
			if (m.Success)
				return DateTime.UnixEpoch.AddMilliseconds(long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
			if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
				return d;
			return null;
		}

		/// <summary>
		/// A date member, or DateTime.MinValue (the app's "not set") when missing.
		/// </summary>
		public static DateTime DateOrMin(JsonNode node)
		{
			return Date(node) ?? DateTime.MinValue;
		}

		/// <summary>
		/// An integer member; 0 when missing.
		/// </summary>
		public static int Int(JsonNode node)
		{
			if (node is JsonValue v)
			{
				if (v.TryGetValue(out int i))
					return i;
				if (v.TryGetValue(out double d))
					return (int)d;
				if (v.TryGetValue(out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
					return i;
			}
			return 0;
		}

		/// <summary>
		/// A number member; 0 when missing.
		/// </summary>
		public static decimal Dec(JsonNode node)
		{
			if (node is JsonValue v)
			{
				if (v.TryGetValue(out decimal m))
					return m;
				if (v.TryGetValue(out string s) && decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out m))
					return m;
			}
			return 0m;
		}

		/// <summary>
		/// A boolean member; false when missing.
		/// </summary>
		public static bool Bool(JsonNode node)
		{
			return node is JsonValue v && v.TryGetValue(out bool b) && b;
		}

		/// <summary>
		/// A string member; null when missing.
		/// </summary>
		public static string Str(JsonNode node)
		{
			if (node is not JsonValue v)
				return null;
			if (v.TryGetValue(out string s))
				return s;
			return node.ToJsonString();
		}

		/// <summary>
		/// The member of a JSON object with the name, ignoring case; null when missing.
		/// </summary>
		public static JsonNode Get(JsonObject o, string name)
		{
			if (o == null)
				return null;
			foreach (var p in o)
			{
				if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase))
					return p.Value;
			}
			return null;
		}

		/// <summary>
		/// A copy of a row, read back from its JSON text so that every value reads the same way
		/// whether it came from a request or from the Server's own code.
		/// </summary>
		public static JsonObject Clone(JsonObject row)
		{
			return JsonNode.Parse(row.ToJsonString()).AsObject();
		}

		/// <summary>
		/// Turns the seed's ISO and relative dates into the wire form.
		/// </summary>
		public static JsonObject SeedDates(JsonObject row, DateTime today)
		{
			foreach (var p in row.ToArray())
			{
				if (p.Value is JsonValue v && v.TryGetValue(out string s))
				{
					var r = SeedRelative.Match(s);
					if (r.Success)
					{
						var d = today.AddDays(int.Parse(r.Groups[1].Value, CultureInfo.InvariantCulture));
						if (r.Groups[2].Success)
							d = d.AddHours(int.Parse(r.Groups[2].Value, CultureInfo.InvariantCulture)).AddMinutes(int.Parse(r.Groups[3].Value, CultureInfo.InvariantCulture));
						row[p.Key] = Date(d);
					}
					else if (SeedIso.IsMatch(s))
						row[p.Key] = Date(DateTime.Parse(s, CultureInfo.InvariantCulture));
				}
			}
			return row;
		}
	}
}
