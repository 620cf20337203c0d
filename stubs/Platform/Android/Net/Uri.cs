// Stand-in for Android (Mono.Android's Android.Net.Uri): URIs of web pages, phone numbers and the device's files.
using System;
using System.Collections.Generic;

namespace Android.Net
{
	/// <summary>
	/// A URI as text; file and content URIs of this device name a file.
	/// </summary>
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		static readonly Dictionary<string, string> ContentFiles = new Dictionary<string, string>();
		readonly string Text;

		Uri(string text)
		{
			Text = text;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

		/// <summary>
		/// A content URI that stands for the file, as a file provider gives out.
		/// </summary>
		internal static Uri ForContent(string authority, string path)
		{
			var text = "content://" + authority + "/files/" + System.Uri.EscapeDataString(System.IO.Path.GetFileName(path));
			lock (ContentFiles)
				ContentFiles[text] = path;
			return new Uri(text);
		}

		/// <summary>
		/// The decoded path, or null for a URI without one (such as tel:).
		/// </summary>
		public string Path
		{
			get
			{
				if (System.Uri.TryCreate(Text, UriKind.Absolute, out var uri))
					return uri.IsUnc || !Text.Contains("://") ? null : System.Uri.UnescapeDataString(uri.AbsolutePath);
				return Text;
			}
		}

		/// <summary>
		/// The local file the URI names.
		/// </summary>
		internal static string LocalPath(Uri uri)
		{
			lock (ContentFiles)
				if (ContentFiles.TryGetValue(uri.Text, out var path))
					return path;
			return uri.Text.StartsWith("file:") ? new System.Uri(uri.Text).LocalPath : uri.Path;
		}

		public override string ToString() => Text;
	}
}
