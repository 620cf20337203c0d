/*
 * Shows the horses that still need a procedure of one type today, lets the user tick some of them,
 * and then records one pending procedure per ticked horse after a specific procedure is picked.
 * Start puts the type id in the intent. OnCreate resolves the ProcedureType, shows a loading
 * adapter and calls DisplayList, which rebuilds the list in the background. SelectedHorseIDs is
 * the shared selection: cell taps and the select-all and deselect-all menu items change it, each
 * rebuild reads it to set check states, and the save path reads it. TryInsertProceduresAsync saves
 * the records, offers a retry on failure, and refreshes the list after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Procedure Wizard", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProceduresGenericActivity : AldeTroListActivity
    {
        /// <summary>
        /// Intent extra keys used by Start; OnCreate reads the same key with a literal string of
        /// identical text.
        /// </summary>
        public static class Args
        {
            public const string ProcedureTypeId = "ProcedureTypeId";
        }

        /// <summary>
        /// Launches the wizard for one procedure type; the id must be non-zero and present in
        /// ProcedureTypes, or OnCreate throws.
        /// </summary>
        public static void Start(Context context, int procedureTypeId)
        {
            var args = new Intent(context, typeof(ProceduresGenericActivity));
            args.PutExtra(Args.ProcedureTypeId, procedureTypeId);
            context.StartActivity(args);
        }

        /// <summary>
        /// Resolved once in OnCreate; every query below filters on its ProcedureTypeID.
        /// </summary>
        ProcedureType ProcedureType;
        /// <summary>
        /// Selected horse ids. Menu handlers may replace the list object, so tap handlers read this
        /// field at tap time rather than holding the list.
        /// </summary>
        List<int> SelectedHorseIDs;
        /// <summary>
        /// Source of the token for the current DisplayList run, renewed on each call.
        /// </summary>
        CancellationTokenSource DisplayListAsyncCTS;
        /// <summary>
        /// Lets only one FillTodoListAsync run at a time, so two rebuilds never assign ListAdapter
        /// concurrently.
        /// </summary>
        readonly SemaphoreSlim DisplayListAsyncMutex = new SemaphoreSlim(1, 1);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ListViewWrapLayout);

            // GetIntExtra returns 0 when the extra is missing, which is why 0 is treated as "no
            // id".
            var procedureTypeId = Intent.GetIntExtra("ProcedureTypeId", 0);
            if (procedureTypeId == 0)
            {
                throw new ArgumentNullException("ProcedureTypeId");
            }

            ProcedureType = App.Data.TalrotoSql.ProcedureTypes.FirstOrDefault(pt => pt.ProcedureTypeID == procedureTypeId);
            if (ProcedureType == null)
            {
                throw new Exception("Could not find Procedure type with id:" + procedureTypeId);
            }
            SelectedHorseIDs = new List<int>();

            // BuildTable must run after ProcedureType and SelectedHorseIDs are set, because the
            // list fill reads both.
            BuildTable();
            UIUtil.SetScrollProperties(ListView);
        }

        void BuildTable()
        {
            // Placeholder adapter shown until FillTodoListAsync replaces ListAdapter with the
            // built table.
            ListAdapter = new AldeTro.UI.ListTemplate.LoadingSection();
            DisplayList();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.    todo_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.todoMenu_Save:
                    // Saving needs at least one horse; with none, only an alert is shown and no
                    // page opens.
                    if (SelectedHorseIDs.Count == 0)
                    {
                        UIUtil.ShowAlert(this, "Please select a horse");
                    }
                    else
                    {
                        var selectProcedurePage = new AldeTro.UI.Forms.Pages.SelectProcedurePage(ProcedureType.ProcedureTypeID, true);
                        // The selection callback first finishes
                        // AldeTroApplication.TopLevelActivity and then builds records from
                        // SelectedHorseIDs as they stand when the procedure is chosen.
                        selectProcedurePage.ProcedureSelected += procedure =>
                        {
                            AldeTroApplication.TopLevelActivity.Finish();
                            CreateProceduresForSelectedHorses(procedure.ProcedureID);
                        };
                        AldeTro.UI.Forms.FormsUtil.StartActivityWithNavigation(selectProcedurePage);
                    }
                    return true;
                case Resource.Id.todoMenu_SelectAll:
                    // Selects every horse the to-do query returns right now, then rebuilds so each
                    // cell shows as checked.
                    SelectedHorseIDs = new List<int>();
                    SelectedHorseIDs.AddRange(GetToDoHorses().Select(h => h.HorseID));
                    DisplayList();
                    UpdateCountLabel();
                    return true;
                case Resource.Id.todoMenu_DeselectAll:
                    SelectedHorseIDs = new List<int>();
                    DisplayList();
                    UpdateCountLabel();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        async void DisplayList()
        {
            // Each call obtains a fresh token by renewing DisplayListAsyncCTS. A run whose token
            // is cancelled stops at its next check and ends silently in the catch below.
            var ct = Talroto.Threading.Cancellation.Renew(ref DisplayListAsyncCTS);
            try
            {
                await DisplayListAsyncMutex.WaitAsync(ct);
                try
                {
                    // Checked again after the wait, because the token may have been cancelled
                    // while this run was queued behind another.
                    ct.ThrowIfCancellationRequested();
                    await FillTodoListAsync(ct);
                }
                finally
                {
                    DisplayListAsyncMutex.Release();
                }
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Starts from current, non-expired horses, narrows by trainer and then by property when
        /// either setting is non-zero, and drops any horse already given a non-system procedure of
        /// this type today. For example, a horse with a non-expired pending or history row of this
        /// type dated today is excluded, while one whose row is dated yesterday stays in. Results
        /// are sorted by name.
        /// </summary>
        Horse[] GetToDoHorses()
        {
            var horses = App.Data.TalrotoSql.Horses.
                            Where(h => !h.Expired && h.CurrentHorse);
            var trainerID = App.Settings.TrainerID;
            if (trainerID != 0)
            {
                horses =
                    from h in horses
                    where h.TrainerID == trainerID
                    select h;
            }
            if (App.Settings.PropertyID != 0)
            {
                var propertyID = App.Settings.PropertyID;
                var locationIDs = App.Data.TalrotoSql.Locations.
                                    Where(l => l.PersonID == propertyID).
                                    ToArray();
                // Keeps only horses whose CurrentLocationID matches a location owned by the
                // configured property, so a horse without such a location is dropped.
                horses = horses.Join(
                                    locationIDs,
                                    horse => horse.CurrentLocationID,
                                    location => location.LocationID,
                                    (horse, location) => horse);
            }
            // Pending rows count as done as well as history rows, so a horse saved by this wizard
            // today drops off the list at once.
            var doneHorseIDs = (
                from x in (
                            from pp in App.Data.TalrotoSql.ProceduresPending
                            join p in App.Data.TalrotoSql.Procedures on pp.ProcedureID equals p.ProcedureID
                            select new { ProcedurePending = pp, Procedure = p }
                           )
                where x.Procedure.ProcedureTypeID == this.ProcedureType.ProcedureTypeID &&
                      string.IsNullOrEmpty(x.Procedure.SystemProcedure) &&
                      x.ProcedurePending.ProcedureDate == DateTime.Today &&
                      !x.ProcedurePending.Expired
                select x.ProcedurePending.HorseID
               ).ToArray();

            // Union merges the pending and history ids and removes duplicates before the Contains
            // check below.
            doneHorseIDs =
                doneHorseIDs.Union(
                    from x in (
                                from ph in App.Data.TalrotoSql.ProcedureHistory
                                join p in App.Data.TalrotoSql.Procedures on ph.ProcedureID equals p.ProcedureID
                                select new { ProcedureHistory = ph, Procedure = p }
                               )
                    where x.Procedure.ProcedureTypeID == this.ProcedureType.ProcedureTypeID &&
                          string.IsNullOrEmpty(x.Procedure.SystemProcedure) &&
                          x.ProcedureHistory.ProcedureDate == DateTime.Today &&
                          !x.ProcedureHistory.Expired
                    select x.ProcedureHistory.HorseID
                ).ToArray();

            return
                (
                from h in horses
                where !doneHorseIDs.Contains(h.HorseID)
                orderby h.Name
                select h
                ).ToArray();
        }

        async Task FillTodoListAsync(CancellationToken ct)
        {
            // Both queries run on the thread pool; the token is checked after each await so a
            // superseded run stops before touching the UI.
            var horses = await Task.Run(() => GetToDoHorses());
            ct.ThrowIfCancellationRequested();

            var procedureHistory = await Task.Run(() =>
            {
                var phs =
                    from x in (
                            from ph in App.Data.TalrotoSql.ProcedureHistory
                            join p in App.Data.TalrotoSql.Procedures on ph.ProcedureID equals p.ProcedureID
                            select new { ProcedureHistory = ph, Procedure = p }
                           )
                    where x.Procedure.ProcedureTypeID == this.ProcedureType.ProcedureTypeID &&
                          string.IsNullOrEmpty(x.Procedure.SystemProcedure) &&
                          !x.ProcedureHistory.Expired
                    select x.ProcedureHistory;
                // Newest first, so the FirstOrDefault per horse below finds that horse's latest
                // procedure of this type.
                return phs.OrderByDescending(ph => ph.ProcedureDate).ToArray();
            });
            ct.ThrowIfCancellationRequested();

            Console.WriteLine("WeightsTodoActivity.FillListAsync: procedure history cache size: {0}.", procedureHistory.Length);

            var newRoot = new AldeTro.UI.ListTemplate.TableRoot();
            AldeTro.UI.ListTemplate.TableSection section = null;
            foreach (var horse in horses)
            {
                var tableRow = horse;
                var lastProcedure = procedureHistory.FirstOrDefault(ph => ph.HorseID == tableRow.HorseID);
                // Horses with a null or empty name go under the "-" section.
                var firstChar = "-";
                if (!String.IsNullOrEmpty(horse.Name))
                {
                    firstChar = char.ToUpper(horse.Name[0]).ToString();
                }
                // A new section starts whenever the upper-cased initial changes. This relies on
                // the name ordering to keep names with the same initial next to each other; if
                // they are not adjacent, a second section with the same caption is created.
                if ((section == null) || (section.Caption != firstChar))
                {
                    section = new AldeTro.UI.ListTemplate.TableSection(firstChar);
                    newRoot.Add(section);
                }
                // Detail reads as "<description> on <short date>" for the latest procedure, or
                // stays empty when the horse has no history of this type.
                string procDetail = string.Empty;
                if (lastProcedure != null)
                {
                    // SingleOrDefault returns null when the procedure row no longer exists, and the
                    // description is then left blank.
                    procDetail = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == lastProcedure.ProcedureID)?.Description + " on " + lastProcedure.ProcedureDate.ToShortDateString();
                }
                var checkBoxCell = new AldeTro.UI.ListTemplate.CheckBoxCell(horse.Name, procDetail);
                // Restores ticks from the shared selection, which is how select-all and
                // deselect-all show up after a rebuild.
                if (SelectedHorseIDs.Contains(horse.HorseID))
                {
                    checkBoxCell.IsChecked = true;
                }
                // Toggles the tick, adds or removes the id to match, updates the title count and
                // refreshes this table only, without a full rebuild.
                checkBoxCell.Tapped += () =>
                {
                    checkBoxCell.IsChecked = !checkBoxCell.IsChecked;
                    if (checkBoxCell.IsChecked)
                    {
                        SelectedHorseIDs.Add(horse.HorseID);
                    }
                    else
                    {
                        SelectedHorseIDs.Remove(horse.HorseID);
                    }
                    UpdateCountLabel();
                    newRoot.NotifyDataSetChanged();
                };
                section.Add(checkBoxCell);
            }
            // The adapter is swapped only once the table is fully built, replacing the loading
            // placeholder or the previous table.
            ListAdapter = newRoot;
            newRoot.NotifyDataSetChanged();
        }


        /// <summary>
        /// Wraps a required, non-null horse, uses its name as the caption, and leaves the detail
        /// text to subclasses.
        /// </summary>
        private abstract class ProcedureItem
        {
            public readonly Horse Horse;
            public string Caption
            {
                get
                {
                    return Horse.Name;
                }
            }
            public abstract string Detail { get; }

            public ProcedureItem(Horse horse)
            {
                if (horse == null)
                {
                    throw new ArgumentNullException("Horse");
                }
                this.Horse = horse;
            }
        }

        /// <summary>
        /// Detail is the description of a pending procedure, or empty when that procedure id is not
        /// found.
        /// </summary>
        private class UnapprovedItem : ProcedureItem
        {
            public readonly ProcedurePending ProcedurePending;
            public override string Detail
            {
                get
                {
                    return getNameForProcedure(ProcedurePending.ProcedureID);
                }
            }

            public UnapprovedItem(Horse horse, ProcedurePending procedurePending)
                : base(horse)
            {
                if (procedurePending == null)
                {
                    throw new ArgumentNullException("ProcedurePending");
                }
                this.ProcedurePending = procedurePending;
            }
        }

        /// <summary>
        /// Detail is the description of a history entry's procedure, or empty when that procedure
        /// id is not found.
        /// </summary>
        private class ApprovedItem : ProcedureItem
        {
            public readonly ProcedureHistory ProcedureHistory;
            public override string Detail
            {
                get
                {
                    return getNameForProcedure(ProcedureHistory.ProcedureID);
                }
            }

            public ApprovedItem(Horse horse, ProcedureHistory procedureHistory)
                : base(horse)
            {
                if (procedureHistory == null)
                {
                    throw new ArgumentNullException("ProcedureHistory");
                }
                this.ProcedureHistory = procedureHistory;
            }
        }

        void UpdateCountLabel()
        {
            var n = SelectedHorseIDs.Count;
            // For example, three ticked horses give the title "3 selected".
            Title = n.ToString() + " selected";
        }

        /// <summary>
        /// Builds one pending record per selected id, all dated today for the chosen procedure,
        /// with the people and location taken from settings, quantity 1 and other numeric fields
        /// set to zero.
        /// </summary>
        void CreateProceduresForSelectedHorses(int procedureID)
        {
            var pendingProcedures = new List<ProcedurePending>();

            foreach (var horseId in SelectedHorseIDs)
            {
                var pendingProcedure = new ProcedurePending();
                pendingProcedure.ProcedureID = procedureID;
                pendingProcedure.HorseID = horseId;
                pendingProcedure.ProcedureDate = DateTime.Today;
                pendingProcedure.PerformedByID = App.Settings.PractitionerID;
                pendingProcedure.ProviderID = App.Settings.BusinessID;
                pendingProcedure.Location = App.Settings.PropertyID;
                pendingProcedure.TrainerID = App.Settings.CarerID;
                pendingProcedure.Comments = string.Empty;
                pendingProcedure.DaysFrom = 0;
                pendingProcedure.DaysTo = 0;
                pendingProcedure.DispensingFee = 0;
                pendingProcedure.PaddockID = 0;
                pendingProcedure.Qty = 1;
                pendingProcedure.Reason = null;
                pendingProcedure.StatusID = 0;
                pendingProcedure.Weight = 0;
                pendingProcedure.WorksheetMessage = null;

                pendingProcedures.Add(pendingProcedure);
            }
            TryInsertProceduresAsync(pendingProcedures.ToArray());
        }

        /// <summary>
        /// Shows a spinner while inserting. On success it clears the selection, resets the title
        /// and rebuilds the list, so the saved horses drop out as done today.
        /// </summary>
        async void TryInsertProceduresAsync(ProcedurePending[] proceduresPending)
        {
            var progress = new ProgressDialog(this);
            progress.SetMessage("Saving...");
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            try
            {
                await App.Data.ProcedurePendingManager.InsertAllAsync(proceduresPending);
                SelectedHorseIDs.Clear();
                MessageBox.Show("Procedures Saved");
                Title = "Procedure Wizard";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("Unable to save procedure");
                builder.SetMessage("Would you like to retry?");
                var alert = builder.Create();
                // "Yes" retries with the same array, so every record in the batch is inserted
                // again, not just the failed ones.
                alert.SetButton("Yes", (s, e2) =>
                {
                    TryInsertProceduresAsync(proceduresPending);
                });
                alert.SetButton2("No", (s, e2) =>
                {
                    alert.Dismiss();
                });
                alert.Show();
                // Skips the list refresh on failure; the finally block still dismisses the
                // spinner.
                return;
            }
            finally
            {
                progress.Dismiss();
            }

            DisplayList();
        }

        /// <summary>
        /// Sets Expired on the value returned by Clone, not on pp, and sends that through
        /// TryUpdateProcedure. Expired pending rows are ignored by the to-do queries above.
        /// </summary>
        public static void DeleteProcedurePendingAsync(ProcedurePending pp)
        {
            var procedureToDelete = Talroto.TypeMapping.Clone(pp);
            procedureToDelete.Expired = true;
            TryUpdateProcedure(procedureToDelete);
        }

        static void TryUpdateProcedure(ProcedurePending pp)
        {
            App.Data.ProcedurePendingManager.Update(pp);
        }

        /// <summary>
        /// Looks up a procedure's description by id and returns an empty string when no procedure
        /// matches.
        /// </summary>
        static string getNameForProcedure(int procedureID)
        {
            var procedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == procedureID);
            if (procedure != null)
            {
                return procedure.Description;
            }
            return string.Empty;
        }

    }
}
