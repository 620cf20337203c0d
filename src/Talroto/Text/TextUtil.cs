// Talroto replacement, written from the app's calls to the maker's library: helpers for display text.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Talroto.Text
{
	/// <summary>
	/// Helpers for display text.
	/// </summary>
	public static class TextUtil
	{
		/// <summary>
		/// Joins the values that are neither null nor empty with the separator; "" when there are
		/// none.
		/// </summary>
		public static string JoinNonEmpty(string separator, params string[] values)
		{
			return values == null ? string.Empty : string.Join(separator, values.Where(v => !string.IsNullOrEmpty(v)));
		}

		/// <summary>
		/// The English ordinal suffix of the number: "st", "nd", "rd" or "th" (11 to 13 take "th").
		/// </summary>
		public static string NumericSuffix(int number)
		{
			var n = System.Math.Abs(number % 100);
			if (n >= 11 && n <= 13)
				return "th";

			switch (n % 10)
			{
				case 1: return "st";
				case 2: return "nd";
				case 3: return "rd";
				default: return "th";
			}
		}

		/// <summary>
		/// A horse name reduced to its proper name for comparison: a trailing bracketed country
		/// suffix such as "(NZ)" is dropped, then everything but letters and digits, and the rest is
		/// upper-cased. Null gives "".
		/// </summary>
		public static string StripNameProper(string name)
		{
			if (string.IsNullOrEmpty(name))
				return string.Empty;

			var proper = Regex.Replace(name, @"\s*\([^()]*\)\s*$", string.Empty);
			return new string(proper.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
		}

		/// <summary>
		/// Puts a space before each word that starts with a capital: "LeftForeFetlock" gives
		/// "Left Fore Fetlock"; a run of capitals stays together.
		/// </summary>
		public static string SplitOnCaps(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			var result = new StringBuilder(text.Length + 8);
			for (int i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (i > 0 && char.IsUpper(c) && text[i - 1] != ' ')
				{
					var afterLowerOrDigit = char.IsLower(text[i - 1]) || char.IsDigit(text[i - 1]);
					var endsCapitalRun = char.IsUpper(text[i - 1]) && i + 1 < text.Length && char.IsLower(text[i + 1]);
					if (afterLowerOrDigit || endsCapitalRun)
						result.Append(' ');
				}
				result.Append(c);
			}
			return result.ToString();
		}

		/// <summary>
		/// string.Format with this string as the format.
		/// </summary>
		public static string Format(this string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}
}
