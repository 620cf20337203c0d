// Stands in for the outside servers' racing data: runners, entries, results and race fields worked out from a provider's meetings, races, nominations and places.
using System.Data;
using System.Globalization;
using System.Text.Json.Nodes;

namespace AldeTro.Server
{
	/// <summary>
	/// Racing views over a provider's tables: Meetings (MeetingID, MeetingDate, TrackID, State = the
	/// RISA stage), Races (RaceID, MeetingID, RaceNumber, Name, RaceTime, Distance, TotalPrize...),
	/// Nominations (NominationID, RaceID, HorseID, TabNumber, and the server's own FinishPosition)
	/// and Places (PlaceID, PlaceName, and the server's own AuState). A runner's RaceCode is its
	/// RaceID and its RaceEntryCode its NominationID.
	/// </summary>
	static class Racing
	{
		/// <summary>
		/// A nomination with its race, meeting, track and horse (track and horse may be null).
		/// </summary>
		internal sealed record Entry(JsonObject Nomination, JsonObject Race, JsonObject Meeting, JsonObject Place, JsonObject Horse)
		{
			/// <summary>
			/// The race's start, or the meeting's date when the race has none.
			/// </summary>
			public DateTime RaceTime => Wire.DateOrMin(Race["RaceTime"]) != DateTime.MinValue ? Wire.DateOrMin(Race["RaceTime"]) : Wire.DateOrMin(Meeting["MeetingDate"]);
		}

		/// <summary>
		/// Every live nomination of the provider whose race and meeting are known.
		/// </summary>
		internal static IEnumerable<Entry> AllEntries(Provider p)
		{
			return from n in p.Table("Nominations")
				   where !Wire.Bool(n["Expired"])
				   let race = p.Find("Races", Wire.Int(n["RaceID"]))
				   where race != null
				   let meeting = p.Find("Meetings", Wire.Int(race["MeetingID"]))
				   where meeting != null
				   select new Entry(n, race, meeting, p.Find("Places", Wire.Int(meeting["TrackID"])), p.Find("Horses", Wire.Int(n["HorseID"])));
		}

		/// <summary>
		/// The provider's current horses running today or later; for a vet, only the trainer's horses
		/// (trainerID not 0) at tracks in the state (state not empty).
		/// </summary>
		public static IEnumerable<JsonObject> Runners(Provider p, int trainerID, string state)
		{
			return AllEntries(p)
				.Where(e => e.Horse != null && Wire.Bool(e.Horse["CurrentHorse"]) && e.RaceTime.Date >= DateTime.Today)
				.Where(e => trainerID == 0 || Wire.Int(e.Horse["TrainerID"]) == trainerID)
				.Where(e => string.IsNullOrEmpty(state) || string.Equals(Wire.Str(e.Place?["AuState"]), state, StringComparison.OrdinalIgnoreCase))
				.OrderBy(e => e.RaceTime)
				.Select(e => Result(e, false));
		}

		/// <summary>
		/// A horse's entries in races today or later, or its results in earlier races (latest first).
		/// </summary>
		public static IEnumerable<JsonObject> Entries(Provider p, int horseID, bool results)
		{
			var entries = AllEntries(p).Where(e => Wire.Int(e.Nomination["HorseID"]) == horseID && (e.RaceTime.Date < DateTime.Today) == results);
			return (results ? entries.OrderByDescending(e => e.RaceTime) : entries.OrderBy(e => e.RaceTime)).Select(e => Result(e, results));
		}

		static JsonObject Result(Entry e, bool withPlacing)
		{
			var name = Wire.Str(e.Horse?["Name"]) ?? "Horse " + Wire.Int(e.Nomination["HorseID"]);
			var position = Wire.Int(e.Nomination["FinishPosition"]);
			return new JsonObject
			{
				["PrimaryText"] = withPlacing && position > 0 ? Ordinal(position) + " " + name : name,
				["SecondaryText"] = RaceTitle(e) + Environment.NewLine + "No. " + Wire.Int(e.Nomination["TabNumber"]) + ", " + e.RaceTime.ToString("HH:mm", CultureInfo.InvariantCulture),
				["GroupText"] = e.RaceTime.ToString("ddd d MMM yyyy", CultureInfo.InvariantCulture) + " " + Wire.Str(e.Place?["PlaceName"]),
				["RaceCode"] = Wire.Int(e.Race["RaceID"]),
				["RaceEntryCode"] = Wire.Int(e.Nomination["NominationID"]),
				["HorseID"] = Wire.Int(e.Nomination["HorseID"]),
				["NominationID"] = Wire.Int(e.Nomination["NominationID"]),
				["FieldsTitle"] = "R" + Wire.Int(e.Race["RaceNumber"]) + " " + Wire.Str(e.Place?["PlaceName"]),
			};
		}

		/// <summary>
		/// "R3 Maiden Plate 1200m".
		/// </summary>
		internal static string RaceTitle(Entry e)
		{
			return $"R{Wire.Int(e.Race["RaceNumber"])} {Wire.Str(e.Race["Name"])} {Wire.Int(e.Race["Distance"])}{Wire.Str(e.Race["DistanceUnits"]) ?? "m"}";
		}

		static string Ordinal(int n)
		{
			var suffix = (n % 100) is 11 or 12 or 13 ? "th" : (n % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
			return n + suffix;
		}

		/// <summary>
		/// The replay address of the nomination's race; null when the nomination is unknown.
		/// </summary>
		public static JsonNode ReplayLink(Provider p, int nominationID)
		{
			var e = AllEntries(p).FirstOrDefault(x => Wire.Int(x.Nomination["NominationID"]) == nominationID);
			if (e == null)
				return null;
			var place = (Wire.Str(e.Place?["PlaceName"]) ?? "track").ToLowerInvariant().Replace(' ', '-');
			return JsonValue.Create($"https://replays.example/{e.RaceTime:yyyy-MM-dd}/{place}/race-{Wire.Int(e.Race["RaceNumber"])}");
		}

		/// <summary>
		/// The field of a race: table "Race" (RaceName, PrizeMoney: strings, one row) and table
		/// "Runners" (Caption, Text: strings; RaceEntryCode: int; one row per runner by tab number).
		/// </summary>
		public static DataSet Fields(Provider p, int raceID)
		{
			var ds = new DataSet("MobileFields");
			var race = ds.Tables.Add("Race");
			race.Columns.Add("RaceName", typeof(string));
			race.Columns.Add("PrizeMoney", typeof(string));
			var runners = ds.Tables.Add("Runners");
			runners.Columns.Add("Caption", typeof(string));
			runners.Columns.Add("Text", typeof(string));
			runners.Columns.Add("RaceEntryCode", typeof(int));

			var entries = AllEntries(p).Where(e => Wire.Int(e.Race["RaceID"]) == raceID).OrderBy(e => Wire.Int(e.Nomination["TabNumber"])).ToList();
			var r = p.Find("Races", raceID) ?? throw new ApiException(404, "Race " + raceID + " not found.");
			var meeting = p.Find("Meetings", Wire.Int(r["MeetingID"]));
			var place = meeting == null ? null : p.Find("Places", Wire.Int(meeting["TrackID"]));
			var prize = Wire.Int(r["TotalPrize"]);
			race.Rows.Add(
				$"R{Wire.Int(r["RaceNumber"])} {Wire.Str(r["Name"])} - {Wire.Str(place?["PlaceName"])} {Wire.DateOrMin(r["RaceTime"]):ddd d MMM HH:mm}",
				prize == 0 ? string.Empty : $"{Wire.Str(r["TotalPrizeCurrency"]) ?? "$"}{prize.ToString("N0", CultureInfo.InvariantCulture)}");
			foreach (var e in entries)
			{
				var h = e.Horse;
				var trainer = h == null ? null : p.Find("People", Wire.Int(h["TrainerID"]));
				var position = Wire.Int(e.Nomination["FinishPosition"]);
				var lines = new List<string>
				{
					"Trainer: " + (Wire.Str(trainer?["DisplayName"]) ?? "-"),
					$"{Wire.Str(h?["Sire"])} x {Wire.Str(h?["Dam"])}",
					$"{Wire.Str(h?["Colour"])} {Wire.Str(h?["Sex"])}".Trim(),
				};
				if (position > 0)
					lines.Insert(0, "Finished " + Ordinal(position));
				runners.Rows.Add(
					$"{Wire.Int(e.Nomination["TabNumber"])}. {Wire.Str(h?["Name"]) ?? "Horse " + Wire.Int(e.Nomination["HorseID"])}",
					string.Join("\r\n", lines),
					Wire.Int(e.Nomination["NominationID"]));
			}
			return ds;
		}
	}
}
