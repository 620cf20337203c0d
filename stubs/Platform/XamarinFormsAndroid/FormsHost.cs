// Stand-in for Xamarin.Forms.Platform.Android: the renderer side that tells pages when they appear and shows alerts, action sheets and pickers as Android dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// Does for each Forms activity what the renderers do on a device: page appearing and
	/// disappearing as pages come and go, the navigation bar's Back and Up, toolbar items,
	/// and the dialogs behind DisplayAlert, DisplayActionSheet and the pickers.
	/// </summary>
	public static class FormsHost
	{
		static readonly object Subscriber = new object();
		static readonly HashSet<NavigationPage> Hooked = new HashSet<NavigationPage>();
		static readonly HashSet<TabbedPage> HookedTabs = new HashSet<TabbedPage>();
		static readonly Dictionary<FormsApplicationActivity, bool> Appeared = new Dictionary<FormsApplicationActivity, bool>();
		const int ToolbarGroup = 0x7ffe;

		/// <summary>
		/// The page the activity shows: the top modal page, else the main page.
		/// </summary>
		public static Page RootPage(Activity activity)
		{
			var app = (activity as FormsApplicationActivity)?.FormsApp;
			if (app?.MainPage == null)
				return null;
			var modals = app.MainPage.Navigation.ModalStack;
			return modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
		}

		/// <summary>
		/// The innermost page on show: through navigation pages, the selected tab and the detail.
		/// </summary>
		public static Page CurrentPage(Page page)
		{
			while (true)
			{
				if (page is NavigationPage nav && nav.CurrentPage != null)
					page = nav.CurrentPage;
				else if (page is TabbedPage tabs && tabs.CurrentPage != null)
					page = tabs.CurrentPage;
				else if (page is FlyoutPage flyout && flyout.Detail != null)
					page = flyout.Detail;
				else
					return page;
			}
		}

		internal static void Attach(FormsApplicationActivity activity)
		{
			var app = activity.FormsApp;
			app.ModalPushed += (s, e) =>
			{
				var modals = app.MainPage.Navigation.ModalStack;
				var below = modals.Count > 1 ? modals[modals.Count - 2] : app.MainPage;
				below?.SendDisappearing();
				Hook(e.Modal);
				e.Modal.SendAppearing();
			};
			app.ModalPopped += (s, e) =>
			{
				e.Modal.SendDisappearing();
				RootPage(activity)?.SendAppearing();
			};
			app.PropertyChanging += (s, e) =>
			{
				if (e.PropertyName == nameof(Application.MainPage) && Appeared.ContainsKey(activity))
					app.MainPage?.SendDisappearing();
			};
			app.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName != nameof(Application.MainPage))
					return;
				Hook(app.MainPage);
				if (Appeared.ContainsKey(activity))
					app.MainPage?.SendAppearing();
			};
			Hook(app.MainPage);
		}

		internal static void Shown(FormsApplicationActivity activity)
		{
			if (Appeared.ContainsKey(activity))
				return;
			Appeared[activity] = true;
			RootPage(activity)?.SendAppearing();
		}

		internal static void Detach(FormsApplicationActivity activity)
		{
			if (Appeared.Remove(activity))
				RootPage(activity)?.SendDisappearing();
		}

		/// <summary>
		/// Marks every page in the tree as rendered, which lets it show alerts, and follows the
		/// pushes and pops of every navigation page.
		/// </summary>
		static void Hook(Page page)
		{
			if (page == null)
				return;
			page.IsPlatformEnabled = true;
			if (page is NavigationPage nav && Hooked.Add(nav))
			{
				nav.Pushed += (s, e) =>
				{
					var stack = nav.Navigation.NavigationStack;
					if (stack.Count > 1)
						stack[stack.Count - 2].SendDisappearing();
					Hook(e.Page);
					e.Page.SendAppearing();
				};
				nav.Popped += (s, e) =>
				{
					e.Page.SendDisappearing();
					nav.CurrentPage?.SendAppearing();
				};
				nav.PoppedToRoot += (s, e) =>
				{
					foreach (var popped in (e as PoppedToRootEventArgs)?.PoppedPages ?? Enumerable.Empty<Page>())
						popped.SendDisappearing();
					nav.CurrentPage?.SendAppearing();
				};
			}
			if (page is IPageContainer<Page> container)
				Hook(container.CurrentPage);
			if (page is TabbedPage tabs)
			{
				foreach (var child in tabs.Children)
					Hook(child);
				if (HookedTabs.Add(tabs))
				{
					// As the tab renderer does: the tab left disappears and the tab chosen appears.
					var shown = tabs.CurrentPage;
					tabs.CurrentPageChanged += (s, e) =>
					{
						shown?.SendDisappearing();
						shown = tabs.CurrentPage;
						shown?.SendAppearing();
					};
				}
			}
			if (page is NavigationPage navigation)
				foreach (var child in navigation.Navigation.NavigationStack)
					Hook(child);
		}

		internal static bool SendBackButtonPressed(FormsApplicationActivity activity)
		{
			var root = RootPage(activity);
			if (root == null)
				return false;
			if (root.SendBackButtonPressed())
				return true;
			var modals = activity.FormsApp.MainPage.Navigation.ModalStack;
			if (modals.Count > 0)
			{
				activity.FormsApp.MainPage.Navigation.PopModalAsync();
				return true;
			}
			return false;
		}

		internal static void SendHomeClicked(FormsApplicationActivity activity)
		{
			var root = RootPage(activity);
			var nav = root as NavigationPage ?? (CurrentPage(root)?.Parent as NavigationPage);
			if (nav != null && nav.Navigation.NavigationStack.Count > 1)
				nav.PopAsync();
		}

		/// <summary>
		/// Replaces the toolbar items in the menu with those of the page on show.
		/// </summary>
		internal static void PrepareMenu(FormsApplicationActivity activity, IMenu menu)
		{
			var items = ((global::Android.Views.Menu)menu).Items;
			items.RemoveAll(i => i.Order == ToolbarGroup);
			var page = CurrentPage(RootPage(activity));
			var toolbar = new List<ToolbarItem>();
			for (var p = page as Element; p != null; p = p.Parent)
				if (p is Page withItems)
					toolbar.AddRange(withItems.ToolbarItems.Where(t => !toolbar.Contains(t)));
			foreach (var toolbarItem in toolbar)
			{
				var item = menu.Add(0, 0, ToolbarGroup, toolbarItem.Text);
				var target = toolbarItem;
				item.SetOnMenuItemClickListener(new ToolbarClick(() => ((IMenuItemController)target).Activate()));
			}
		}

		sealed class ToolbarClick : Java.Lang.Object, IMenuItemOnMenuItemClickListener
		{
			readonly Action Action;

			public ToolbarClick(Action action)
			{
				Action = action;
			}

			public bool OnMenuItemClick(IMenuItem item)
			{
				Action();
				return true;
			}
		}

		#region Dialogs

		/// <summary>
		/// The activity that shows the element: the Forms activity whose application holds it.
		/// </summary>
		static Activity ActivityOf(Element element)
		{
			var app = element;
			while (app != null && !(app is Application))
				app = app.Parent;
			return ActivityManager.Activities.OfType<FormsApplicationActivity>().LastOrDefault(a => a.FormsApp == app)
				?? ActivityManager.Top;
		}

		static void OnMain(Action action)
		{
			if (MainThread.IsCurrent)
				action();
			else
				MainThread.Post(action);
		}

		internal static void SubscribePopups()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) => OnMain(() => ShowAlert(page, args)));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) => OnMain(() => ShowActionSheet(page, args)));
		}

		static void ShowAlert(Page page, AlertArguments args)
		{
			var alert = new AlertDialog.Builder(ActivityOf(page)).Create();
			alert.SetTitle(args.Title);
			alert.SetMessage(args.Message);
			if (args.Accept != null)
				alert.SetButton((int)DialogButtonType.Positive, args.Accept, (o, e) => args.SetResult(true));
			alert.SetButton((int)DialogButtonType.Negative, args.Cancel, (o, e) => args.SetResult(false));
			alert.CancelEvent += (o, e) => args.SetResult(false);
			alert.Show();
		}

		static void ShowActionSheet(Page page, ActionSheetArguments args)
		{
			var builder = new AlertDialog.Builder(ActivityOf(page));
			builder.SetTitle(args.Title);
			var items = args.Buttons.ToArray();
			builder.SetItems(items, (o, e) => args.SetResult(items[e.Which]));
			if (args.Cancel != null)
				builder.SetPositiveButton(args.Cancel, (o, e) => args.SetResult(args.Cancel));
			if (args.Destruction != null)
				builder.SetNegativeButton(args.Destruction, (o, e) => args.SetResult(args.Destruction));
			var dialog = builder.Create();
			dialog.CancelEvent += (o, e) => args.SetResult(null);
			dialog.Show();
		}

		/// <summary>
		/// A tap on a picker: a list of its items; choosing one selects it.
		/// </summary>
		public static void OpenPicker(Picker picker)
		{
			var items = picker.Items.ToArray();
			new AlertDialog.Builder(ActivityOf(picker))
				.SetTitle(picker.Title)
				.SetItems(items, (o, e) => picker.SelectedIndex = e.Which)
				.SetNegativeButton("Cancel", null)
				.Show();
		}

		/// <summary>
		/// A tap on a date picker: the date dialog; OK sets the date.
		/// </summary>
		public static void OpenDatePicker(DatePicker picker)
		{
			var date = picker.Date;
			new DatePickerDialog(ActivityOf(picker), (o, e) => picker.Date = e.Date, date.Year, date.Month - 1, date.Day).Show();
		}

		/// <summary>
		/// A tap on a time picker: the time dialog; OK sets the time.
		/// </summary>
		public static void OpenTimePicker(TimePicker picker)
		{
			var time = picker.Time;
			new TimePickerDialog(ActivityOf(picker), (o, e) => picker.Time = new TimeSpan(e.HourOfDay, e.Minute, 0), time.Hours, time.Minutes, true).Show();
		}

		/// <summary>
		/// A long press on a cell with context actions: the actions as a list; choosing one runs it.
		/// </summary>
		public static void OpenContextActions(Cell cell)
		{
			var actions = cell.ContextActions.ToArray();
			new AlertDialog.Builder(ActivityOf(cell))
				.SetItems(actions.Select(a => a.Text).ToArray(), (o, e) => ((IMenuItemController)actions[e.Which]).Activate())
				.Show();
		}

		/// <summary>
		/// Raises a cell's Tapped, as the list or table it is in does when its row is tapped.
		/// </summary>
		public static void TapCell(Cell cell)
		{
			typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(cell, null);
		}

		#endregion
	}
}
