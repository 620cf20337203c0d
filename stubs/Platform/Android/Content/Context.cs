// Stand-in for Android (Mono.Android's Android.Content.Context): the app's handle on the device's services.
using System;
using Android.App;
using AndroidHost;

namespace Android.Content
{
	/// <summary>
	/// Gives the app its package, files, preferences and system services, and starts activities.
	/// </summary>
	public abstract class Context : Java.Lang.Object
	{
		public const string PowerService = "power";
		public const string InputMethodService = "input_method";

		/// <summary>
		/// The package name from the app's manifest.
		/// </summary>
		public virtual string PackageName => AppResources.PackageName;

		public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

		/// <summary>
		/// The application object.
		/// </summary>
		public virtual Context ApplicationContext => AppHost.Application;

		public virtual ContentResolver ContentResolver => ContentResolver.Instance;

		/// <summary>
		/// The app's folder on external storage (under the Phone's data folder); made on first use.
		/// </summary>
		public virtual Java.IO.File GetExternalFilesDir(string type)
		{
			var path = DeviceStorage.ExternalFilesDirectory;
			if (type != null)
				path = System.IO.Path.Combine(path, type);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		/// <summary>
		/// The power and input-method services; null for a service the device does not offer.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case PowerService:
					return new Android.OS.PowerManager();
				case InputMethodService:
					return new Android.Views.InputMethods.InputMethodManager();
				default:
					return null;
			}
		}

		/// <summary>
		/// Starts the activity the intent names or matches. Outside an activity the intent needs
		/// the NewTask flag, as on Android.
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			if ((intent.Flags & ActivityFlags.NewTask) == 0)
				throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
			ActivityManager.StartActivity(this, intent, -1);
		}

		/// <summary>
		/// A named preferences file in the app's data folder; the same name gives the same object.
		/// </summary>
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferencesFile.Open(name);
		}

		/// <summary>
		/// The activity that windows made with this context belong to.
		/// </summary>
		internal virtual Activity OwnerActivity => null;
	}

	/// <summary>
	/// A context that stands for another; here the app's contexts are all made directly.
	/// </summary>
	public class ContextWrapper : Context
	{
	}

	public enum FileCreationMode
	{
		Private = 0
	}

	public enum DialogButtonType
	{
		Negative = -2,
		Neutral = -3,
		Positive = -1
	}

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		/// <summary>
		/// The item index, or the button (a DialogButtonType value).
		/// </summary>
		public int Which { get; }
	}

	/// <summary>
	/// Thrown when no activity answers an intent.
	/// </summary>
	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}
