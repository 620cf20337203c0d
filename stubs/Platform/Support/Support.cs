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
		/// The user of the stand-in device has granted the app every permission it declares.
		/// </summary>
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return Permission.Granted;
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
			var results = permissions.Select(p => Permission.Granted).ToArray();
			MainThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}

		/// <summary>
		/// No request was ever refused, so no rationale is due.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
		{
			return false;
		}
	}
}
