// Talroto replacement, written from the app's calls to the maker's library: URLs joined.
namespace Talroto.Text
{
	/// <summary>
	/// Helpers for URLs.
	/// </summary>
	public static class UrlUtil
	{
		/// <summary>
		/// Joins a base URL and a relative part with exactly one "/" between them. The relative part
		/// (which may carry a query) is used as it is.
		/// </summary>
		public static string Combine(string baseUrl, string relative)
		{
			if (string.IsNullOrEmpty(relative))
				return baseUrl;

			return baseUrl.TrimEnd('/') + "/" + relative.TrimStart('/');
		}
	}
}
