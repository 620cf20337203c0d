using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AldeTro.UI.ListTemplate;
using Talroto;
using AldeTro.Models.Procedures.Trackwork;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// Lists the horses still to be weighed on the selected date, each captioned with its most
    /// recent recorded weight.
    /// </summary>
    [Activity(
        Label = "TODO",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class WeightsTodoActivity : AldeTroListActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.WeightsTodoActivity);
            // Fast scroll helps jump through long lists grouped into alphabetical sections.
            ListView.FastScrollEnabled = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rebuilding on every resume means records added or changed elsewhere appear when this
            // tab returns to the foreground.
            FillListAsync();
        }

        /// <summary>
        /// Shows a loading placeholder, runs both queries on background threads, then builds the
        /// sections on the UI thread once the awaits resume there.
        /// </summary>
        async void FillListAsync()
        {
            // The placeholder stays in place if the weight procedure is missing, because the early
            // return skips the final adapter assignment.
            ListAdapter = new LoadingSection();
            // The first procedure flagged IsWeight is the weight procedure; every later query and
            // inserted record is keyed by its ProcedureID.
            Procedure weightProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p => p.IsWeight);
            if (weightProcedure == null)
            {
                MessageBox.Show("Weight procedure not found.");
                return;
            }

            Horse[] horses = await Task.Run(() =>
            {
                var queryHorses = App.Data.TalrotoSql.Horses.Where(h => !h.Expired && h.CurrentHorse);
                // A PropertyID of 0 means no property filter. Otherwise the inner join keeps only
                // horses whose current location belongs to that property.
                if (App.Settings.PropertyID != 0)
                {
                    int propertyID = App.Settings.PropertyID;
                    var locations = App.Data.TalrotoSql.Locations.Where(l => l.PersonID == propertyID).ToArray();
                    queryHorses = queryHorses.Join(
                        locations,
                        horse => horse.CurrentLocationID,
                        location => location.LocationID,
                        (horse, location) => horse);
                }

                // Horses that already have an unexpired pending weight on the selected date are
                // excluded. For example, if this array holds {4, 9}, horses 4 and 9 drop out of
                // the list.
                int[] weightedHorseIDs = App.Data.TalrotoSql.ProceduresPending
                    .Where(pp => pp.ProcedureID == weightProcedure.ProcedureID
                        && pp.ProcedureDate == TrackworkModel.SingleProcedureDate
                        && !pp.Expired)
                    .Select(pp => pp.HorseID)
                    .ToArray();

                // Ordering by name keeps each initial letter contiguous, which the one-pass
                // sectioning below relies on. Null or empty names sort first and form the "-"
                // section.
                Horse[] horsesToBeWeighed = queryHorses
                    .Where(h => !weightedHorseIDs.Contains(h.HorseID))
                    .OrderBy(h => h.Name)
                    .ToArray();

                return horsesToBeWeighed;
            });

            // Loads every unexpired weight record for all horses, newest first, so the per-horse
            // FirstOrDefault below picks that horse's latest weight.
            ProcedureHistory[] lastWeightProcedures = await Task.Run(() =>
            {
                ProcedureHistory[] recentWeights = App.Data.TalrotoSql.ProcedureHistory
                    .Where(ph => ph.ProcedureID == weightProcedure.ProcedureID && ph.Expired == false)
                    .OrderByDescending(ph => ph.ProcedureDate)
                    .ToArray();

                return recentWeights;
            });

            System.Console.WriteLine($"{nameof(WeightsTodoActivity)}.{nameof(FillListAsync)}: procedure history cache size: {lastWeightProcedures.Length}.");

            TableRoot root = new TableRoot();
            TableSection section = null;
            foreach (Horse horse in horses)
            {
                // A linear scan of the whole history array for each horse. The descending date
                // order makes the first match the newest.
                ProcedureHistory lastWeightProcedure = lastWeightProcedures.FirstOrDefault(ph => ph.HorseID == horse.HorseID);

                // Horses with a null or empty name are grouped under "-".
                string sectionKey = "-";
                if (!string.IsNullOrEmpty(horse.Name))
                {
                    sectionKey = char.ToUpper(horse.Name[0]).ToString();
                }

                // A new section starts only when the initial letter differs from the previous
                // horse's. This is correct only because the horses are sorted by name.
                if (section == null || section.Caption != sectionKey)
                {
                    section = new TableSection(sectionKey);
                    root.Add(section);
                }

                // The tap closure needs the section this cell went into. `section` is declared
                // outside the loop and keeps changing, so a closure capturing it would see only
                // the last section.
                TableSection cellSection = section;

                // The caption stays empty for a horse with no weight history.
                string cellCaption = string.Empty;
                if (lastWeightProcedure != null)
                {
                    // "0.##" drops trailing zeros, so a weight of 512.50 shows as "512.5kg on "
                    // followed by the short date in the current culture.
                    cellCaption = lastWeightProcedure.Weight.ToString("0.##") + "kg on " + lastWeightProcedure.ProcedureDate.ToShortDateString();
                }

                var cell = new TextCell(horse.Name, cellCaption);
                cell.Tapped += () =>
                {
                    // With no history, 500 becomes the prompt's hint and the value used when the
                    // user confirms without typing.
                    decimal initialValue = 500;
                    if (lastWeightProcedure != null)
                    {
                        initialValue = (decimal)lastWeightProcedure.Weight;
                    }

                    // This callback runs only when OK is pressed and the text or hint parses as a
                    // decimal.
                    PromptWeight("Enter Weight", initialValue, enteredValue =>
                    {
                        // Builds a pending weight record for this horse on the selected date,
                        // taking its practitioner, business, property and carer from App.Settings
                        // and leaving the remaining fields zero, empty or null.
                        ProcedurePending pp = new ProcedurePending();
                        pp.ProcedureID = weightProcedure.ProcedureID;
                        pp.HorseID = horse.HorseID;
                        pp.ProcedureDate = TrackworkModel.SingleProcedureDate;
                        pp.Weight = enteredValue;
                        pp.PerformedByID = App.Settings.PractitionerID;
                        pp.ProviderID = App.Settings.BusinessID;
                        pp.Location = App.Settings.PropertyID;
                        pp.TrainerID = App.Settings.CarerID;
                        pp.Comments = string.Empty;
                        pp.DaysFrom = 0;
                        pp.DaysTo = 0;
                        pp.DispensingFee = 0;
                        pp.PaddockID = 0;
                        pp.Qty = 1;
                        pp.Reason = null;
                        pp.StatusID = 0;
                        pp.WorksheetMessage = null;

                        // The root, section and cell are passed so that the row can be removed
                        // once the insert succeeds.
                        TryInsertProceduresAsync
                        (
                            pp,
                            root,
                            cellSection,
                            cell
                        );
                    });
                };

                cellSection.Add(cell);
            }

            ListAdapter = root;
        }

        /// <summary>
        /// Shows a spinner while inserting. On success it removes the cell from its section and
        /// refreshes the root adapter. On failure it logs the error and offers a retry, which calls
        /// this method again with the same arguments; "No" discards the record.
        /// </summary>
        async void TryInsertProceduresAsync(ProcedurePending pp, TableRoot adapter, TableSection tempAdapter, TextCell item)
        {
            var config = App.Data.Config;

            using (ProgressDialog progress = new ProgressDialog(this))
            {
                progress.SetMessage("Saving...");
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();

                try
                {
                    await App.Data.ProcedurePendingManager.InsertAsync(pp);
                    // Removal is done on the section that owns the cell, while
                    // NotifyDataSetChanged is called on the root, which is the adapter bound to
                    // the list.
                    tempAdapter.Remove(item);
                    adapter.NotifyDataSetChanged();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                    using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
                    {
                        builder.SetTitle("Unable to save procedure");
                        builder.SetPositiveButton("Yes", (s, e) =>
                        {
                            TryInsertProceduresAsync(pp, adapter, tempAdapter, item);
                        });
                        builder.SetNegativeButton("No", (s, e) =>
                        {
                        });
                        builder.SetMessage("Would you like to retry?");
                        builder.Show();
                    }
                }
                finally
                {
                    // Runs after the catch block, so on failure the spinner closes only once the
                    // retry dialog has been shown.
                    progress.Dismiss();
                }
            }
        }

        /// <summary>
        /// Shows a dialog with an editor and two buttons that subtract or add 1. The initial value
        /// is shown as a hint rather than text, so the editor starts empty.
        /// </summary>
        void PromptWeight(string title, decimal initialValue, Action<decimal> onUpdate)
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
            dialog.SetTitle(title);

            View view = LayoutInflater.Inflate(Resource.Layout.WeightsEditorDialog, null);
            EditText editor = view.FindViewById<EditText>(Resource.Id.editor);
            Button button = view.FindViewById<Button>(Resource.Id.incrementButton);
            Button button2 = view.FindViewById<Button>(Resource.Id.incrementButton2);
            editor.Hint = initialValue.ToString();
            editor.InputType 
                = Android.Text.InputTypes.ClassPhone;
            button.Click += (s, e) =>
            {
                IncrementEditText(-1, editor);
            };
            button2.Click += (s, e) =>
            {
                IncrementEditText(1, editor);
            };
            dialog.SetView(view);
            dialog.SetPositiveButton("OK",
                (s, e) =>
                {
                    decimal enteredValue;
                    // Empty text falls back to parsing the hint: with hint "500", pressing OK
                    // yields 500, while typed "512.5" yields 512.5. Input that does not parse
                    // shows a toast and never calls onUpdate.
                    if (string.IsNullOrEmpty(editor.Text)
                        ? decimal.TryParse(editor.Hint, out enteredValue)
                        : decimal.TryParse(editor.Text, out enteredValue))
                        onUpdate(enteredValue);
                    else
                        Toast.MakeText(this, "Invalid value", ToastLength.Short).Show();
                });
            dialog.Show();
            editor.SelectAll();
        }

        /// <summary>
        /// Falls back from the text to the hint and then to 500. For example, with empty text and
        /// hint "480", an increment of -1 writes "479".
        /// </summary>
        void IncrementEditText(decimal increment, EditText editText)
        {
            decimal value;
            if (!decimal.TryParse(editText.Text, out value)
                && !decimal.TryParse(editText.Hint, out value))
                value = 500;

            editText.Text = (value + increment).ToString();
        }
    }

    /// <summary>
    /// The tab container for the weights screen. Its menu can change the shared work date.
    /// </summary>
    [Activity(Label = "Weights", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WeightsActivity : AldeTroTabActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ProceduresActivity);

            // Each tab content is a separate activity started through an Intent.
            TabHost.TabSpec todoTab = TabHost.NewTabSpec("TODO");
            TabHost.TabSpec doneTab = TabHost.NewTabSpec("Done");

            todoTab.SetIndicator("TODO");
            todoTab.SetContent(new Intent(this, typeof(WeightsTodoActivity)));
            doneTab.SetIndicator("Done");
            doneTab.SetContent(new Intent(this, typeof(WeightsDoneActivity)));

            TabHost.SetBackgroundColor(Android.Graphics.Color.White);
            TabHost.AddTab(todoTab);
            TabHost.AddTab(doneTab);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.WorkOptionsMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the changeDate item is handled here; every other item goes to the base class.
            if (item.ItemId == Resource.Id.changeDate)
            {
                ChangeWorkDate();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// DatePickerDialog months are zero-based, so the month is passed in as Month - 1, and
        /// e.Date comes back as a full date. Recreate rebuilds the tab host, so both lists reload
        /// for the new date.
        /// </summary>
        void ChangeWorkDate()
        {
            new DatePickerDialog(this, (s, e) =>
            {
                TrackworkModel.SingleProcedureDate = e.Date;
                Recreate();
            },
            TrackworkModel.SingleProcedureDate.Year,
            TrackworkModel.SingleProcedureDate.Month - 1,
            TrackworkModel.SingleProcedureDate.Day).Show();
        }
    }

    [Activity(Label = "Done", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WeightsDoneActivity : AldeTroListActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.WeightsTodoActivity);
        }

        protected override void OnResume()
        {
            base.OnResume();
            FillListAsync();
        }

        async void FillListAsync()
        {
            Console.WriteLine($"{nameof(WeightsDoneActivity)}.{nameof(FillListAsync)}().");
            ListAdapter = new LoadingSection();
            Procedure weightProcedure = App.Data.TalrotoSql.Procedures.FirstOrDefault(p => p.IsWeight);
            if (weightProcedure == null)
            {
                MessageBox.Show("Weight procedure not found.");
                return;
            }

            // Pending records not yet linked to a history record (ProcedureHistoryID 0) are the
            // unapproved entries.
            ProcedurePending[] unapprovedProcedures = await Task.Run(() =>
                App.Data.TalrotoSql.ProceduresPending
                    .Where(pp => (
                        pp.ProcedureID == weightProcedure.ProcedureID
                        && pp.ProcedureDate == TrackworkModel.SingleProcedureDate
                        && pp.ProcedureHistoryID == 0
                        && !pp.Expired))
                    .ToArray());

            ProcedureHistory[] approvedProcedures = await Task.Run(() =>
                App.Data.TalrotoSql.ProcedureHistory
                    .Where(ph => ph.ProcedureID == weightProcedure.ProcedureID && ph.Expired == false)
                    .Where(ph => ph.ProcedureDate == TrackworkModel.SingleProcedureDate)
                    .ToArray());

            IEnumerable<Horse> horses = App.Data.TalrotoSql.Horses.AsEnumerable();
            if (App.Settings.PropertyID != 0)
            {
                int propertyID = App.Settings.PropertyID;
                var locations = App.Data.TalrotoSql.Locations.Where(l => l.PersonID == propertyID).ToArray();
                horses = horses.Join(
                    locations,
                    horse => horse.CurrentLocationID,
                    location => location.LocationID,
                    (horse, location) => horse);
            }

            AldeTro.UI.ListTemplate.TextCell[] listItems = await Task.Run(() =>
            {
                // Materializes the deferred property join once, so the two joins below do not each
                // re-run it. With no property filter, `horses` is left as the plain enumerable.
                if (App.Settings.PropertyID != 0)
                    horses = horses.ToArray();

                // The inner join drops any record whose horse is not in `horses`, for example one
                // located outside the configured property.
                var unapprovedItems = unapprovedProcedures
                    .Join(
                        horses,
                        pp => pp.HorseID,
                        h => h.HorseID,
                        (pp, h) => new UnapprovedItem(h, pp))
                    .ToArray();

                // Approved rows are cast to TextCell so Concat can merge them with the unapproved
                // rows. The combined list is ordered by caption (the horse name) to suit the
                // letter sectioning.
                return approvedProcedures
                    .Join(
                        horses,
                        ph => ph.HorseID,
                        h => h.HorseID,
                        (ph, h) => (AldeTro.UI.ListTemplate.TextCell)new ApprovedItem(h, ph))
                    .Concat(unapprovedItems)
                    .OrderBy(i => i.Caption)
                    .ToArray();
            });

            TableRoot root = new TableRoot();
            TableSection section = null;
            foreach (AldeTro.UI.ListTemplate.TextCell item in listItems)
            {
                string sectionKey = "-";
                if (!string.IsNullOrEmpty(item.Caption))
                    sectionKey = char.ToUpper(item.Caption[0]).ToString();

                if (section == null || section.Caption != sectionKey)
                {
                    section = new TableSection(sectionKey);
                    root.Add(section);
                }

                section.Add(item);

                UnapprovedItem unapprovedItem = item as UnapprovedItem;
                if (unapprovedItem != null)
                {
                    // Tapping an unapproved entry opens ProcedureAddActivity for that pending
                    // record's ID.
                    unapprovedItem.Tapped += () =>
                    {
                        ProcedureAddActivity.Start(unapprovedItem.ProcedurePending.ProcedurePendingID, 0, 0, false, 0, false);
                    };
                    // A long press offers two options, and e.Which is the chosen index: 0 opens
                    // the horse, 1 expires the record.
                    unapprovedItem.LongClick += () =>
                    {
                        AlertDialog.Builder confirmation = new AlertDialog.Builder(this);
                        confirmation.SetItems(new []
                            {
                                "View horse",
                                "Delete"
                            },
                            (s, e) =>
                            {
                                switch (e.Which)
                                {
                                    case 0:
                                        HorseTabActivity.Start(this, unapprovedItem.Horse.HorseID, false);
                                        break;
                                    case 1:
                                        DeleteProcedurePendingAsync(unapprovedItem.ProcedurePending);
                                        break;
                                }
                            });
                        confirmation.Show();
                    };
                }
            }

            ListAdapter = root;
        }

        /// <summary>
        /// Marks the object returned by TypeMapping.Clone as Expired and saves it through the
        /// update path. Both lists filter out expired pending records, so after the reload the
        /// entry disappears.
        /// </summary>
        void DeleteProcedurePendingAsync(ProcedurePending pp)
        {
            ProcedurePending deletedProcedure = Talroto.TypeMapping.Clone(pp);
            deletedProcedure.Expired = true;
            TryUpdateProcedureAsync(deletedProcedure);
        }

        /// <summary>
        /// Dismisses the spinner in the inner finally before reloading the list. FillListAsync is
        /// async void, so failures inside it do not reach this catch; only a failed update asks
        /// whether to retry, and a retry resends the same object.
        /// </summary>
        async void TryUpdateProcedureAsync(ProcedurePending pp)
        {
            var config = App.Data.Config;

            using (ProgressDialog progress = new ProgressDialog(this))
            {
                progress.SetMessage("Saving...");
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();

                try
                {
                    try
                    {
                        await App.Data.ProcedurePendingManager.UpdateAsync(pp);
                    }
                    finally
                    {
                        progress.Dismiss();
                    }

                    FillListAsync();
                }
                catch
                {
                    using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
                    {
                        builder.SetTitle("Unable to save changes");
                        builder.SetPositiveButton("Yes", (s, args) =>
                        {
                            TryUpdateProcedureAsync(pp);
                        });
                        builder.SetNegativeButton("No", (s, args) =>
                        {
                        });
                        builder.SetMessage("Would you like to retry?");
                        builder.Show();
                    }
                }
            }
        }

        /// <summary>
        /// A red, enabled row that keeps its horse and pending record for the tap and long-press
        /// handlers. The constructor throws if either argument is null.
        /// </summary>
        class UnapprovedItem : TextCell
        {
            public readonly Horse Horse;
            public readonly ProcedurePending ProcedurePending;

            public UnapprovedItem(Horse horse, ProcedurePending procedurePending)
                : base(null, null)
            {
                if (horse == null)
                    throw new ArgumentNullException("Horse");
                if (procedurePending == null)
                    throw new ArgumentNullException(nameof(ProcedurePending));

                this.Horse = horse;
                this.ProcedurePending = procedurePending;

                this.Caption = this.Horse.Name;
                this.CaptionColor = Android.Graphics.Color.Red;
                this.Enabled = true;

                // A pending weight of 512.50 is shown as "512.5 kg".
                this.Value = this.ProcedurePending.Weight.ToString("0.##") + " kg";
                this.ValueColor = Android.Graphics.Color.Red;
            }
        }

        /// <summary>
        /// A disabled row with default colours, so approved history records cannot be tapped or
        /// edited from this list.
        /// </summary>
        class ApprovedItem : TextCell
        {
            public readonly Horse Horse;
            public readonly ProcedureHistory ProcedureHistory;

            public ApprovedItem(Horse horse, ProcedureHistory procedureHistory)
                : base(null, null)
            {
                if (horse == null)
                    throw new ArgumentNullException("Horse");
                if (procedureHistory == null)
                    throw new ArgumentNullException(nameof(ProcedureHistory));

                this.Horse = horse;
                this.ProcedureHistory = procedureHistory;

                this.Caption = this.Horse.Name;
                this.Enabled = false;

                this.Value = procedureHistory.Weight.ToString("0.##") + " kg";
            }
        }
    }
}
