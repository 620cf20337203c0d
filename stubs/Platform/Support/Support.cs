// Stand-in for the Android support library (Android.Support.V4): permission checks and requests, and the file provider.
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidHost;

namespace Android.Support.V4.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		/// <summary>
		/// Granted once the app has asked for it.
		/// </summary>
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return Permissions.IsGranted(permission) ? Permission.Granted : Permission.Denied;
		}
	}

	/// <summary>
	/// Gives content URIs for the app's files.
	/// </summary>
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			if (authority != context.PackageName + ".provider")
				throw new System.ArgumentException("Couldn't find meta-data for provider with authority " + authority);
			return Android.Net.Uri.ForContent(authority, file.AbsolutePath);
		}
	}
}
namespace Android.Support.V4.App
{
	public class ActivityCompat : Android.Support.V4.Content.ContextCompat
	{
		/// <summary>
		/// The user grants every request; the activity hears the answer after the current work.
		/// </summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			foreach (var permission in permissions)
				Permissions.Grant(permission);
			var results = permissions.Select(p => Permission.Granted).ToArray();
			MainThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}
}
