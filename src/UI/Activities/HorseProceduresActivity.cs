/*
 * Shows a horse's procedures grouped by date, newest first, mixing completed procedures fetched
 * from the web API with pending ones stored locally for the same horse. OnCreate reads the horse
 * ID and starts LoadProceduresAsync. That method fetches and filters the history on a worker
 * thread into ProcedureHistoryInfos, then calls ReloadProcedures on the UI thread to merge in
 * pending records and build one section per date. Pending rows are red and open
 * ProcedureAddActivity on tap or through a long-click menu. Those actions set RequiresReload so
 * OnResume refetches when the user returns.
 */
using AldeTro.UI.ListTemplate;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Content;
using System;

namespace AldeTro.UI.Activities
{
    [Android.App.Activity]
    public class HorseProceduresActivity : AldeTroListActivity
    {
        /// <summary>
        /// Intent extra key callers use to pass the horse; a missing extra leaves HorseID at 0.
        /// </summary>
        public static class Args
        {
            public const string HorseID = "HorseID";
        }
        int HorseID;
        /// <summary>
        /// Set when another activity is launched to change procedures; OnResume consumes it once.
        /// </summary>
        bool RequiresReload;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.HorseID = Intent.GetIntExtra(Args.HorseID, 0);
            this.ListAdapter = new LoadingSection();
            this.SetContentView(AldeTro.Resource.Layout.AldeTroList);
            this.LoadProceduresAsync();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (this.RequiresReload)
            {
                this.LoadProceduresAsync();
                // The flag clears at once because LoadProceduresAsync is async void and not
                // awaited; the load itself finishes later.
                this.RequiresReload = false;
            }
        }

        /// <summary>
        /// Null until the first fetch succeeds, which is why ReloadProcedures returns early; it is
        /// written on the worker thread and read after the await on the UI thread.
        /// </summary>
        ProcedureHistoryInfo[] ProcedureHistoryInfos { get; set; }

        void ReloadProcedures()
        {
            if (this.ProcedureHistoryInfos == null) return;

            var infos = new List<IProcedureDate>();
            foreach (var pInfo in this.ProcedureHistoryInfos) infos.Add(pInfo);
            foreach (var pPending in App.Data.TalrotoSql.ProceduresPending)
            {
                // A pending record is listed only if it has no history record yet
                // (ProcedureHistoryID 0), belongs to this horse, names a procedure and has not
                // expired; if no procedure matches its ProcedureID it is dropped.
                if (pPending.ProcedureHistoryID == 0 && pPending.HorseID == this.HorseID && pPending.ProcedureID != 0 && !pPending.Expired)
                {
                    foreach (var procedure in App.Data.TalrotoSql.Procedures)
                    {
                        if (procedure.ProcedureID == pPending.ProcedureID)
                        {
                            infos.Add(new ProcedurePendingInfo() { ProcedurePending = pPending, Procedure = procedure });
                            break;
                        }
                    }
                }
            }

            // Grouping uses the full DateTime, so two entries on the same day at different times
            // form separate sections with the same heading. GroupBy keeps insertion order within a
            // group, so history rows come before pending rows for a date.
            var dateGroups = infos
                .GroupBy(p => p.ProcedureDate)
                .Select(g => new ProcedureDateGroup() { ProcedureDate = g.Key, Infos = g.ToArray() })
                .OrderByDescending(g => g.ProcedureDate)
                .ToArray();

            var list = new TableRoot();
            foreach (var dateGroup in dateGroups)
            {
                var section = new TableSection(dateGroup.ProcedureDate.ToShortDateString());
                list.Add(section);

                foreach (var info in dateGroup.Infos)
                {
                    if (info is ProcedureHistoryInfo)
                    {
                        var historyInfo = (ProcedureHistoryInfo)info;

                        var description = historyInfo.Procedure.Description;
                        var comment = historyInfo.ProcedureHistory.Comments;

                        // The quantity prefix appears only when it is not exactly 1; 2.5 gives
                        // "2.5 x " before the description and 0.25 gives "0.25 x ".
                        if (historyInfo.ProcedureHistory.Quantity != 1)
                        {
                            description =
                                historyInfo.ProcedureHistory.Quantity.ToString("##0.####") + " x " + description;
                        }

                        // Weight procedures append the weight with at most two decimals, so
                        // 452.456 shows as ": 452.46 kg".
                        if (historyInfo.Procedure.IsWeight)
                        {
                            description = description + ": " + historyInfo.ProcedureHistory.Weight.ToString("0.##") +
                                          " kg";
                        }

                        var item = new RightImageTextCell(description, comment);

                        // The photo icon shows whenever a photo exists, but the tap handler is
                        // attached only when both credentials are set; the photo URL is opened by
                        // whichever app handles ACTION_VIEW for it.
                        if (historyInfo.ProcedureHistory.PhotoID != 0)
                        {
                            item.ImageResourceID = Resource.Mipmap.photo_3;
                            if (!string.IsNullOrEmpty(App.Data.Config.UserID) &&
                                !string.IsNullOrEmpty(App.Data.Config.Password))
                            {
                                item.Tapped +=
                                    () =>
                                    {
                                        var uri = Android.Net.Uri.Parse(UIUtil.GetPhotoUrl(historyInfo.ProcedureHistory.PhotoID));
                                        var viewIntent = new Intent(Intent.ActionView);
                                        viewIntent.SetData(uri);
                                        StartActivity(viewIntent);
                                    };
                            }
                        }

                        section.Add(item);
                    }

                    if (info is ProcedurePendingInfo)
                    {
                        var pendingInfo = (ProcedurePendingInfo)info;
                        var pp = pendingInfo.ProcedurePending;
                        var description = pendingInfo.Procedure.Description;
                        var comment = pp.Comments;
                        if (pendingInfo.ProcedurePending.Qty != 1)
                        {
                            // With "###.####" a quantity below one has no leading zero, so 0.5
                            // shows as ".5 x ".
                            description = pendingInfo.ProcedurePending.Qty.ToString("###.####") + " x " + description;
                        }

                        if (pendingInfo.Procedure.IsWeight)
                        {
                            description = description + ": " + pendingInfo.ProcedurePending.Weight.ToString("0.##") +
                                          " kg";
                        }

                        // Pending rows keep their record for the menu handlers and are colored red
                        // to set them apart from completed history.
                        var item = new ProcedurePendingItem()
                        {
                            Caption = description,
                            Value = comment,
                            ProcedurePending = pp,
                            CaptionColor = Color.Red,
                            ValueColor = Color.Red
                        };
                        item.Tapped += () =>
                        {
                            ProcedureAddActivity.Start(pp.ProcedurePendingID, 0, 0, false, 0, false);
                            this.RequiresReload = true;
                        };
                        item.LongClick += () =>
                            {
                                var alert = new AlertDialog.Builder(this);
                                string[] options = new string[] { "Edit", "Copy", "New Procedure For Horse", "Delete" };
                                alert.SetItems(options, (s, e) =>
                                    {
                                        // e.Which is the index into options, so cases 0 to 3 must
                                        // stay in the same order as that array. Copy differs from
                                        // Edit only in the fourth argument, and the new-procedure
                                        // case passes no pending ID but this horse's ID.
                                        switch (e.Which)
                                        {
                                            case 0:
                                                ProcedureAddActivity.Start(pp.ProcedurePendingID, 0, 0, false, 0, false);
                                                this.RequiresReload = true;
                                                break;
                                            case 1:
                                                ProcedureAddActivity.Start(pp.ProcedurePendingID, 0, 0, true, 0, false);
                                                this.RequiresReload = true;
                                                break;
                                            case 2:
                                                ProcedureAddActivity.Start(0, pp.HorseID, 0, false, 0, false);
                                                this.RequiresReload = true;
                                                break;

                                            case 3:
                                                // No RequiresReload here, because the delete
                                                // refetches the list itself once it completes.
                                                this.TryDeleteProcedurePendingAsync(pp);
                                                break;
                                        }
                                    });
                                alert.Show();
                            };
                        section.Add(item);
                    }
                }
            }

            this.ListAdapter = list;
        }

        async void LoadProceduresAsync()
        {
            try
            {
                // The history is fetched and matched against Procedures off the UI thread, leaving
                // out expired entries and entries with no matching procedure. Exceptions from the
                // web call surface at the await and are caught below.
                await System.Threading.Tasks.Task.Run(() =>
                    {
                        var infos = new List<ProcedureHistoryInfo>();
                        var procedureHistory = this.GetProcedureHistory(this.HorseID);
                        foreach (var ph in procedureHistory)
                        {
                            if (!ph.Expired)
                            {
                                foreach (var p in App.Data.TalrotoSql.Procedures)
                                {
                                    if (p.ProcedureID == ph.ProcedureID)
                                    {
                                        infos.Add(new ProcedureHistoryInfo() { ProcedureHistory = ph, Procedure = p });
                                        break;
                                    }
                                }
                            }
                        }

                        this.ProcedureHistoryInfos = infos.ToArray();
                    }
                );

                this.ReloadProcedures();
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetProcedureHistoryTask failed: {0}", ex);
                MessageBox.Show("Unable to retrieve procedures. Please check your Internet connection.");
                // The full exception text replaces the list so the failure stays visible after the
                // message box.
                this.ListAdapter = new ErrorSection(ex.ToString());
            }
        }

        /// <summary>
        /// Shows a spinner while the delete runs on a worker thread, then refetches the list; on
        /// failure it offers a retry.
        /// </summary>
        async void TryDeleteProcedurePendingAsync(ProcedurePending pp)
        {
            var progress = new ProgressDialog(this);
            progress.SetMessage("Deleting...");
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();
            try
            {
                await System.Threading.Tasks.Task.Run(() => { ProceduresGenericActivity.DeleteProcedurePendingAsync(pp); });
                // Not awaited, so the finally block dismisses the spinner before the refetch
                // finishes.
                this.LoadProceduresAsync();
            }
            catch (Exception)
            {
                using (var alert = new AlertDialog.Builder(this))
                {
                    alert.SetTitle("Unable to save changes");
                    // Yes repeats the delete directly on the UI thread, without the spinner or a
                    // refetch afterwards.
                    alert.SetPositiveButton("Yes", (s, args) => ProceduresGenericActivity.DeleteProcedurePendingAsync(pp));
                    alert.SetNegativeButton("No", (s, args) => { });
                    alert.SetMessage("Would you like to retry?");
                    alert.Show();
                }
            }
            finally
            {
                progress.Dismiss();
            }

        }

        ProcedureHistory[] GetProcedureHistory(int horseID)
        {
            // Blocking web call using the stored credentials; it is only invoked from inside
            // Task.Run.
            return App.Data.WebApi.GetProcedureHistoryForHorse(App.Data.Config.UserID, App.Data.Config.Password, horseID, App.ClientVersion);
        }

        /// <summary>
        /// Carries the pending record behind a red row; caption and value are passed to the base as
        /// null and set through the object initializer instead.
        /// </summary>
        class ProcedurePendingItem : TextCell
        {
            public ProcedurePending ProcedurePending { get; set; }

            public ProcedurePendingItem() : base(null, null)
            {
            }
        }

        class ProcedureDateGroup
        {
            public DateTime ProcedureDate { get; set; }

            public IProcedureDate[] Infos { get; set; }
        }

        /// <summary>
        /// Common date accessor that lets history and pending entries share one list for grouping
        /// and sorting.
        /// </summary>
        interface IProcedureDate
        {
            DateTime ProcedureDate { get; }
        }

        /// <summary>
        /// Pairs a fetched history entry with its procedure definition and exposes the history's
        /// date.
        /// </summary>
        class ProcedureHistoryInfo : IProcedureDate
        {
            public ProcedureHistory ProcedureHistory { get; set; }

            public Procedure Procedure { get; set; }

            public DateTime ProcedureDate
            {
                get { return this.ProcedureHistory.ProcedureDate; }
            }
        }

        /// <summary>
        /// Pairs a local pending record with its procedure definition and exposes the pending
        /// record's date.
        /// </summary>
        class ProcedurePendingInfo : IProcedureDate
        {
            public ProcedurePending ProcedurePending { get; set; }

            public Procedure Procedure { get; set; }

            public DateTime ProcedureDate
            {
                get { return this.ProcedurePending.ProcedureDate; }
            }
        }
    }
}
