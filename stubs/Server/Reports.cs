// Stands in for the report servers: ad-hoc report data and value lists, CrystalReport and GetStatement PDFs, computed over the stored rows.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AldeTro.Server
{
	/// <summary>
	/// Ad-hoc reports over the provider's tables. A report's CommandText (and a value list's) is
	/// "Table [WHERE Member op value [AND ...]]" with op one of = &lt;&gt; &lt; &lt;= &gt; &gt;= LIKE, and value a
	/// literal or "@Parameter" (a condition whose parameter has no value is left out; a nullable
	/// parameter of the report given as 0, as the app sends "no horse", has none). A field key is
	/// a member of the row, or "Ref.Member": the row's member RefID leads to the row of the table keyed
	/// by RefID (of People when no table is), e.g. "horse.name", "procedure.description", "trainer.displayname".
	/// Members are found ignoring case; a date value given without a time compares with the date alone.
	/// </summary>
	sealed class Reports
	{
		static readonly Regex Condition = new Regex(@"^\s*(\S+)\s*(<>|<=|>=|=|<|>|LIKE)\s*(.+?)\s*$", RegexOptions.IgnoreCase);

		readonly Store Store;

		/// <summary>
		/// Creates the reports over the store.
		/// </summary>
		public Reports(Store store)
		{
			Store = store;
		}

		#region Web API

		/// <summary>
		/// GetAdHocReportData: one AdHocReportDataRow per row, ValuesJson holding the row's values as
		/// strings and FieldsJson each field's type ("System.String", "System.Integer",
		/// "System.Decimal", "System.DateTime", "System.Boolean"), keyed by the field keys.
		/// </summary>
		public JsonNode Data(Call c)
		{
			var report = c.BodyObject("AdHocReport");
			var parameters = ParseParameters(Wire.Str(c.B("SelectedAdHocReportParameterValues")));
			var (keys, rows) = Run(c.Session.Provider, report, parameters);
			var fields = new Dictionary<string, string>();
			foreach (var key in keys)
				fields[key] = TypeName(rows.Select(r => r[key]));
			var fieldsJson = JsonSerializer.Serialize(fields);
			return new JsonArray(rows.Select(r => (JsonNode)new JsonObject
			{
				["ValuesJson"] = JsonSerializer.Serialize(keys.ToDictionary(k => k, k => Text(r[k]))),
				["FieldsJson"] = fieldsJson,
			}).ToArray());
		}

		/// <summary>
		/// GetAdHocValueListValues: Key (the ValueMember) and Value (the DisplayMember) of each row
		/// of the value list's CommandText, by Value.
		/// </summary>
		public JsonNode ValueListValues(Call c)
		{
			var list = c.BodyObject("AdHocValueList");
			var p = c.Session.Provider;
			var valueMember = Wire.Str(list["ValueMember"]);
			var displayMember = Wire.Str(list["DisplayMember"]);
			return new JsonArray(Query(p, Wire.Str(list["CommandText"]), new Dictionary<string, string>())
				.Select(r => new { Key = Text(Resolve(p, r, valueMember)), Value = Text(Resolve(p, r, displayMember)) })
				.Where(v => v.Value.Length > 0)
				.DistinctBy(v => v.Key)
				.OrderBy(v => v.Value, StringComparer.OrdinalIgnoreCase)
				.Select(v => (JsonNode)new JsonObject { ["Key"] = v.Key, ["Value"] = v.Value })
				.ToArray());
		}

		#endregion

		#region PDFs

		/// <summary>
		/// CrystalReport?u&amp;p&amp;reportID&amp;parameterDictionaryJson: the report as a PDF.
		/// </summary>
		public Task CrystalReport(HttpContext http)
		{
			byte[] pdf;
			lock (Store.Gate)
			{
				var session = Store.LogIn(http.Request.Query["u"], http.Request.Query["p"]);
				var id = int.TryParse(http.Request.Query["reportID"], out var i) ? i : 0;
				var report = session.Provider.Table("AdHocReports").FirstOrDefault(r => Wire.Int(r["AdHocReportID"]) == id)
					?? throw new ApiException(404, "Report " + id + " not found.");
				var parameters = ParseParameters(http.Request.Query["parameterDictionaryJson"]);
				var (keys, rows) = Run(session.Provider, report, parameters);
				var captions = keys.Select(k => Wire.Str(session.Provider.Table("AdHocReportFields")
					.FirstOrDefault(f => Wire.Int(f["AdHocReportID"]) == id && Wire.Str(f["Key"]) == k)?["Caption"]) ?? k).ToList();
				var lines = new List<string>
				{
					Wire.Str(report["Title"]),
					session.Provider.Name + " - " + DateTime.Now.ToString("d MMM yyyy HH:mm", CultureInfo.InvariantCulture),
				};
				if (parameters.Count > 0)
					lines.Add(string.Join(", ", parameters.Select(kv => kv.Key.TrimStart('@') + ": " + kv.Value)));
				lines.Add(string.Empty);
				lines.Add(string.Join(" | ", captions));
				lines.AddRange(rows.Select(r => string.Join(" | ", keys.Select(k => Text(r[k])))));
				lines.Add(string.Empty);
				lines.Add(rows.Count + " rows");
				pdf = Pdf(lines);
			}
			return SendPdf(http, pdf);
		}

		/// <summary>
		/// GetStatement?u&amp;p&amp;statementDate&amp;whoAmI&amp;personID: the person's statement as a PDF:
		/// each procedure charged to them up to the date (by the business whoAmI, unless 0), either
		/// to them directly or to the horses they own a share of, at their share of the fee.
		/// </summary>
		public Task Statement(HttpContext http)
		{
			byte[] pdf;
			lock (Store.Gate)
			{
				var session = Store.LogIn(http.Request.Query["u"], http.Request.Query["p"]);
				var p = session.Provider;
				var personID = int.TryParse(http.Request.Query["personID"], out var i) ? i : 0;
				var business = int.TryParse(http.Request.Query["whoAmI"], out var w) ? w : 0;
				var asAt = DateTime.TryParse(http.Request.Query["statementDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Today;
				var person = p.Find("People", personID) ?? throw new ApiException(404, "Person " + personID + " not found.");
				var address = p.Table("Addresses").FirstOrDefault(a => Wire.Int(a["PersonID"]) == personID);

				var lines = new List<string>
				{
					"Statement - " + (Wire.Str(p.Find("People", business)?["DisplayName"]) ?? p.Name),
					"As at " + asAt.ToString("d MMM yyyy", CultureInfo.InvariantCulture),
					string.Empty,
					Wire.Str(person["DisplayName"]),
				};
				if (address != null)
					lines.Add(string.Join(", ", new[] { "Address1", "Suburb", "State", "PostCode" }.Select(m => Wire.Str(address[m])).Where(s => !string.IsNullOrEmpty(s))));
				lines.Add(string.Empty);

				var total = 0m;
				foreach (var h in p.Table("ProcedureHistory").Where(h => !Wire.Bool(h["Expired"])).OrderBy(h => Wire.DateOrMin(h["ProcedureDate"])))
				{
					var date = Wire.DateOrMin(h["ProcedureDate"]);
					if (date.Date > asAt.Date || (business != 0 && Wire.Int(h["ProviderID"]) != business))
						continue;
					var share = Wire.Int(h["PersonID"]) == personID ? 1m : p.Table("Shares")
						.Where(s => Wire.Int(s["HID"]) == Wire.Int(h["HorseID"]) && Wire.Int(s["OID"]) == personID && Wire.DateOrMin(s["DOP"]) <= date
							&& (Wire.DateOrMin(s["DOS"]) == DateTime.MinValue || Wire.DateOrMin(s["DOS"]) > date))
						.Sum(s => Wire.Dec(s["TheShare"]));
					var amount = Math.Round(Wire.Dec(h["Fee"]) * share, 2);
					if (amount == 0)
						continue;
					total += amount;
					lines.Add(string.Join("  ", new[]
					{
						date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
						Wire.Str(p.Find("Horses", Wire.Int(h["HorseID"]))?["Name"]),
						Wire.Str(p.Find("Procedures", Wire.Int(h["ProcedureID"]))?["Description"]),
						Wire.Str(h["Comments"]),
						share == 1m ? null : "(" + (share * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%)",
						amount.ToString("C", CultureInfo.GetCultureInfo("en-AU")),
					}.Where(s => !string.IsNullOrEmpty(s))));
				}
				lines.Add(string.Empty);
				lines.Add("Total due: " + total.ToString("C", CultureInfo.GetCultureInfo("en-AU")));
				pdf = Pdf(lines);
			}
			return SendPdf(http, pdf);
		}

		static Task SendPdf(HttpContext http, byte[] pdf)
		{
			// The app's downloader reads the length from this header.
			http.Response.Headers["file-size"] = pdf.Length.ToString(CultureInfo.InvariantCulture);
			return Media.File(http, pdf, ".pdf");
		}

		/// <summary>
		/// A PDF of the lines in Helvetica, 56 lines a page.
		/// </summary>
		static byte[] Pdf(IList<string> lines)
		{
			var pages = lines.Select((l, i) => (l, i)).GroupBy(x => x.i / 56, x => x.l).Select(g => g.ToList()).DefaultIfEmpty(new List<string>()).ToList();
			var objects = new List<string>
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
			};
			for (var i = 0; i < pages.Count; i++)
			{
				var text = new StringBuilder("BT /F1 10 Tf 14 TL 40 800 Td\n");
				foreach (var line in pages[i])
					text.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
				text.Append("ET");
				objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
				objects.Add("<< /Length " + Encoding.Latin1.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream");
			}
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (var i = 0; i < objects.Count; i++)
			{
				offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
				pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
			}
			var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
			pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
			foreach (var o in offsets)
				pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
			pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			return Encoding.Latin1.GetBytes(pdf.ToString());
		}

		#endregion

		#region Queries

		/// <summary>
		/// The report's field keys (its AdHocReportFields by VisiblePosition, or the members of its
		/// rows when it has none) and its rows with each key's value.
		/// </summary>
		static (List<string> Keys, List<Dictionary<string, JsonNode>> Rows) Run(Provider p, JsonObject report, Dictionary<string, string> parameters)
		{
			var id = Wire.Int(report["AdHocReportID"]);
			var stored = p.Table("AdHocReports").FirstOrDefault(r => Wire.Int(r["AdHocReportID"]) == id) ?? report;
			var nullable = p.Table("AdHocReportParameters").Where(x => Wire.Int(x["AdHocReportID"]) == id && Wire.Bool(x["Nullable"]))
				.Select(x => Wire.Str(x["ParameterName"])).ToHashSet(StringComparer.OrdinalIgnoreCase);
			parameters = parameters.Where(kv => !(kv.Value == "0" && nullable.Contains(kv.Key))).ToDictionary(kv => kv.Key, kv => kv.Value);
			var source = Query(p, Wire.Str(stored["CommandText"]), parameters).ToList();
			var keys = p.Table("AdHocReportFields").Where(f => Wire.Int(f["AdHocReportID"]) == id)
				.OrderBy(f => Wire.Int(f["VisiblePosition"])).Select(f => Wire.Str(f["Key"])).ToList();
			if (keys.Count == 0)
				keys = source.SelectMany(r => r.Select(m => m.Key)).Distinct().ToList();
			return (keys, source.Select(r => keys.ToDictionary(k => k, k => Resolve(p, r, k))).ToList());
		}

		/// <summary>
		/// The rows of "Table [WHERE ...]".
		/// </summary>
		static IEnumerable<JsonObject> Query(Provider p, string commandText, Dictionary<string, string> parameters)
		{
			var parts = Regex.Split(commandText ?? string.Empty, @"\s+WHERE\s+", RegexOptions.IgnoreCase);
			var conditions = parts.Length > 1 ? Regex.Split(parts[1], @"\s+AND\s+", RegexOptions.IgnoreCase) : Array.Empty<string>();
			var tests = new List<Func<JsonObject, bool>>();
			foreach (var condition in conditions)
			{
				var m = Condition.Match(condition);
				if (!m.Success)
					throw new ApiException(400, "Cannot read the condition '" + condition + "'.");
				var member = m.Groups[1].Value;
				var op = m.Groups[2].Value.ToUpperInvariant();
				var value = m.Groups[3].Value.Trim('\'');
				if (value.StartsWith('@'))
				{
					var name = parameters.Keys.FirstOrDefault(k => string.Equals(k.TrimStart('@'), value.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
					if (name == null || string.IsNullOrEmpty(parameters[name]))
						continue;
					value = parameters[name];
				}
				tests.Add(r => Test(Resolve(p, r, member), op, value));
			}
			return p.Table(parts[0].Trim()).Where(r => tests.All(t => t(r)));
		}

		static bool Test(JsonNode node, string op, string value)
		{
			if (op == "LIKE")
				return (Text(node)).Contains(value.Trim('%'), StringComparison.OrdinalIgnoreCase);
			int order;
			if (Wire.Date(node) is DateTime date && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var other))
				order = (value.Length <= 10 ? date.Date : date).CompareTo(other);
			else if (node is JsonValue v && v.TryGetValue(out bool b))
				order = b == (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) ? 0 : 1;
			else if (node is JsonValue n && n.TryGetValue(out decimal number) && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var given))
				order = number.CompareTo(given);
			else if (node == null && (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)))
				order = 0;
			else
				order = string.Compare(Text(node), value, StringComparison.OrdinalIgnoreCase);
			return op switch
			{
				"=" => order == 0,
				"<>" => order != 0,
				"<" => order < 0,
				"<=" => order <= 0,
				">" => order > 0,
				_ => order >= 0,
			};
		}

		/// <summary>
		/// The value of a field key in the row (see the class summary); null when missing.
		/// </summary>
		static JsonNode Resolve(Provider p, JsonObject row, string key)
		{
			if (string.IsNullOrEmpty(key))
				return null;
			var dot = key.IndexOf('.');
			if (dot < 0)
				return Wire.Get(row, key);
			var reference = key.Substring(0, dot) + "ID";
			var table = Store.Keys.FirstOrDefault(k => string.Equals(k.Value, reference, StringComparison.OrdinalIgnoreCase)).Key ?? "People";
			return Wire.Get(p.Find(table, Wire.Int(Wire.Get(row, reference))), key.Substring(dot + 1));
		}

		static Dictionary<string, string> ParseParameters(string json)
		{
			if (string.IsNullOrEmpty(json))
				return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
		}

		/// <summary>
		/// A value as the report shows it: dates as "yyyy-MM-ddTHH:mm:ss", numbers in the invariant culture.
		/// </summary>
		static string Text(JsonNode node)
		{
			if (node == null)
				return string.Empty;
			if (Wire.Date(node) is DateTime date)
				return date.ToString("s", CultureInfo.InvariantCulture);
			if (node is JsonValue v && v.TryGetValue(out decimal d))
				return d.ToString(CultureInfo.InvariantCulture);
			if (node is JsonValue b && b.TryGetValue(out bool flag))
				return flag ? "True" : "False";
			return Wire.Str(node) ?? string.Empty;
		}

		static string TypeName(IEnumerable<JsonNode> values)
		{
			var present = values.Where(v => v != null).ToList();
			if (present.Count == 0)
				return "System.String";
			if (present.All(v => Wire.Date(v) != null))
				return "System.DateTime";
			if (present.All(v => v is JsonValue b && b.TryGetValue(out bool _)))
				return "System.Boolean";
			if (present.All(v => v is JsonValue n && n.TryGetValue(out decimal d) && d == decimal.Truncate(d)))
				return "System.Integer";
			if (present.All(v => v is JsonValue n && n.TryGetValue(out decimal _)))
				return "System.Decimal";
			return "System.String";
		}

		#endregion
	}
}
