// Stand-in for Android (Mono.Android's Android.Widget.TabHost): tabs whose content is an embedded activity.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidHost;

namespace Android.Widget
{
	/// <summary>
	/// A row of tabs over the content of the selected one. Each tab's intent starts an embedded
	/// activity when the tab is first selected; the first tab added is selected.
	/// </summary>
	public class TabHost : FrameLayout
	{
		internal readonly List<TabSpec> Tabs = new List<TabSpec>();
		internal int CurrentTab = -1;

		public TabHost(Context context) : base(context)
		{
		}

		public virtual TabSpec NewTabSpec(string tag) => new TabSpec(tag);

		public virtual void AddTab(TabSpec tabSpec)
		{
			Tabs.Add(tabSpec);
			if (CurrentTab < 0)
				SelectTab(0);
		}

		/// <summary>
		/// Removes the tabs and ends their activities.
		/// </summary>
		public virtual void ClearAllTabs()
		{
			var group = ViewContext as ActivityGroup;
			foreach (var tab in Tabs)
				if (tab.Activity != null)
					ActivityManager.DestroyChild(tab.Activity);
			Tabs.Clear();
			CurrentTab = -1;
			if (group != null)
				group.CurrentChild = null;
		}

		/// <summary>
		/// Shows the tab: the one on show pauses, the new one is started the first time and
		/// brought to the group's state.
		/// </summary>
		internal void SelectTab(int index)
		{
			var group = (ActivityGroup)ViewContext;
			var old = CurrentTab >= 0 && CurrentTab < Tabs.Count ? Tabs[CurrentTab].Activity : null;
			CurrentTab = index;
			var tab = Tabs[index];
			if (old != null && old != tab.Activity && old.State == Activity.LifeState.Resumed)
				old.PerformPause();
			if (tab.Activity == null)
				tab.Activity = ActivityManager.StartChild(group, tab.Content);
			group.CurrentChild = tab.Activity;
			if (group.State == Activity.LifeState.Resumed)
				ActivityManager.BringChildUp(tab.Activity);
		}

		public class TabSpec : Java.Lang.Object
		{
			internal readonly string Tag;
			internal string Label;
			internal Intent Content;
			internal Activity Activity;

			internal TabSpec(string tag)
			{
				Tag = tag;
			}

			public virtual TabSpec SetIndicator(string label)
			{
				Label = label;
				return this;
			}

			public virtual TabSpec SetContent(Intent intent)
			{
				Content = intent;
				return this;
			}
		}
	}
}
