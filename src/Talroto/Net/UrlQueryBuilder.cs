// Talroto replacement, written from the app's calls to the maker's library: the query part of a URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Talroto.Net
{
	/// <summary>
	/// Builds the query part of a URL from named values.
	/// </summary>
	public class UrlQueryBuilder
	{
		/// <summary>
		/// The query parameters, in the order they were first set. A null value leaves its
		/// parameter out.
		/// </summary>
		public IDictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

		/// <summary>
		/// The query with its leading "?", such as "?u=a&amp;id=3", with names and values escaped
		/// and values in the invariant culture (booleans as "true"/"false"); "" when no parameter
		/// has a value.
		/// </summary>
		public override string ToString()
		{
			var parts = Parameters
				.Where(p => p.Value != null)
				.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Format(p.Value)))
				.ToArray();

			return parts.Length == 0 ? string.Empty : "?" + string.Join("&", parts);
		}

		static string Format(object value)
		{
			if (value is bool b)
				return b ? "true" : "false";

			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
