// Talroto replacement, written from the app's calls to the maker's library: HTTP content read as JSON.
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;

namespace Talroto.Net
{
	/// <summary>
	/// Helpers for <see cref="HttpContent"/>.
	/// </summary>
	public static class HttpContentExtensions
	{
		/// <summary>
		/// Reads the content, synchronously, as JSON into a T; an empty body gives the default.
		/// </summary>
		public static T DeserializeJson<T>(this HttpContent content)
		{
			using (var reader = new JsonTextReader(new StreamReader(content.ReadAsStream())))
				return JsonSerializer.CreateDefault().Deserialize<T>(reader);
		}
	}
}
