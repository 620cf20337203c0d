// Talroto replacement, written from the app's calls to the maker's library: helpers for strings.
namespace Talroto
{
	/// <summary>
	/// Helpers for strings.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// The value, or the fallback when the value is null or empty.
		/// </summary>
		public static string IfEmpty(this string value, string fallback)
		{
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}
}
