/*
 * Lists a service provider's treatments grouped by procedure date and provider, filtered by a date
 * and a treatment category picked from the options menu. The chosen date and category are static
 * fields, so they carry over between instances of the screen for the life of the process. Each
 * change calls RefreshTreatmentDataAsync. It shows a loading placeholder, runs GetTreatmentData on
 * a worker thread to turn service rows into list items, then sorts and groups them. Finally it
 * swaps in the new adapter, an empty-result row or an error listing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Content;
using System.Data;
using AldeTro.UI.TreatmentList;
using AldeTro.UI.ListTemplate;
using AldeTro.Services.Treatments;
using Talroto.Threading;

namespace AldeTro.UI.Activities {

    [Activity(Label = "Treatments", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TreatmentsActivity : AldeTroListActivity
    {
        /// <summary>
        /// Values start at 1 and are passed to the service as ints. The category dialog maps them
        /// to zero-based positions by subtracting 1, so this order must match the list built there.
        /// </summary>
        public enum TreatmentType {
            Warning = 1,
            NotCleared,
            Procedures,
            Worksheet
        }

        private static DateTime SelectedDate = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
        private static TreatmentType SelectedTreatmentType = TreatmentType.Warning;
        private CancellationTokenSource RefreshDataCTS;

        private static class TypeStrings {
            public const string Warning = "Warnings";
            public const string NotCleared = "Not Cleared";
            public const string Procedures = "Procedures";
            public const string Worksheet = "Worksheet";
        }

        /// <summary>
        /// Gives the menu label for a category, which is also used in the screen title; values
        /// outside the enum give an empty string.
        /// </summary>
        public static string GetStringFromTreatmentType(TreatmentType type) {
            switch (type) {
                case TreatmentType.Warning: return TypeStrings.Warning;
                case TreatmentType.NotCleared: return TypeStrings.NotCleared;
                case TreatmentType.Procedures: return TypeStrings.Procedures;
                case TreatmentType.Worksheet: return TypeStrings.Worksheet;
                default: return "";
            }
        }

		public static void Start(Context context) {
		    var intent = new Intent(context, typeof(TreatmentsActivity));
		    context.StartActivity(intent);
		}

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);
			this.SetContentView(Resource.Layout.ListViewActivity);

			RefreshTreatmentDataAsync();
		}

		public async void RefreshTreatmentDataAsync() {
			// The title is built up front from the current filters, so the empty-result row and
			// the final title describe the request that was made.
			string title = GetStringFromTreatmentType(SelectedTreatmentType) + " - " + SelectedDate.ToShortDateString();

			// Start with empty title and loading spinner
			Title = string.Empty;
			ListAdapter = new LoadingSection();

			// Renew cancellation token
			var ct = Cancellation.Renew(ref RefreshDataCTS);

			try {
				// Fetch the treatment list
                DateTime date = DateTime.SpecifyKind(SelectedDate, DateTimeKind.Unspecified);
				// ToArray forces the lazy GetTreatmentData iterator, and with it the service call,
				// to run inside Task.Run off the UI thread. Sorting by newest date first, then
				// provider, then name places the rows of one date and provider next to each other,
				// and the grouping below relies on that.
				var treatmentList = await Task.Run(() => GetTreatmentData(App.Data.Config.ServiceProviderID, date, SelectedTreatmentType).OrderByDescending(t => t.Entity.ProcedureDate).ThenBy(t => t.Entity.Provider).ThenBy(t => t.Entity.Name).ToArray());
				ct.ThrowIfCancellationRequested();

				// Build grouped by date and provider
				var root = new TableRoot();
				TableSection section = null;
				foreach(var t in treatmentList) {
					string groupText = t.Entity.ProcedureDate.Value.ToShortDateString() + " - " + t.Entity.Provider;
					// A new section starts whenever the date-provider caption differs from the
					// previous row's. For example, rows (D1,A), (D1,A), (D1,B) give two sections,
					// the first holding two cells.
					if(section == null || section.Caption != groupText) {
						section = new TableSection(groupText);
						root.Add(section);
					}

					var cell = new TextCell(t.PrimaryText, t.SecondaryText);
					section.Add(cell);
				}

				if(treatmentList.Length == 0) {
					// Empty
					var emptySection = new TableSection("");
					var emptyCell = new TextCell("No items Found - " + title);
					emptySection.Add(emptyCell);
					root.Add(emptySection);
				}

				// Set listview data
				ListAdapter = root;
				Title = title;
			}
			catch(OperationCanceledException) {
				Console.WriteLine("Treatment Data Fetch Cancelled");
			}
			catch(Exception ex) {
				// Any other failure replaces the list with an Error section showing the exception
				// message and the stack trace as rows.
				var root = new TableRoot();
				Title = "Error";
				var section = new TableSection("Error");
				root.Add(section);

				var cell = new TextCell(ex.Message);
				section.Add(cell);
				cell = new TextCell(ex.StackTrace);
				section.Add(cell);

				ListAdapter = root;
			}
		}

		/// <summary>
		/// Orders by provider, then practitioner, then name; RefreshTreatmentDataAsync sorts with
		/// its own ordering instead.
		/// </summary>
		IEnumerable<TreatmentListItemTemplate> OrderItems(IEnumerable<TreatmentListItemTemplate> items) {
           return items.OrderBy(x => x.Entity.Provider).ThenBy(x => x.Entity.Practitioner).ThenBy(x => x.Entity.Name);
        }

        public IEnumerable<TreatmentListItemTemplate> GetTreatmentData(int serviceProviderId, DateTime date, TreatmentType treatmentType) {
            using(var service = new TreatmentService()) {
                // Queries the month up to the chosen date; for example, 15 March covers 15
                // February to 15 March.
                var table = service.TreatmentsForGridExternalRange(serviceProviderId, date.AddMonths(-1), date, (int)treatmentType);
                // Because this method is an iterator, the service is disposed only once
                // enumeration finishes or the enumerator is disposed.
                foreach(DataRow row in table.Rows) {
                    // Null date columns become DateTime.MinValue and null text columns become
                    // empty strings, so the items never hold DBNull.
                    var treatment = new Treatment() {
                        Provider = GetStringFromDbValue(row["Provider"]),
                        Name = GetStringFromDbValue(row["Name"]),
                        Microchip = GetStringFromDbValue(row["Microchip"]),
                        ProcedureDate = (row["ProcedureDate"] is DBNull) ? DateTime.MinValue : (DateTime)row["ProcedureDate"],
                        DateClear = (row["DateClear"] is DBNull) ? DateTime.MinValue : (DateTime)row["DateClear"],
                        WorksheetMessage = GetStringFromDbValue(row["WorksheetMessage"]),
                        Comments = GetStringFromDbValue(row["Comments"]),
                        ProcedureDescription = GetStringFromDbValue(row["ProcedureDescription"]),
                        ProcedureTypeName = GetStringFromDbValue(row["ProcedureTypeName"]),
                        Practitioner = GetStringFromDbValue(row["Practitioner"])
                    };

                    yield return new TreatmentListItemProcedure(treatment);
                }  
            }
        }

        /// <summary>
        /// A value that is neither DBNull nor a string makes the cast throw InvalidCastException.
        /// </summary>
        public string GetStringFromDbValue(object rowValue) {
            if(rowValue is DBNull) return "";

            return (string)rowValue;
        }

		public override bool OnCreateOptionsMenu (IMenu menu) {
			MenuInflater.Inflate (Resource.Menu.treatments, menu);
			return true;
		}

		public override bool OnMenuItemSelected (int featureId, IMenuItem item) {
			switch(item.ItemId) {
				case Resource.Id.treatments_filterBtn:
					// DatePickerDialog months are zero-based, which is why the dialog is seeded
					// with SelectedDate.Month - 1. The picked date replaces the static filter and
					// triggers a reload.
					var picker = new DatePickerDialog(this, delegate(object s, DatePickerDialog.DateSetEventArgs e) {
	                    System.Console.WriteLine(e.Date);
	                    SelectedDate = e.Date;
	                    RefreshTreatmentDataAsync();
	                }, SelectedDate.Year, SelectedDate.Month - 1, SelectedDate.Day);

	                picker.Show();
	                return true;

	            case Resource.Id.treatments_optionsBtn:
	            	var list = new List<string>();
					list.Add(TypeStrings.Warning);
					list.Add(TypeStrings.NotCleared);
					list.Add(TypeStrings.Procedures);
					list.Add(TypeStrings.Worksheet);

					var builder = new Android.App.AlertDialog.Builder(this);
					// Preselects the current category; for example, Procedures (3) highlights
					// position 2.
					int selectedIndex = ((int)SelectedTreatmentType)-1;
					// Create assigns dialog before it can be shown, so the click handler can
					// dismiss it.
					Dialog dialog = null;
					builder.SetSingleChoiceItems(list.ToArray(), selectedIndex, delegate(object sender, DialogClickEventArgs e) {
						selectedIndex = e.Which;
						if(selectedIndex == 0) SelectedTreatmentType = TreatmentType.Warning;
						if(selectedIndex == 1) SelectedTreatmentType = TreatmentType.NotCleared;
						if(selectedIndex == 2) SelectedTreatmentType = TreatmentType.Procedures;
						if(selectedIndex == 3) SelectedTreatmentType = TreatmentType.Worksheet;

						dialog.Dismiss();
						RefreshTreatmentDataAsync();
					});
					dialog = builder.Create();
					dialog.Show();
	            	return true;
			}

			return base.OnMenuItemSelected(featureId, item);
		}

	}
}
