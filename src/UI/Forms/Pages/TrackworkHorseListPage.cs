/*
 * Builds a daily trackwork list of horses, grouped by property, for the date held in
 * TrackworkModel.SingleProcedureDate. FillTable loads the horses on the property and that day's
 * scheduled work off the UI thread, adds extra horses depending on settings and configuration, and
 * then swaps in a new TableRoot. Prev and Next move the shared date by one day, show a loading
 * root, and refill the table. Each row opens a TrackworkEntryPage, and rows with scheduled work
 * get buttons drawn by TrackworkUI.
 */
using Talroto;
using Talroto.Linq;
using Talroto.Text;
using Talroto.Threading;
using AldeTro.Models;
using AldeTro.Models.Filters.Horses;
using AldeTro.Models.Procedures;
using AldeTro.Models.Procedures.Trackwork;
using AldeTro.UI.Forms.Trackwork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace AldeTro.UI.Forms.Pages
{
	public class TrackworkHorseListPage : ContentPage
	{
		public ProcedureType[] ProcedureTypes { get; }
		ToolbarItem PrevBarButtonItem;
		ToolbarItem TotalsBarButtonItem;
		ToolbarItem NextBarButtonItem;
		readonly TableView TableView;
		/// <summary>
		/// Shared by overlapping FillTable runs, so that each run can tell whether it has been
		/// superseded.
		/// </summary>
		CancellationTokenSource FillTableCts;
		public TrackworkHorseListPage (ProcedureType[] procedureTypes)
		{
			this.ProcedureTypes = procedureTypes;
			this.BackgroundColor = Color.White;
			this.Title = "Work items, " + TrackworkModel.SingleProcedureDate.ToShortDateString ();
			this.Content = TableView = new TableView {
				HasUnevenRows = true
			};
			PrevBarButtonItem = new ToolbarItem { Text = "Prev" };
			PrevBarButtonItem.Clicked += (a, b) => {
				TrackworkModel.SingleProcedureDate = TrackworkModel.SingleProcedureDate.AddDays (-1);
				ShowActivitySection ();
				FillTable ();
			};
			NextBarButtonItem = new ToolbarItem { Text = "Next" };
			NextBarButtonItem.Clicked += (a, b) => {
				TrackworkModel.SingleProcedureDate = TrackworkModel.SingleProcedureDate.AddDays (1);
				ShowActivitySection ();
				FillTable ();
			};
			TotalsBarButtonItem = new ToolbarItem { Text = "Totals" };
			TotalsBarButtonItem.Clicked += (a, b) => {
				MessageBox.Show ("TODO");
			};
			this.ToolbarItems.Add (PrevBarButtonItem);
			this.ToolbarItems.Add (TotalsBarButtonItem);
			this.ToolbarItems.Add (NextBarButtonItem);
			var b4 = new ToolbarItem { Text = "More horses", Command = new Command (() => {
					MessageBox.Show ("TODO");
				}) };
			this.ToolbarItems.Add (b4);
		}
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// A loading root is shown only on the first appearance; on later appearances the old
			// rows stay visible while FillTable rebuilds them.
			if (TableView.Root == null) {
				ShowActivitySection ();
			}
			FillTable ();
		}
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}
		void ShowActivitySection ()
		{
			this.Title = "Work items, " + TrackworkModel.SingleProcedureDate.ToShortDateString ();
			this.TableView.Root = TableViewUtil.CreateLoadingRoot ();
		}
		public async void FillTable ()
		{
			DateTime procedureDate = TrackworkModel.SingleProcedureDate;
			// After each await the run returns early if this token has been cancelled, which stops
			// a stale run from replacing the root.
			var ct = Cancellation.Renew (ref this.FillTableCts);
			string rootTitle = "Work items, " + procedureDate.ToShortDateString();
			TableRoot root = new TableRoot (rootTitle);
			List<HorseLocationInfo> horseLocations = await Task.Run (() => TrackworkModel.HorsesOnProperty ().ToList ());
			if (ct.IsCancellationRequested)
				return;
			TableSection section = null;
			// Scheduled work is keyed by horse ID, and each value holds all of that horse's items
			// for the date.
			IDictionary<int, ProcedureItemDetail[]> sections = await Task.Run (() => TrackworkModel.ScheduledWork (null, procedureDate, 0, true, null, true).GroupBy (d => d.ProcedureItem.HorseID).ToDictionary (g => g.Key, g => g.ToArray ()));
			if (ct.IsCancellationRequested)
				return;
			HashSet<int> horseIDs = new HashSet<int> (horseLocations.Select (l => l.Horse.HorseID));
			List<Horse> showHorses = new List<Horse>();
			// Extra horses are only added when the property setting is 0. With service provider ID
			// 874, every non-expired current horse is added. Otherwise, a horse is added when it
			// has scheduled work but isn't among the horses on the property.
			if (App.Settings.PropertyID == 0) {
				if (App.Data.Config.ServiceProviderID == 874) {
					foreach (var horse in App.Data.TalrotoSql.Horses) {
						if (!horse.Expired && horse.CurrentHorse) {
							showHorses.Add (horse);
						}
					}
				} else {
					foreach (var kvp in sections) {
						if (horseIDs.Contains (kvp.Key))
							continue;
						if (App.Data.TalrotoSql.Horses.TryFind (kvp.Key, out var horse)) {
							showHorses.Add (horse);
						}
					}
				}
			}
			// With service provider ID 475, horses are ordered by nickname or country and then by
			// name. For any other ID the first key is null for every horse, so the order is by
			// name only.
			foreach (var showHorse in (from h in showHorses orderby (App.Data.Config.ServiceProviderID == 475 ? h.GetNicknameOrCountry() : null) select h).ThenBy (h => h.Name)) {
				// These entries have no property, so they end up in the "-" section after the
				// property rows.
				horseLocations.Add (new HorseLocationInfo(showHorse, null, null, null, null));
			}
			if (App.Data.Config.ServiceProviderID == 874) {
				var filter = HorseFilterBuilder.FromSettings (App.Data, App.Settings).Build ();
				horseLocations = CollectionFilter.FilterByProjection (filter, horseLocations, hl => hl.Horse).ToList ();
			}
			var procedureTypeIDs = new HashSet<int> (this.ProcedureTypes.Select (pt => pt.ProcedureTypeID));
			foreach (var horseLocation in horseLocations) {
				string sectionTitle = horseLocation.Property == null ? "-" : horseLocation.Property.DisplayName;
				// A new section starts whenever the title differs from the previous row's title,
				// ignoring case. Rows from the same property that aren't adjacent therefore
				// produce separate sections.
				if (section == null || !String.Equals (section.Title, sectionTitle, StringComparison.OrdinalIgnoreCase)) {
					root.Add (section = new TableSection (sectionTitle));
				}
				// For example, name "Star" with brands "AB over 5" gives "Star, ab/5".
				string name = TextUtil.JoinNonEmpty (", ", horseLocation.Horse.Name, (horseLocation.Horse.FarSideBrands ?? String.Empty).ToLowerInvariant ().Replace (" over ", "/"));
				string locationStatus;
				if (horseLocation.Location != null && horseLocation.LocationStatus != null)
					locationStatus = String.Format ("{0} since {1}", horseLocation.LocationStatus.Description, horseLocation.Location.DateOfArrival.ToShortDateString ());
				else
					locationStatus = null;
				string text = TextUtil.JoinNonEmpty (Environment.NewLine, horseLocation.Horse.GetAgeColourSex (false), locationStatus);
				var have_root = new ButtonViewStringElement (name, text);
				// The handler reads the date current at tap time, and passes every listed horse in
				// row order along with the tapped horse.
				have_root.Tapped += async (_s, _e) => await this.Navigation.PushAsync (new TrackworkEntryPage (this.ProcedureTypes, horseLocations.Select (q => q.Horse).ToArray (), horseLocation.Horse, TrackworkModel.SingleProcedureDate));
				var procedureDetail = sections.TryGetValue (horseLocation.Horse.HorseID, out var procedureDetailList) ? procedureDetailList : null;
				// Buttons are drawn only for horses with scheduled work. FillTable is handed over
				// as a delegate.
				if(procedureDetail != null) {
					TrackworkUI.DrawButtons (have_root.ButtonView, horseLocation.Horse.Name, procedureDetail, procedureTypeIDs, this.Navigation, this.FillTable);
				}
				// The binding context is null when the horse has no scheduled work.
				have_root.BindingContext = procedureDetail;
				section.Add (have_root);
			}
			TableView.Root = root;
		}
	}
}
