// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, which lets the real Xamarin.Forms package run on the stand-in device.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	/// <summary>
	/// Starts Xamarin.Forms on the device: its platform services, the system resources an
	/// Application needs, and the alerts and action sheets pages show as dialogs.
	/// </summary>
	public static class Forms
	{
		static bool IsInitialized;

		/// <summary>
		/// The context last given to Init.
		/// </summary>
		public static Context Context { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized)
				return;
			IsInitialized = true;
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
			FormsHost.SubscribePopups();
		}
	}
}
