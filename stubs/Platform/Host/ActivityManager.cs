// Stand-in for Android: the activity manager, keeping the app's task and moving activities through the lifecycle in Android's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace AndroidHost
{
	/// <summary>
	/// The app's task: a stack of activities, the top one on screen. Every change runs on the UI
	/// thread, posted, as Android schedules it.
	/// </summary>
	public static class ActivityManager
	{
		internal static readonly List<Activity> Stack = new List<Activity>();

		/// <summary>
		/// True while the task is behind the home screen.
		/// </summary>
		public static bool InBackground { get; private set; }

		/// <summary>
		/// The activity on screen, or null on the home screen.
		/// </summary>
		public static Activity Top => InBackground ? null : Stack.LastOrDefault();

		/// <summary>
		/// The activities of the task, bottom first.
		/// </summary>
		public static IReadOnlyList<Activity> Activities => Stack.ToArray();

		/// <summary>
		/// Starts what the intent names or matches; an intent no activity answers throws, as on
		/// Android.
		/// </summary>
		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			var target = intent.Action == Intent.ActionChooser ? (Intent)intent.GetExtra(Intent.ExtraIntent) : intent;
			var requester = requestCode >= 0 ? from as Activity : null;
			var type = Resolve(target);
			if (type == null)
			{
				var outside = OutsideApps.For(target);
				MainThread.Post(() => Launch(outside, target, requester, requestCode));
				return;
			}
			MainThread.Post(() => Launch(type, target, requester, requestCode));
		}

		static Type Resolve(Intent intent)
		{
			if (intent.Component != null)
				return intent.Component;
			if (intent.Action == null)
				return null;
			return AppHost.Application.GetType().Assembly.GetTypes().FirstOrDefault(t =>
				typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
		}

		static Activity Create(Type type, Intent intent, Activity requester, int requestCode)
		{
			if (type.Assembly != typeof(Activity).Assembly)
				AppResources.Register(type.Assembly);
			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			activity.Requester = requester;
			activity.RequestCode = requestCode;
			return activity;
		}

		static void Launch(Type type, Intent intent, Activity requester, int requestCode)
		{
			Launch(Create(type, intent, requester, requestCode));
		}

		internal static void Launch(Activity activity)
		{
			InBackground = false;
			var type = activity.GetType();
			var intent = activity.Intent;
			var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
			var reuse = mode != LaunchMode.Multiple || (intent.Flags & ActivityFlags.SingleTop) != 0;
			var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.Finishing);
			if (existing != null && ((intent.Flags & ActivityFlags.ClearTop) != 0 || mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || (reuse && existing == Stack.Last())))
			{
				foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
					Remove(above);
				if (reuse)
				{
					if (existing.State == Activity.LifeState.Resumed)
						existing.PerformPause();
					existing.PerformNewIntent(intent);
					BringUp(existing);
					return;
				}
				Remove(existing);
			}
			var previous = Stack.LastOrDefault();
			if (previous != null && previous.State == Activity.LifeState.Resumed)
				previous.PerformPause();
			Stack.Add(activity);
			activity.PerformCreate();
			if (activity.Finishing)
			{
				Stack.Remove(activity);
				activity.PerformDestroy();
				Screen.DropDialogs(activity);
				DeliverResult(activity);
				if (previous != null)
					BringUp(previous);
				return;
			}
			activity.PerformStart();
			activity.PerformResume();
			MainThread.Post(() => BuildOptionsMenu(activity));
			if (previous != null)
				previous.PerformStop();
		}

		/// <summary>
		/// Takes a finishing activity off the task and brings back the one below it, which first
		/// gets the result.
		/// </summary>
		internal static void CompleteFinish(Activity activity)
		{
			if (activity.State == Activity.LifeState.Destroyed || !Stack.Contains(activity))
				return;
			var wasTop = activity == Stack.Last();
			if (activity.State == Activity.LifeState.Resumed)
				activity.PerformPause();
			Stack.Remove(activity);
			DeliverResult(activity);
			if (wasTop && !InBackground && Stack.Count > 0)
				BringUp(Stack.Last());
			Stop(activity);
			activity.PerformDestroy();
			Screen.DropDialogs(activity);
		}

		/// <summary>
		/// Takes an activity off the task without bringing another up.
		/// </summary>
		static void Remove(Activity activity)
		{
			activity.Finishing = true;
			if (activity.State == Activity.LifeState.Resumed)
				activity.PerformPause();
			Stack.Remove(activity);
			DeliverResult(activity);
			Stop(activity);
			activity.PerformDestroy();
			Screen.DropDialogs(activity);
		}

		static void Stop(Activity activity)
		{
			if (activity.State == Activity.LifeState.Started || activity.State == Activity.LifeState.Paused)
				activity.PerformStop();
		}

		static void DeliverResult(Activity activity)
		{
			var requester = activity.Requester;
			if (requester == null || activity.RequestCode < 0)
				return;
			var code = activity.RequestCode;
			var result = activity.ResultCode;
			var data = activity.ResultData;
			requester.PendingResults.Add(() => requester.PerformActivityResult(code, result, data));
		}

		static void DeliverPending(Activity activity)
		{
			var pending = activity.PendingResults.ToArray();
			activity.PendingResults.Clear();
			if (activity.State == Activity.LifeState.Destroyed)
				return;
			foreach (var deliver in pending)
				deliver();
		}

		/// <summary>
		/// Brings a stopped or paused activity back on screen: started, given its results, resumed.
		/// </summary>
		static void BringUp(Activity activity)
		{
			if (activity.State == Activity.LifeState.Stopped || activity.State == Activity.LifeState.Created)
				activity.PerformStart();
			DeliverPending(activity);
			if (activity is ActivityGroup group)
				foreach (var child in group.Children.ToArray())
					DeliverPending(child);
			if (activity.State != Activity.LifeState.Resumed)
				activity.PerformResume();
		}

		/// <summary>
		/// Creates the embedded activity of a tab.
		/// </summary>
		internal static Activity StartChild(ActivityGroup group, Intent intent)
		{
			var child = Create(Resolve(intent), intent, null, -1);
			child.ParentActivity = group;
			group.Children.Add(child);
			child.PerformCreate();
			return child;
		}

		/// <summary>
		/// Starts and resumes an embedded activity with its group.
		/// </summary>
		internal static void BringChildUp(Activity child)
		{
			if (child.State == Activity.LifeState.Destroyed)
				return;
			if (child.State == Activity.LifeState.Created || child.State == Activity.LifeState.Stopped)
				child.PerformStart();
			DeliverPending(child);
			if (child.State != Activity.LifeState.Resumed)
				child.PerformResume();
		}

		internal static void DestroyChild(Activity child)
		{
			if (child.State == Activity.LifeState.Destroyed)
				return;
			if (child.State == Activity.LifeState.Resumed)
				child.PerformPause();
			Stop(child);
			child.PerformDestroy();
			((ActivityGroup)child.ParentActivity).Children.Remove(child);
			Screen.DropDialogs(child);
		}

		/// <summary>
		/// Home: the task goes behind the home screen, its top activity paused and stopped.
		/// </summary>
		internal static void MoveTaskToBack()
		{
			var top = Stack.LastOrDefault();
			InBackground = true;
			if (top == null)
				return;
			if (top.State == Activity.LifeState.Resumed)
				top.PerformPause();
			Stop(top);
		}

		/// <summary>
		/// The launcher icon with the task alive: its top activity comes back.
		/// </summary>
		internal static void BringToFront()
		{
			InBackground = false;
			if (Stack.Count > 0)
				BringUp(Stack.Last());
		}

		/// <summary>
		/// Destroys the activity and puts a new one from the same intent in its place.
		/// </summary>
		internal static void Recreate(Activity activity)
		{
			var index = Stack.IndexOf(activity);
			if (index < 0 || activity.State == Activity.LifeState.Destroyed)
				return;
			var wasResumed = activity.State == Activity.LifeState.Resumed;
			if (wasResumed)
				activity.PerformPause();
			Stop(activity);
			activity.PerformDestroy();
			Screen.DropDialogs(activity);
			var fresh = Create(activity.GetType(), activity.Intent, activity.Requester, activity.RequestCode);
			Stack[index] = fresh;
			fresh.PerformCreate();
			if (wasResumed)
			{
				fresh.PerformStart();
				fresh.PerformResume();
				BuildOptionsMenu(fresh);
			}
		}

		/// <summary>
		/// Builds the options menu of an activity on screen, as the action bar does after it starts
		/// and whenever it is invalidated.
		/// </summary>
		internal static void BuildOptionsMenu(Activity activity)
		{
			if (activity.State == Activity.LifeState.Destroyed || activity.ParentActivity != null)
				return;
			var menu = new Menu();
			activity.OptionsMenu = activity.OnCreateOptionsMenu(menu) ? menu : null;
		}

		/// <summary>
		/// The items of the top activity's options menu, after OnPrepareOptionsMenu; the Up
		/// button first when the action bar shows it. Runs on the UI thread.
		/// </summary>
		public static List<KeyValuePair<int, string>> OptionsMenu()
		{
			var list = new List<KeyValuePair<int, string>>();
			var activity = Top;
			if (activity == null)
				return list;
			if (activity.ActionBar != null && activity.ActionBar.HomeAsUp)
				list.Add(new KeyValuePair<int, string>(Android.Resource.Id.Home, "Up"));
			if (activity.OptionsMenu == null)
				BuildOptionsMenu(activity);
			var menu = activity.OptionsMenu;
			if (menu != null && activity.OnPrepareOptionsMenu(menu))
				list.AddRange(menu.Items.Where(i => i.Visible).Select(i => new KeyValuePair<int, string>(i.ItemId, i.Title)));
			return list;
		}

		/// <summary>
		/// Chooses an item of the top activity's options menu: the item's own listener first,
		/// then OnMenuItemSelected. The title picks among items that share an id.
		/// </summary>
		public static void SelectMenuItem(int itemId, string title)
		{
			var activity = Top;
			if (activity == null)
				return;
			var item = itemId == Android.Resource.Id.Home
				? new MenuItem { ItemId = itemId, Title = title }
				: activity.OptionsMenu?.Items.FirstOrDefault(i => i.ItemId == itemId && i.Title == title) ?? new MenuItem { ItemId = itemId, Title = title };
			if (item.Listener != null && item.Listener.OnMenuItemClick(item))
				return;
			activity.OnMenuItemSelected(0, item);
		}

		/// <summary>
		/// The Back button: the top dialog takes it, else the activity on screen (the current
		/// tab's activity in a tab group).
		/// </summary>
		public static void Back()
		{
			var dialog = Screen.Dialogs.LastOrDefault();
			if (dialog != null)
			{
				dialog.PressBack();
				return;
			}
			var top = Top;
			if (top == null)
				return;
			if (top is ActivityGroup group && group.CurrentChild != null)
				group.CurrentChild.OnBackPressed();
			else
				top.OnBackPressed();
		}

		/// <summary>
		/// Ends every activity and dialog, leaving the home screen; the process and its statics stay.
		/// </summary>
		public static void FinishAll()
		{
			foreach (var activity in Stack.AsEnumerable().Reverse().ToList())
				Remove(activity);
			InBackground = false;
			Screen.Clear();
		}
	}
}
