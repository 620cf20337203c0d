/*
 * Lists the procedures of one day in a pending section and a recorded section, and lets the user
 * act on pending ones. Start packs year, month and day into intent extras, and OnCreate rebuilds
 * SelectedDate from them. BuildTable queries the local pending and history tables, joins each row
 * to its horse and turns it into a TextCell. Taps and long presses on pending cells start
 * ProcedureAddActivity or the horse view, and deletion goes through TryDeleteProcedurePending.
 * Deletion and the next/previous menu items end by calling BuildTable again, which replaces the
 * whole adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Diary Day", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DiaryDayActivity : AldeTroListActivity
    {
        /// <summary>
        /// Intent extra keys shared by Start and OnCreate; both sides must use the same names.
        /// </summary>
        public static class Args
        {
            public const string Year = "Year";
            public const string Month = "Month";
            public const string Day = "Day";
        }


        private DateTime SelectedDate;

        public static void Start(Context context, int year, int month, int day)
        {
            var i = new Intent(context, typeof(DiaryDayActivity));
            i.PutExtra(Args.Year, year);
            i.PutExtra(Args.Month, month);
            i.PutExtra(Args.Day, day);
            context.StartActivity(i);
        }
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var year = this.Intent.GetIntExtra(Args.Year, 0);
            var month = this.Intent.GetIntExtra(Args.Month, 0);
            var day = this.Intent.GetIntExtra(Args.Day, 0);
            
            // A missing extra reads as 0, and no valid date has a zero year, month or day, so any
            // absent part stops creation here.
            if (year == 0 || month == 0 || day == 0)
            {
                throw new InvalidOperationException("Invalid date");
            }

            SelectedDate = new DateTime(year, month, day);
            BuildTable();
        }

        
        private void BuildTable()
        {
            var pId = App.Settings.PractitionerID;
            var bId = App.Settings.BusinessID;
            // Title is the short date followed by the weekday name in brackets.
            Title = SelectedDate.ToShortDateString() + " (" + SelectedDate.DayOfWeek + ")";
            
            var table = new TableRoot();
            var pendingSection = new TableSection("Pending Procedures");
            // Pending rows use the same validity, practitioner and business filters as the diary's
            // monthly count, narrowed to this exact day; the join is inner, so a row whose horse
            // is not in the local Horses table is left out.
            var list = (from pp in App.Data.TalrotoSql.ProceduresPending.Where(pp => !pp.Expired && pp.ProcedureHistoryID == 0 && pp.ProcedureID != 0 && pp.HorseID != 0 && (pp.PerformedByID == pId || pId == 0) && (pp.ProviderID == bId || bId == 0))
                           .Where(pp => pp.ProcedureDate.Date == SelectedDate.Date)
                        join h in App.Data.TalrotoSql.Horses on pp.HorseID equals h.HorseID
                        select new { ProceduresPending = pp, Horse = h })
                            .ToArray();
            foreach (var item in list)
            {
                var horse = item.Horse;
                var pp = item.ProceduresPending;
                
                // Gives null if no procedure with this id exists locally, because FirstOrDefault
                // returns null.
                var proceduresPending = App.Data.TalrotoSql.Procedures.FirstOrDefault(p => p.ProcedureID == pp.ProcedureID)?.Description;
               
                if (pp.Qty != 1m)
                {
                    // Quantities other than one prefix the text; "#.#" turns 2.5 into "2.5 x " and
                    // 2 into "2 x ".
                    proceduresPending = pp.Qty.ToString("#.#") + " x " + proceduresPending;
                }

                if (!string.IsNullOrWhiteSpace(pp.Comments))
                {
                    proceduresPending = proceduresPending + " " + pp.Comments;
                }
                
                var cell = new TextCell(horse.Name, proceduresPending);
                // pp is declared inside the loop, so each cell's handlers act on their own row.
                cell.Tapped += () =>
                {
                    ProcedureAddActivity.Start(pp.ProcedurePendingID, 0, 0, false);
                };
                cell.LongClick += () =>
                {
                    // The switch below picks by position in this list, so reordering the entries
                    // means reordering the cases too.
                    var options = new List<string> {"Edit", "Copy", "New procedure for horse", "View horse", "Delete"};

                    var builder = new AlertDialog.Builder(this);
                    builder.SetItems(options.ToArray(), (s, e) =>
                    {
                        switch (e.Which)
                        {
                            case 0:
                                ProcedureAddActivity.Start(pp.ProcedurePendingID, 0, 0, false);
                                break;
                            case 1:
                                // Same call as Edit except that the last argument is true.
                                ProcedureAddActivity.Start(pp.ProcedurePendingID, 0, 0, true);
                                break;
                            case 2:
                                // Passes no pending ID, only the horse, to start a new procedure
                                // for that horse.
                                ProcedureAddActivity.Start(0, pp.HorseID, 0, false);
                                break;
                            case 3:
                                HorseTabActivity.Start(this, pp.HorseID);
                                break;
                            case 4:
                                using (var dialog = new AlertDialog.Builder(this))
                                {
                                    dialog.SetTitle("Delete Procedure?");
                                    dialog.SetPositiveButton("Yes", (_, args) =>
                                    {
                                        TryDeleteProcedurePending(pp);
                                    });
                                    dialog.SetNegativeButton("No", (_, args) =>
                                    {
                                    });
                                    dialog.SetMessage("Are you sure you wish to delete this procedure?");
                                    dialog.Show();
                                }

                                break;
                        }
                        
                    });
                    builder.Show();
                };
                pendingSection.Add(cell);
            }

            // Empty sections are not added, so a day with only recorded procedures shows no
            // pending header.
            if (pendingSection.Count > 0)
            {
                table.Add(pendingSection);
            }
            
            var procedureSection = new TableSection("Procedures");
            // History rows are filtered by business but not by practitioner, as in
            // ProcedureHistoriesInMonth; these cells get no tap or long-press handlers.
            var pastProcedures = (from ph in App.Data.TalrotoSql.ProcedureHistory.Where(ph => ph.Expired == false && ph.HorseID != 0 && ph.ProcedureID != 0 && (ph.ProviderID == bId || bId == 0))
                                  .Where(ph => ph.ProcedureDate.Date == SelectedDate.Date)
                                  join h in App.Data.TalrotoSql.Horses on ph.HorseID equals h.HorseID
                                  select new { ProcedureHistory = ph, Horse = h })
                            .ToArray();
            foreach (var item in pastProcedures)
            {
                var horse = item.Horse;
                var ph = item.ProcedureHistory;
                
                var productionDisplay = App.Data.TalrotoSql.Procedures.FirstOrDefault(p => p.ProcedureID == ph.ProcedureID)?.Description;

                if (ph.Quantity != 1m)
                {
                    productionDisplay = ph.Quantity.ToString("#.#") + " x " + productionDisplay;
                }

                if (!string.IsNullOrWhiteSpace(ph.Comments))
                {
                    productionDisplay = productionDisplay + " " + ph.Comments;
                }

                var cell = new TextCell(horse.Name, productionDisplay);
                procedureSection.Add(cell);
            }

            if (procedureSection.Count > 0)
            {
                table.Add(procedureSection);
            }

            // When neither section has rows, one untitled section with a message cell takes their
            // place.
            if (procedureSection.Count == 0 && pendingSection.Count == 0)
            {
                var emptySection = new TableSection("");
                emptySection.Add(new TextCell("No procedures to show for this date"));
                table.Add(emptySection);
            }
            
            table.NotifyDataSetChanged();
            // A fresh TableRoot is built on each call and replaces the previous adapter.
            ListAdapter = table;
        }

        /// <summary>
        /// Shows a spinner, runs the delete call on a worker thread, then rebuilds the list; an
        /// exception offers a retry that calls this method again with the same row, and finally
        /// dismisses the spinner in every case.
        /// </summary>
        private async void TryDeleteProcedurePending(ProcedurePending pp)
        {
            var progress = new ProgressDialog(this);
            progress.SetMessage("Deleting...");
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            try
            {
                await Task.Run(() =>
                {
                    ProceduresGenericActivity.DeleteProcedurePendingAsync(pp);
                });
                
                BuildTable();
            }
            catch (Exception x)
            {
                using (var builder = new AlertDialog.Builder(this))
                {
                    builder.SetTitle("Unable to delete procedure");
                    builder.SetPositiveButton("Yes", (s, args) =>
                    {
                        // Each retry is a new attempt with its own spinner.
                        TryDeleteProcedurePending(pp);
                    });
                    builder.SetNegativeButton("No", (s, args) =>
                    {
                        
                    });
                    builder.SetMessage("Would you like to retry?");
                    builder.Show();
                }
            }
            finally
            {
                progress.Dismiss();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.DiaryDayScreenMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_next:
                    // AddDays rolls over month and year boundaries, so Next on the last day of a
                    // month lands on the first of the following month.
                    this.SelectedDate = this.SelectedDate.AddDays(1);
                    BuildTable();
                    return true;
                case Resource.Id.action_previous:
                    this.SelectedDate = this.SelectedDate.AddDays(-1);
                    BuildTable();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
