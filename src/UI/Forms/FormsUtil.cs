using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using AContext = Android.Content.Context;
using Xamarin.Forms.Platform.Android;
using XForms = Xamarin.Forms.Forms;
using XNavigationPage = Xamarin.Forms.NavigationPage;
using XPage = Xamarin.Forms.Page;
using Xamarin.Forms;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace AldeTro.UI.Forms
{
	/// <summary>
	/// Utilities for Xamarin.Forms.
	/// </summary>
	public static class FormsUtil
	{
		/// <summary>
		/// Starter to handle wrapping a XF page inside an Android activity.
		/// </summary>
		private static readonly ActivityStarter<FormsWrapperActivity, XPage> Starter =
			new ActivityStarter<FormsWrapperActivity, XPage>();

		/// <summary>
		/// Page is the root page handed to the activity, which may be a NavigationPage wrapper.
		/// </summary>
		public sealed class FormsActivityAppearedEventArgs : EventArgs
		{
			public XPage Page { get; }

			public FormsActivityAppearedEventArgs(XPage page)
			{
				Page = page;
			}
		}

		/// <summary>
		/// Android activity used to host a Forms page.
		/// </summary>
		[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
		public sealed class FormsWrapperActivity : FormsApplicationActivity
		{
			#region Fields

			private XPage Page;
			private bool _showBackButton;

			#endregion

			#region Properties

			public bool ShowBackButton
			{
				get { return _showBackButton; }
				set
				{
					// Setting true with no action bar throws; setting false is always allowed.
					if (value && ActionBar == null)
						throw new InvalidOperationException("Cannot set ShowBackButton to true on an activity which does not have an ActionBar.");

					_showBackButton = value;
					if (ActionBar != null)
					{
						ActionBar.SetDisplayHomeAsUpEnabled(value);
						ActionBar.SetHomeButtonEnabled(value);
					}
				}
			}

			#endregion

			#region Lifecycle

			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				// The page is taken from the starter's store using the intent, not read from the
				// bundle. If a recreated activity finds nothing there, it throws below.
				Page = Starter.ConsumeArg(Intent);

				if (Page == null)
					throw new InvalidOperationException("Page cannot be null.");

				// Forms must be initialised before LoadApplication.
				XForms.Init(this, savedInstanceState);
				LoadApplication(new AppImpl(Page));

				// The handler is never removed, so it lives as long as the page does.
				Page.DescendantRemoved +=
					async (_, __) => // Since TableView calls focus within onRemoveView, we need to delay assignment until afterwards
					{
						await Task.Yield();
						ShowBackButton = _showBackButton;
					};
			}

			protected override void OnStart()
			{
				base.OnStart();

				// Shows the back button on every start when there is an action bar; the
				// transparent icon hides the app icon.
				ShowBackButton = ActionBar != null;
				ActionBar?.SetIcon(new ColorDrawable(Android.Graphics.Color.Transparent));

				OnActivityAppeared(Page);

				// OnAppearing isn't called always so calling it here to be sure
				if (Page.Navigation != null && Page.Navigation.NavigationStack.Count > 0)
				{
					var current = Page.Navigation.NavigationStack.Last();

					MethodInfo onAppearingMethod = typeof(XPage).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
						.FirstOrDefault(m => m.Name == "OnAppearing" && m.GetParameters().Length == 0);
					if (onAppearingMethod == null)
						throw new MissingMethodException("Page.OnAppearing method cannot be resolved.");

					onAppearingMethod.Invoke(current, new object[] { });
				}
			}

			#endregion

			#region Methods

			public override bool OnOptionsItemSelected(IMenuItem item)
			{
				// Home closes the activity only when no page is left to pop; otherwise Forms
				// handles the navigation.
				if (Page.Navigation.ModalStack.Count <= 1 && Page.Navigation.NavigationStack.Count <= 1 && item.ItemId == Android.Resource.Id.Home)
				{
					Finish();
					return true;
				}

				return base.OnOptionsItemSelected(item);
			}

			#endregion

			private sealed class AppImpl : Xamarin.Forms.Application
			{
				public AppImpl(XPage page)
				{
					// Each activity gets its own Application with this page as MainPage.
					MainPage = page;
				}
			}
		}

		/// <summary>
		/// Static, so handlers stay attached after their activity ends until they are removed.
		/// </summary>
		public static event EventHandler<FormsActivityAppearedEventArgs> ActivityAppeared;

		private static void OnActivityAppeared(XPage page)
		{
			ActivityAppeared?.Invoke(null, new FormsActivityAppearedEventArgs(page));
		}
		#region Methods

		/// <summary>
		/// Wraps a Forms page inside an Android activity with its own action bar and starts the activity.
		/// Useful to host a Forms page outside the normal application 
		/// </summary>
		public static void StartActivity(XPage page)
		{
			Starter.StartActivity(page);
		}

		public static void StartActivityWithNavigation(this XPage page)
		{
			Starter.StartActivity(new XNavigationPage(page));
		}

		/// <summary>
		/// Wraps a Forms page inside an Android activity with its own action bar and starts the activity with the provided context.
		/// Useful to host a Forms page outside the normal application 
		/// </summary>
		public static void StartActivity(Context context, XPage page)
		{
			Starter.StartActivity(context, page);
		}

		#endregion

		#region Reference tracking

		/// <summary>
		/// Throws if any handler with a confirmed live target is still attached to
		/// ActivityAppeared.
		/// </summary>
		public static void EnsureNoReferences()
		{
			if (ActivityAppeared.HasConfirmedReferences())
				throw new InvalidOperationException("FormsUtil is holding an active object reference via ActivityAppeared handler.");
		}

		/// <summary>
		/// Checks for a handler that points at obj.
		/// </summary>
		public static void EnsureNoReferences(object obj)
		{
			if (ActivityAppeared.HasConfirmedReferences(obj))
				throw new InvalidOperationException("FormsUtil is holding an active object reference via ActivityAppeared handler.");
		}

		#endregion
	}
}
