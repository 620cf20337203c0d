// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts a Forms Application and shows its current page.
using System;
using Android.App;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// Hosts a Forms Application: its main page (or top modal page) is the activity's content;
	/// Back and the Up button go to the pages first; toolbar items join the options menu.
	/// </summary>
	public class FormsApplicationActivity : Activity
	{
		internal Xamarin.Forms.Application FormsApp;

		protected FormsApplicationActivity()
		{
		}

		protected void LoadApplication(Xamarin.Forms.Application application)
		{
			if (application == null)
				throw new ArgumentNullException(nameof(application));
			FormsApp = application;
			Xamarin.Forms.Application.Current = application;
			FormsHost.Attach(this);
		}

		/// <summary>
		/// The page appears when the activity first comes on screen, as when its view is attached.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			if (FormsApp != null)
			{
				Xamarin.Forms.Application.Current = FormsApp;
				FormsHost.Shown(this);
			}
		}

		protected override void OnDestroy()
		{
			FormsHost.Detach(this);
			base.OnDestroy();
		}

		/// <summary>
		/// The current page handles Back first (a navigation page pops); otherwise the activity
		/// finishes.
		/// </summary>
		public override void OnBackPressed()
		{
			if (FormsHost.SendBackButtonPressed(this))
				return;
			base.OnBackPressed();
		}

		/// <summary>
		/// The Up button pops the navigation page when it has more than one page.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
				FormsHost.SendHomeClicked(this);
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Adds the current page's toolbar items to the menu.
		/// </summary>
		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			FormsHost.PrepareMenu(this, menu);
			return base.OnPrepareOptionsMenu(menu);
		}
	}

	public static class ContextExtensions
	{
		/// <summary>
		/// The activity the context is, or null for another context.
		/// </summary>
		public static Activity GetActivity(this global::Android.Content.Context context)
		{
			return context as Activity;
		}
	}
}
