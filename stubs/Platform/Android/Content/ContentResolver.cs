// Stand-in for Android (Mono.Android's Android.Content.ContentResolver): opens the files that content and file URIs name.
using System.IO;

namespace Android.Content
{
	/// <summary>
	/// Opens what a URI names; here every URI the app gets names a file on the device.
	/// </summary>
	public partial class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		ContentResolver()
		{
		}

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			return File.OpenRead(AndroidHost.DeviceStorage.PathOf(uri));
		}

		/// <summary>
		/// The MIME type from the file's extension.
		/// </summary>
		public string GetType(Android.Net.Uri url)
		{
			var extension = Path.GetExtension(AndroidHost.DeviceStorage.PathOf(url)).TrimStart('.');
			return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
		}
	}
}
