// Stand-in for Android (Mono.Android's Android.Webkit.MimeTypeMap): file extensions and MIME types.
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> Types = new Dictionary<string, string>
		{
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" }, { "bmp", "image/bmp" },
			{ "pdf", "application/pdf" }, { "txt", "text/plain" }, { "htm", "text/html" }, { "html", "text/html" },
			{ "doc", "application/msword" }, { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
			{ "xls", "application/vnd.ms-excel" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
			{ "mp4", "video/mp4" }, { "3gp", "video/3gpp" }, { "mov", "video/quicktime" }, { "mp3", "audio/mpeg" }, { "amr", "audio/amr" }
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		/// <summary>
		/// The extension of the URL's last path segment, lower-case, or "".
		/// </summary>
		public static string GetFileExtensionFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return "";
			var path = url.Split('?', '#')[0];
			var name = path.Substring(path.LastIndexOf('/') + 1);
			var dot = name.LastIndexOf('.');
			// This stub lower-cases the extension and accepts any file name; Android returns the
			// extension as written, and gives "" when the name holds characters outside a small
			// allowed set.
			return dot >= 0 ? name.Substring(dot + 1).ToLowerInvariant() : "";
		}

		public string GetExtensionFromMimeType(string mimeType) => Types.FirstOrDefault(t => t.Value == mimeType).Key;

		internal string GetMimeTypeFromExtension(string extension) => extension != null && Types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
	}
}
