/*
 * Provides static services for the whole process. These are the flavour that supplies the web API
 * address, a SQLite user settings store in the documents folder, and data built from both plus an
 * API client tagged with ClientVersion. A preferences-backed settings object is also held here.
 * Static initializers run in declaration order, so Flavour, DirectoryPath, UserSettingsStore and
 * ClientVersion exist before Data is built. LogOff resets the API addresses and clears cached
 * data, config and settings.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using AldeTro.Api.Client;
using AldeTro.Composites;
using AldeTro.Customisation;
using AldeTro.Data;
using AldeTro.Settings;
using AldeTro.UserSettings;
using static System.Environment;

namespace AldeTro
{
	public class App
	{
		public static string WEB_API_URL
		{
			get { return Flavour.WebApiURL; }
		}

		public static string Version
		{
			get
			{
				return Application.Context.PackageManager.GetPackageInfo(
					Application.Context.PackageName, 0).VersionName;
			}
		}

		public static IApplicationFlavour Flavour { get; } = new AldeTroFlavour();

		public static string DirectoryPath { get; } = GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

		public static IUserSettingsStore UserSettingsStore { get; } =
			new SQLiteUserSettingsStore(
				Path.Combine(
					DirectoryPath, "UtilityDatabase.db"));
		
		public static string ClientVersion { get; } = ResolveClientVersion();

		public static AldeTroUserSettings Config
		{
			get { return Data.Config; }
		}
		
		public static AldeTroData Data { get; } =
			new AldeTroData(
				new AldeTroDataPaths(
					GetFolderPath(System.Environment.SpecialFolder.MyDocuments)),
				new AldeTroJsonApiClient(
					WEB_API_URL,
					ClientVersion),
				UserSettingsStore);

		public static AldeTroSettings Settings { get; } =
			new AldeTroSettings(
				new AndroidSettingsReaderWriter(
					"aldetro1"));
		
		/// <summary>
		/// Compares as System.Version, so 1.10 counts as newer than 1.9. Parse throws if either
		/// string is not a valid version.
		/// </summary>
		public static bool NeedsUpdating(string latest)
		{
		    var localAppVersion = System.Version.Parse (Version);
		    return System.Version.Parse (latest) > localAppVersion;
		}

		public static void LogOff()
		{

            Flavour.ResetWebApiURL();

			// Points both the live API client and the stored last URL at the address restored by
			// ResetWebApiURL, so the next session starts from it.
			Data.WebApi.ServiceUrl = Flavour.WebApiURL;
            App.Settings.LastWebApiUrl = Flavour.WebApiURL;
            App.Settings.LastVoiceNotesWebApiUrl = "https://voicenotes.example/voicenotes/api/";

            AldeTro.Services.VoiceNotes.VoiceNotesWebApiClient.WebApiURL = "https://voicenotes.example/voicenotes/api/";
			Data.ClearCache();
			Data.Config = null;
			UserSettingsStore.SaveSettings(null);
			App.Settings.Reset();
		}

		static string ResolveClientVersion()
		{
			var appInfo = Application.Context.PackageManager.GetPackageInfo(
				Application.Context.PackageName, 0);

			// Builds one line such as "name v1.2 (34) on Android <runtime> (SDK level 29) device:
			// maker model". The device ID is appended only when it can be read; a failure there
			// leaves the rest as built.
			var clientVersion = Flavour.ApplicationName + " v" + appInfo.VersionName + " (" + appInfo.VersionCode + ")";
			clientVersion += " on Android " + System.Environment.Version;
			clientVersion += " (SDK level " + Build.VERSION.Sdk + ")";
			clientVersion += " device: " + Build.Manufacturer + " " + Build.Model;
			try
			{
				var id = Android.Provider.Settings.Secure.GetString(
					Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

				clientVersion += " ID: " + id;
			}
			catch
			{
				//Do nothing!
			}

			return clientVersion;
		}

		
	}
}
