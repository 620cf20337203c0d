/*
 * Lists horses in lettered sections using view options named in the configuration. A tap opens the
 * horse screen for result, and a long press opens an actions popup. The list is built from Stubs
 * through CreateList, and its cells forward taps to whichever HorsesListActivity is top-most. When
 * a horse screen returns Ok, the list reloads. Leaving with Back clears the list cache.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using System;
using System.Linq;
using Path = System.IO.Path;
using File = System.IO.File;
using Android.Content.PM;
using AldeTro.Util;
using AldeTro.UI.ListTemplate;
using Environment = System.Environment;
using System.Web;
using Stream = System.IO.Stream;
using MemoryStream = System.IO.MemoryStream;
using Intent = Android.Content.Intent;
using Talroto;
using AldeTro.UI.HorseList;
using Android.Media;
using Xamarin.Forms.Platform.Android;
using AldeTro.UI.Forms.Pages;
using AldeTro.UI.Forms;

namespace AldeTro.UI.Activities
{
	[Activity(Label = "Horses", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class HorsesListActivity : ViewByBaseActivity<Horse, HorseViewBy, HorseOrderBy, HorseListItemTemplate>
	{
		/// <summary>
		/// Supplies every known view option, and SupportedViewBys matches configured names against
		/// it.
		/// </summary>
		private readonly HorseViewByFactory __viewByFactory = new HorseViewByFactory(App.Data.TalrotoSql); 

		public static void Start(Context context)
		{
			Intent intent = new Intent(context, typeof(HorsesListActivity));
			context.StartActivity(intent);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			UIUtil.SetScrollProperties(ListView);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			// Runs after base handling, so the cached list is dropped once the user leaves this
			// screen.
			ClearListCache();
		}

		public override string RootTitle { get { return "Horses"; } }

		public override HorseViewBy[] SupportedViewBys
		{
			// Keeps the configuration's order and takes the first alias that matches, ignoring
			// case. For example, configured names "name, TRAINER, foo" give the name and trainer
			// options plus a toast naming "foo". Each read of this property can show that toast,
			// including the check in OnCreateOptionsMenu.
			get
			{
				var viewBys = new System.Collections.Generic.List<HorseViewBy>();
				var unknownViewBys = new System.Collections.Generic.List<string>();

				foreach (var templateName in App.Data.Config.HorseViewBys)
				{
					var found = false;
					foreach (var item in __viewByFactory.All)
					{
						if (item.Alias.Equals(templateName, StringComparison.InvariantCultureIgnoreCase))
						{
							found = true;
							viewBys.Add(item);
							break;
						}
					}
					if (!found)
						unknownViewBys.Add(templateName);
				}
				if (unknownViewBys.Count > 0)
					Android.Widget.Toast.MakeText(this, "The following view options could not be resolved: " + string.Join(", ", unknownViewBys) + ". Please contact TALROTO Technology", ToastLength.Long).Show();
				return viewBys.ToArray();
			}
		}

		protected override void OnEntitySelected(Horse horse)
		{
			// Starting for result uses request code 0, which equals HorseRequest.HorseDetails, so
			// an Ok from the horse screen triggers a reload.
			HorseTabActivity.Start(this, horse, true);
		}

		protected override void CreateList(TableRoot newRoot)
		{
			// A new section starts only when the caption changes from the previous stub, so Stubs
			// must already be grouped by first letter. Captions A, A, B give two sections, while
			// A, B, A give three.
			var currentSection = (TableSection)null;
			// Every listed horse's ID is captured once and handed to each long-press handler for
			// the voice-note screen.
			var horseIds = Stubs.Select(s => s.Entity.HorseID).ToArray();
			foreach (var item in Stubs)
			{
				var horse = item.Entity;
				var caption = OrderBy.FirstLetterSelector(item);

				if (currentSection == null || currentSection.Caption != caption)
				{
					currentSection = new TableSection(caption);
					newRoot.Add(currentSection);
				}

				// Red-flagged stubs get a cell with the red flag image, and the others get a plain
				// two-line cell.
				var cell = item.RedFlag ? new RightImageTextCell(item.PrimaryText, item.SecondaryText) { ImageResourceID = Resource.Drawable.Redflag } : new TextCell(item.PrimaryText, item.SecondaryText);

				// The cached list outlives this activity, so a tap goes to the activity on top.
				cell.Tapped += () => (AldeTroApplication.TopLevelActivity as HorsesListActivity)?.OnEntitySelected(horse);
				cell.LongClick += () => (AldeTroApplication.TopLevelActivity as HorsesListActivity)?.OnLongEntitySelected(horse, horseIds);
				currentSection.Add(cell);
			}

		}

		/// <summary>
		/// Builds the popup from the same configuration flags that filter the horse screen's menu,
		/// and "Add Procedure" is always present.
		/// </summary>
		protected void OnLongEntitySelected(Horse horse, int[] horseIds)
		{
			if (horse == null)
				throw new ArgumentNullException("horse");

			var popUp = new PopUpDialog() { Title = "Actions" };


			popUp.Buttons.Add("Add Procedure", () => { ProcedureAddActivity.Start(0, horse.HorseID, 0); });

			if (!string.IsNullOrEmpty(App.Data.Config.FtpUserName) && !string.IsNullOrEmpty(App.Data.Config.FtpPassword))
				popUp.Buttons.Add("Progress Voice Note", () => RecordVoiceNotesActivity.Start(AldeTroApplication.TopLevelActivity, horse.HorseID, NoteSubType.Progress, horseIds));

			if (App.Data.Config.NoteEntryAllowed)
				popUp.Buttons.Add("Progress Text Note", () => NoteEntryActivity.Start(AldeTroApplication.TopLevelActivity, horse.HorseID, NoteSubType.Progress));

			if (App.Data.Config.HorseScreenShowDocumentsAndPhotos)
				popUp.Buttons.Add("Documents and Images", () => DocumentAndPhotoActivity.Start(AldeTroApplication.TopLevelActivity, horse.HorseID));

			if (App.Data.Config.HorseScreenSendSMS)
				popUp.Buttons.Add("SMS Interested Parties", () => SMSInterestedParties.Start(AldeTroApplication.TopLevelActivity, horse.HorseID));

			popUp.Show();

		}

		/// <summary>
		/// Matches the request code that HorseTabActivity.Start uses when asked to start for
		/// result.
		/// </summary>
		internal static class HorseRequest { public const int HorseDetails = 0; }

		//==============================
		// Menu

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			var inflater = this.MenuInflater;
			inflater.Inflate(Resource.Menu.HorsesMenu, menu);

			// The reports item needs both at least one report with category "horse", ignoring
			// case, and ad hoc report support in the configuration.
			if (App.Data.TalrotoSql.AdHocReports.Where(r => string.Equals(r.Category, "horse", StringComparison.OrdinalIgnoreCase)).Count() == 0)
				menu.RemoveItem(Resource.Id.menu_ad_hoc_reports);

			if (!App.Data.Config.AdHocReportsSupported())
				menu.RemoveItem(Resource.Id.menu_ad_hoc_reports);

			// The view-by choice is hidden when there is nothing to switch between.
			if (this.SupportedViewBys.Length < 2)
				menu.RemoveItem(Resource.Id.menu_viewby);

			return true;
		}

		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.menu_add_horse:
					this.StartActivityViaIntent<AddHorseActivity>();
					return true;
				case Resource.Id.menu_microchip_search:
					var builder = new AlertDialog.Builder(this);
					var entry = new EditText(this);
					entry.SetSingleLine(true);
					entry.RequestFocus();
					entry.InputType = Android.Text.InputTypes.ClassNumber;
					// The field is prefilled with a fixed digit string, and the cursor is placed
					// after it below so the user only types the rest.
					entry.Text = "985100010";
					builder.SetView(entry);
					builder.SetTitle("Enter microchip number:");
					builder.SetPositiveButton("OK", (s, e) =>
					{
						var inputManager = (Android.Views.InputMethods.InputMethodManager)GetSystemService(InputMethodService);
						inputManager.HideSoftInputFromWindow(entry.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
						// Spaces are removed so a number typed in groups still matches.
						UIUtil.MicrochipSearch(entry.Text.Replace(" ",""));
					});
					builder.Show();
					entry.RequestFocus();
					entry.SetSelection(entry.Text.Length);
					// The keyboard is requested after the dialog is shown so the entry has a
					// window to attach to.
					var inputManager2 = (Android.Views.InputMethods.InputMethodManager)GetSystemService(InputMethodService);
					inputManager2.ShowSoftInput(entry, Android.Views.InputMethods.ShowFlags.Implicit);
					return true;

				case Resource.Id.menu_ad_hoc_reports:
					FormsUtil.StartActivityWithNavigation(new SelectReportPage("horse"));
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Only an Ok from the horse screen reloads the list, and other results are ignored.
			if (resultCode == Result.Ok && requestCode == HorseRequest.HorseDetails)
			{
				LoadItemsAsync();
			}
		}

		//============================================

		public override bool OnSearchRequested()
		{
			this.StartActivityViaIntent<MainHorseSearchActivity>();

			// Returning false stops the system search UI because a custom search screen has
			// already been opened.
			return false;
		}

		//==============================
	}

}
