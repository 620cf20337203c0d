// Stand-in for Android (Mono.Android's Android.App.Application): the app process's context, told of every activity's lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
	/// <summary>
	/// The app's application object; the host creates it once, before any activity.
	/// </summary>
	public class Application : ContextWrapper
	{
		readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

		public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		/// <summary>
		/// The application context of the running app.
		/// </summary>
		public static Context Context => AndroidHost.AppHost.Application;

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			Callbacks.Add(callback);
		}

		/// <summary>
		/// Tells each registered callback of an activity's lifecycle step.
		/// </summary>
		internal void Dispatch(Action<IActivityLifecycleCallbacks> step)
		{
			foreach (var c in Callbacks.ToArray())
				step(c);
		}

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	/// <summary>
	/// The bar above an activity; the host shows the Up button when home-as-up is on.
	/// </summary>
	public class ActionBar : Java.Lang.Object
	{
		internal bool HomeAsUp;

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			HomeAsUp = showHomeAsUp;
		}

		public void SetHomeButtonEnabled(bool enabled)
		{
		}

		public void SetIcon(Android.Graphics.Drawables.Drawable icon)
		{
		}
	}
}
