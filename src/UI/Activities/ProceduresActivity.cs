/*
 * Shows pending procedures that are not yet tied to a history record, grouped into sections by
 * procedure date with the newest date first. ReloadProcedures builds a fresh TableRoot on a
 * background task from the pending records, horses, people and procedures in App.Data.TalrotoSql.
 * It then swaps the new adapter in on the UI thread and disposes of the previous one. Tapping a
 * row opens ProcedureAddActivity for that record, and a long press offers edit, copy, new, view
 * and delete. Delete saves an expired clone through ProcedurePendingManager and reloads, so the
 * filtered list no longer shows it.
 */
#nullable disable
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AldeTro.UI.ListTemplate;
using Android.Views;
using Talroto;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// Get a list of Procedures
    /// </summary>
    [Activity(ScreenOrientation = (ScreenOrientation)ScreenOrientation.Portrait, Label = "Unapproved Procedures")]
    public class ProceduresActivity : AldeTroListActivity
    { 

        /// <summary>
        /// The first load starts here, before the layout is set; ReloadProcedures only places a
        /// LoadingSection in ListAdapter and hands the rest of the work to a background task.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ReloadProcedures();
            SetContentView(Resource.Layout.UpcomingProceduresList);
        }

        private TableRoot SListAdapter;

        /// <summary>
        /// Starts true so that the OnResume following OnCreate skips a second reload; every later
        /// resume, such as returning from ProcedureAddActivity, reloads so that changes made there
        /// appear.
        /// </summary>
        private bool didJustCreate = true;
        protected override void OnResume()
        {
            base.OnResume();
            if (!didJustCreate)
            {
                ReloadProcedures();
            }
            else
            {
                didJustCreate = false;
            }
        }

        private void ReloadProcedures()
        {
            // The placeholder stays on screen until the background task installs the new adapter.
            ListAdapter = new LoadingSection();
            System.Threading.Tasks.Task.Factory.StartNew(delegate
            {
                // The previous adapter is held here so that it is disposed of only after the new
                // one is on screen.
                var oldSListAdapter = SListAdapter;
                SListAdapter = new TableRoot();
                int practitionerID = App.Settings.PractitionerID;
                int trainerID = App.Settings.TrainerID;
                // For ServiceProviderID 73 the trainer filter is turned off by setting trainerID
                // to 0.
                if (App.Data.Config.ServiceProviderID == 73)
                {
                    trainerID = 0;
                }
                int businessID = App.Settings.BusinessID;

                // A setting of 0 for practitioner, business or trainer means no filter on that
                // field. The first Where keeps records that are not expired, have
                // ProcedureHistoryID 0, have a nonzero ProcedureID, and have a horse or person ID.
                // The second Where drops records whose horse and person are both missing locally;
                // when a trainer is set, it also drops records whose horse is missing or has
                // another trainer, so person-only records are excluded then.
                foreach (var x in App.Data.TalrotoSql.ProceduresPending.Where(p => !p.Expired && (practitionerID == 0 || p.PerformedByID == practitionerID) && (businessID == 0 || p.ProviderID == businessID) && p.ProcedureHistoryID == 0 && (p.HorseID != 0 || p.PersonID != 0) && p.ProcedureID != 0).Where(pp =>
                {
                    var horse = App.Data.TalrotoSql.Horses.Find(pp.HorseID);
                    var person = App.Data.TalrotoSql.People.Find(pp.PersonID);
                    return (horse != null || person != null) && (trainerID == 0 || (horse != null && horse.TrainerID == trainerID));
                }).GroupBy(p => p.ProcedureDate).OrderByDescending(g => g.Key))
                {
                    var date = x.Key;

                    // Each date group becomes one section, headed by the date in the device's
                    // short date format.
                    var section = new TableSection(date.ToShortDateString());

                    foreach (var procedurePending in x)
                    {
                        // A record whose horse and person are both found produces two cells, one
                        // captioned with the horse name and one with the person's display name.
                        var horse = App.Data.TalrotoSql.Horses.SingleOrDefault(h => h.HorseID == procedurePending.HorseID);
                        var person = App.Data.TalrotoSql.People.SingleOrDefault(p => p.PersonID == procedurePending.PersonID);
                        if (horse != null)
                        {
                            var procedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == procedurePending.ProcedureID);
                            // The #.# format shows a quantity of 2 as "2" and 1.5 as "1.5"; when
                            // no procedure matches, the description is blank, giving for example
                            // "2 x ".
                            var pendingLine = procedurePending.Qty.ToString("#.#") + " x " + procedure?.Description;
                            if (!string.IsNullOrWhiteSpace(procedurePending.Comments))
                            {
                                pendingLine += " - " + procedurePending.Comments;
                            }

                            var ppCopy = procedurePending;

                            var cell = new TextCell
                            {
                                Caption = horse.Name,
                                Value = pendingLine,
                            };
                            cell.Tapped += delegate
                            {
                                ProcedureAddActivity.Start(ppCopy.ProcedurePendingID);
                            };
                            // Edit and Copy both pass this record's ProcedurePendingID, and Copy
                            // adds copy: true; New passes 0 as the ID together with the horse ID.
                            cell.LongClick += delegate
                            {
                                new PopUpDialog
                                {
                                    Buttons =
                                    {
                                        new PopUpDialogButton("Edit", delegate
                                        {
                                            ProcedureAddActivity.Start(ppCopy.ProcedurePendingID);
                                        }),
                                        new PopUpDialogButton("Copy", delegate
                                        {
                                            ProcedureAddActivity.Start(ppCopy.ProcedurePendingID, copy: true);
                                        }),
                                        new PopUpDialogButton("New procedure for this horse", delegate
                                        {
                                            ProcedureAddActivity.Start(0, ppCopy.HorseID);
                                        }),
                                        new PopUpDialogButton("View horse", delegate
                                        {
                                            HorseTabActivity.Start(this, ppCopy.HorseID, false);
                                        }),
                                        new PopUpDialogButton("Delete", delegate
                                        {
                                            // Delete never removes the row directly; the row
                                            // disappears only when the save succeeds and the list
                                            // reloads.
                                            DeleteProcedurePendingAsync(ppCopy);
                                        })
                                    }
                                }.Show();
                            };
                            section.Add(cell);
                        }
                        // Mirrors the horse branch, except that New passes 0 for the horse and the
                        // person ID as the third argument, and View opens PersonTabActivity.
                        if (person != null)
                        {
                            var procedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == procedurePending.ProcedureID);
                            var pendingLine = procedurePending.Qty.ToString("#.#") + " x " + procedure?.Description;
                            if (!string.IsNullOrWhiteSpace(procedurePending.Comments))
                            {
                                pendingLine += " - " + procedurePending.Comments;
                            }

                            var ppCopy = procedurePending;

                            var cell = new TextCell
                            {
                                Caption = person.DisplayName,
                                Value = pendingLine,
                            };
                            cell.Tapped += delegate
                            {
                                ProcedureAddActivity.Start(ppCopy.ProcedurePendingID);
                            };
                            cell.LongClick += delegate
                            {
                                new PopUpDialog
                                {
                                    Buttons =
                                    {
                                        new PopUpDialogButton("Edit", delegate
                                        {
                                            ProcedureAddActivity.Start(ppCopy.ProcedurePendingID);
                                        }),
                                        new PopUpDialogButton("Copy", delegate
                                        {
                                            ProcedureAddActivity.Start(ppCopy.ProcedurePendingID, copy: true);
                                        }),
                                        new PopUpDialogButton("New procedure for this client", delegate
                                        {
                                            ProcedureAddActivity.Start(0, 0, ppCopy.PersonID);
                                        }),
                                        new PopUpDialogButton("View client", delegate
                                        {
                                            PersonTabActivity.Start(this, ppCopy.PersonID);
                                        }),
                                        new PopUpDialogButton("Delete", delegate
                                        {
                                            DeleteProcedurePendingAsync(ppCopy);
                                        })
                                    }
                                }.Show();
                            };
                            section.Add(cell);
                        }

                    }
                    SListAdapter.Add(section);
                }
                // ListAdapter is assigned on the UI thread, and the old adapter is disposed of
                // only after the swap, so the list never holds a disposed adapter.
                base.RunOnUiThread(delegate {
                    ListAdapter = SListAdapter;
                    if (oldSListAdapter != null)
                    {
                        oldSListAdapter.Dispose();
                        oldSListAdapter = null;
                    }
                });
            });
        }


        /// <summary>
        /// Mark this procedure pending to be deleted (not really deleted, we keep all these records forever!)...
        /// Upload the procedure
        /// </summary>
        private void DeleteProcedurePendingAsync(ProcedurePending pp)
        {
            // A clone marked Expired is sent; after a successful save, the reload filters expired
            // records out.
            var pendingCopy = TypeMapping.Clone(pp);
            pendingCopy.Expired = true;
            TryUpdateProcedureAsync(pendingCopy);
        }

        /// <summary>
        /// Declared async void, so callers don't wait and any failure is handled here: on success
        /// the list reloads, and on an exception a dialog offers a retry.
        /// </summary>
        private async void TryUpdateProcedureAsync(ProcedurePending pp)
        {
            var config = App.Data.Config;

            // The spinner is shown before the await, so it stays visible for the whole save.
            using (var progress = new ProgressDialog(this))
            {
                progress.SetMessage("Saving...");
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();

                try
                {
                    await App.Data.ProcedurePendingManager.UpdateAsync(pp);
                    ReloadProcedures();
                }
                catch (Exception)
                {
                    using (var b = new AlertDialog.Builder(this))
                    {
                        b.SetTitle("Unable to save changes");
                        // Yes calls this method again with the same record and shows a new
                        // progress dialog; No only closes the alert.
                        b.SetPositiveButton("Yes", delegate { TryUpdateProcedureAsync(pp); });
                        b.SetNegativeButton("No", delegate { });
                        b.SetMessage("Would you like to retry?");
                        b.Show();
                    }
                }
                finally
                {
                    // Placed in finally so that the spinner closes after both success and failure;
                    // on failure the retry alert has already been shown by this point.
                    progress.Dismiss();
                }

            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.AddNewRecord, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.AddItem:
                    // ID 0 is passed, so no existing pending record is chosen; the base handler
                    // still runs after the switch.
                    ProcedureAddActivity.Start(0);
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
