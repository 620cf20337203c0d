// Stand-in for Android: the OS side that creates the app's Application and launches its main activity.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace AndroidHost
{
	/// <summary>
	/// Boots the app as Android does: one Application object per process, created on the UI
	/// thread, then the launcher activity.
	/// </summary>
	public static class AppHost
	{
		/// <summary>
		/// The app's Application object, once booted.
		/// </summary>
		public static Application Application { get; private set; }

		/// <summary>
		/// Uses the data folder, starts the UI thread and creates the Application of the given
		/// class; a second boot in the same process keeps the first Application.
		/// </summary>
		public static void Boot(Type applicationType, string dataDirectory)
		{
			if (Application != null)
				return;
			DeviceStorage.Use(dataDirectory);
			AppResources.Register(applicationType.Assembly);
			MainThread.Start();
			MainThread.Invoke(() =>
			{
				Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			});
		}

		/// <summary>
		/// The activity marked MainLauncher in the app's assembly.
		/// </summary>
		public static Type LauncherActivity
		{
			get
			{
				return Application.GetType().Assembly.GetTypes()
					.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
					?? throw new InvalidOperationException("The app has no MainLauncher activity.");
			}
		}

		/// <summary>
		/// The launcher icon: brings the app's task back, or starts the launcher activity when
		/// the app has none.
		/// </summary>
		public static void Launch()
		{
			MainThread.Post(() =>
			{
				if (ActivityManager.Stack.Count > 0)
				{
					ActivityManager.BringToFront();
					return;
				}
				var intent = new Android.Content.Intent(Application, LauncherActivity);
				intent.AddFlags(Android.Content.ActivityFlags.NewTask);
				Application.StartActivity(intent);
			});
		}
	}
}
