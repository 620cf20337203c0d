// Stand-in for Android (Mono.Android's Android.App.TabActivity and ActivityGroup): an activity that embeds one activity per tab.
using System.Collections.Generic;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
	/// <summary>
	/// Holds embedded activities and moves them with its own lifecycle: they resume with it,
	/// pause, stop and are destroyed after it.
	/// </summary>
	public class ActivityGroup : Activity
	{
		internal readonly List<Activity> Children = new List<Activity>();

		/// <summary>
		/// The embedded activity on show.
		/// </summary>
		internal Activity CurrentChild;

		internal override void PerformResume()
		{
			base.PerformResume();
			if (CurrentChild != null)
				ActivityManager.BringChildUp(CurrentChild);
		}

		internal override void PerformPause()
		{
			base.PerformPause();
			foreach (var child in Children.ToArray())
				if (child.State == LifeState.Resumed)
					child.PerformPause();
		}

		internal override void PerformStop()
		{
			base.PerformStop();
			foreach (var child in Children.ToArray())
				if (child.State == LifeState.Started || child.State == LifeState.Paused)
					child.PerformStop();
		}

		internal override void PerformDestroy()
		{
			base.PerformDestroy();
			foreach (var child in Children.ToArray())
				ActivityManager.DestroyChild(child);
			Children.Clear();
		}
	}

	/// <summary>
	/// An activity whose content is a TabHost; each tab's intent starts an embedded activity.
	/// </summary>
	public class TabActivity : ActivityGroup
	{
		/// <summary>
		/// The tab host of the content view; a plain one is made when the layout has none.
		/// </summary>
		public virtual TabHost TabHost
		{
			get
			{
				var host = FindViewById<TabHost>(AppResources.FrameworkId("tabhost"));
				if (host == null)
				{
					host = new TabHost(this) { Id = AppResources.FrameworkId("tabhost") };
					ContentView = host;
				}
				return host;
			}
		}
	}
}
