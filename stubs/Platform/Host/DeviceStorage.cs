// Stand-in for Android: the device's storage, all under one data folder given by the Phone.
using System;
using System.IO;

namespace AndroidHost
{
	/// <summary>
	/// Where the app's files live: the data folder holds the app's private files (MyDocuments),
	/// its shared preferences and the external storage.
	/// </summary>
	public static class DeviceStorage
	{
		static string Root;

		/// <summary>
		/// The data folder of the device.
		/// </summary>
		public static string DataDirectory => Root ?? throw new InvalidOperationException("The device has no data folder yet.");

		/// <summary>
		/// The app's private files folder, which .NET's MyDocuments points at.
		/// </summary>
		public static string FilesDirectory => Path.Combine(DataDirectory, "files");

		public static string ExternalStorageDirectory => Path.Combine(DataDirectory, "external");

		public static string ExternalFilesDirectory => Path.Combine(ExternalStorageDirectory, "Android", "data", AppResources.PackageName, "files");

		/// <summary>
		/// Sets the data folder and points HOME and MyDocuments at its files folder, as the app's
		/// private folder is on Android. Called once, before the app runs.
		/// </summary>
		public static void Use(string dataDirectory)
		{
			Root = Path.GetFullPath(dataDirectory);
			Directory.CreateDirectory(FilesDirectory);
			Directory.CreateDirectory(ExternalStorageDirectory);
			var config = Path.Combine(FilesDirectory, ".config");
			Directory.CreateDirectory(config);
			File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + FilesDirectory + "\"\n");
			Environment.SetEnvironmentVariable("HOME", FilesDirectory);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
		}

		/// <summary>
		/// The file a file:// or content:// URI of this device names.
		/// </summary>
		public static string PathOf(Android.Net.Uri uri)
		{
			return Android.Net.Uri.LocalPath(uri);
		}
	}
}
