// Stand-in for Android (Mono.Android's Android.App.Activity): a screen of the app, driven through Android's lifecycle by the host.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	/// <summary>
	/// A screen of the app. The host creates it from an intent and calls its lifecycle methods in
	/// Android's order on the UI thread.
	/// </summary>
	public class Activity : ContextThemeWrapper
	{
		#region Host state

		internal enum LifeState { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }

		internal LifeState State = LifeState.Initial;
		internal bool Finishing;
		internal Activity Requester;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal readonly List<Action> PendingResults = new List<Action>();
		internal Activity ParentActivity;
		internal View ContentView;
		internal Menu OptionsMenu;
		ActionBar Bar;
		string TitleText;

		#endregion

		public Activity()
		{
		}

		/// <summary>
		/// The action bar; embedded (tab) activities have none.
		/// </summary>
		public virtual ActionBar ActionBar => ParentActivity != null ? null : (Bar ?? (Bar = new ActionBar()));

		/// <summary>
		/// The intent that started the activity.
		/// </summary>
		public virtual Intent Intent { get; set; }

		public virtual MenuInflater MenuInflater => new MenuInflater(this);

		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

		/// <summary>
		/// The title shown in the action bar; defaults to the activity's label.
		/// </summary>
		public virtual string Title
		{
			get { return TitleText ?? DefaultTitle(); }
			set { TitleText = value; }
		}

		string DefaultTitle()
		{
			var attribute = GetType().GetCustomAttribute<ActivityAttribute>();
			return attribute?.Label ?? AppResources.ApplicationLabel ?? GetType().Name;
		}

		internal override Activity OwnerActivity => this;

		#region Content

		public virtual void SetContentView(int layoutResID)
		{
			ContentView = AppResources.Inflate(this, layoutResID, null);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return ContentView?.FindViewById<T>(id);
		}

		#endregion

		#region Navigation

		public override void StartActivity(Intent intent)
		{
			ActivityManager.StartActivity(this, intent, -1);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			ActivityManager.StartActivity(this, intent, requestCode);
		}

		public virtual void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public virtual void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		/// <summary>
		/// Ends the activity; the host pauses, stops and destroys it and brings back the one
		/// below. An embedded activity finishes its parent.
		/// </summary>
		public virtual void Finish()
		{
			if (ParentActivity != null)
			{
				ParentActivity.Finish();
				return;
			}
			if (Finishing)
				return;
			Finishing = true;
			MainThread.Post(() => ActivityManager.CompleteFinish(this));
		}

		/// <summary>
		/// Sends the app to the background: every activity is paused and stopped but kept.
		/// </summary>
		public virtual bool MoveTaskToBack(bool nonRoot)
		{
			MainThread.Post(ActivityManager.MoveTaskToBack);
			return true;
		}

		/// <summary>
		/// Destroys this instance and creates a new one from the same intent.
		/// </summary>
		public virtual void Recreate()
		{
			MainThread.Post(() => ActivityManager.Recreate(this));
		}

		/// <summary>
		/// Runs the action on the UI thread: at once when already there, otherwise queued.
		/// </summary>
		public void RunOnUiThread(Action action)
		{
			if (MainThread.IsCurrent)
				action();
			else
				MainThread.Post(action);
		}

		#endregion

		#region Menus

		public virtual void InvalidateOptionsMenu()
		{
			MainThread.Post(() => ActivityManager.BuildOptionsMenu(this));
		}

		/// <summary>
		/// No context menu handler exists in the app, so registration only marks the view.
		/// </summary>
		public virtual void RegisterForContextMenu(View view)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return ParentActivity != null ? ParentActivity.OnCreateOptionsMenu(menu) : true;
		}

		public virtual bool OnPrepareOptionsMenu(IMenu menu)
		{
			return ParentActivity != null ? ParentActivity.OnPrepareOptionsMenu(menu) : true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return ParentActivity != null && ParentActivity.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// The options panel (feature 0) hands the item to OnOptionsItemSelected.
		/// </summary>
		public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			return featureId == 0 && OnOptionsItemSelected(item);
		}

		public virtual bool OnSearchRequested()
		{
			return false;
		}

		#endregion

		#region Lifecycle

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
			AppHost.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
		}

		protected virtual void OnStart()
		{
			AppHost.Application?.Dispatch(c => c.OnActivityStarted(this));
		}

		protected virtual void OnResume()
		{
			AppHost.Application?.Dispatch(c => c.OnActivityResumed(this));
		}

		protected virtual void OnPause()
		{
			AppHost.Application?.Dispatch(c => c.OnActivityPaused(this));
		}

		protected virtual void OnStop()
		{
			AppHost.Application?.Dispatch(c => c.OnActivityStopped(this));
		}

		protected virtual void OnDestroy()
		{
			AppHost.Application?.Dispatch(c => c.OnActivityDestroyed(this));
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		/// <summary>
		/// The Back button: finishes the activity.
		/// </summary>
		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
		}

		internal virtual void PerformCreate()
		{
			State = LifeState.Created;
			OnCreate(null);
		}

		internal virtual void PerformStart()
		{
			State = LifeState.Started;
			OnStart();
		}

		internal virtual void PerformResume()
		{
			State = LifeState.Resumed;
			OnResume();
		}

		internal virtual void PerformPause()
		{
			State = LifeState.Paused;
			OnPause();
		}

		internal virtual void PerformStop()
		{
			State = LifeState.Stopped;
			OnStop();
		}

		internal virtual void PerformDestroy()
		{
			State = LifeState.Destroyed;
			OnDestroy();
		}

		internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		#endregion
	}
}
