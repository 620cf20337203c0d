/*
 * Keeps a record of the app's started activities so other code can find the one in front. A
 * lifecycle callback object registered in the constructor adds each activity to a shared static
 * list when it starts and removes it when it stops. It also passes created, started and resumed
 * activities to the CrossCurrentActivity plugin. TopLevelActivity returns the last list entry, or
 * else the activity whose stop emptied the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;

namespace AldeTro
{
	[Application]
	public class AldeTroApplication : Application
	{
		static readonly List<Activity> ActivityStack = new List<Activity>();
		/// <summary>
		/// Holds the activity whose stop emptied the stack, so TopLevelActivity still returns
		/// something until another activity starts. Every start clears it.
		/// </summary>
		private static Activity TempTopLevelActivity;

		sealed class ActivityLifecycleCallbackProxy : Java.Lang.Object, IActivityLifecycleCallbacks
		{
			public void OnActivityCreated(Activity activity, Bundle savedInstanceState) 
			{
				CrossCurrentActivity.Current.Activity = activity;
			}

			public void OnActivityDestroyed(Activity activity)
			{
			}

			public void OnActivityPaused(Activity activity)
			{
			}

			public void OnActivityResumed(Activity activity) 
			{
				CrossCurrentActivity.Current.Activity = activity;
			}

			public void OnActivitySaveInstanceState(Activity activity, Bundle outState) 
			{
			}

			public void OnActivityStarted(Activity activity)
			{
				ActivityStarting(activity);
				CrossCurrentActivity.Current.Activity = activity;
			}

			public void OnActivityStopped(Activity activity) 
			{
				ActivityStopping(activity);
			}
		}

		static void ActivityStarting(Activity activity)
		{
			ActivityStack.Add(activity);
			TempTopLevelActivity = null;
		}

		static void ActivityStopping(Activity activity)
		{
		    // Each stop must match an earlier start; a stop for an activity that is not in the
		    // list throws.
		    if (!ActivityStack.Remove (activity))
		        throw new InvalidOperationException ("Activity was not present on the stack.");

		    TempTopLevelActivity = ActivityStack.Count == 0
		        ? activity
		        : null;
		}

		public static Activity TopLevelActivity
		{
			get { return ActivityStack.LastOrDefault() ?? TempTopLevelActivity; }
		}

		public AldeTroApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
			: base(handle, transfer)
		{
			RegisterActivityLifecycleCallbacks(new ActivityLifecycleCallbackProxy());
		}
	}
}
