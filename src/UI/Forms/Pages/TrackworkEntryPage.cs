/*
 * Builds a table page for recording trackwork for one horse on a given date, with Prev/Next
 * stepping through a list of horses. FillTable rebuilds the whole TableRoot from the selected
 * horse: a details section, the scheduled work, one button section per procedure type, past work
 * when no nomination is set, and optionally race entries fetched through the web API. Every action
 * that changes pending procedures (adding, clearing, copying) ends by calling FillTable again, so
 * the view is redrawn from the data store. A cancellation source is renewed on each rebuild, and a
 * semaphore admits one insert at a time from procedure buttons. While shown, the page is
 * registered as a microchip responder and passes reads to OnMicrochipRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Talroto.Text;
using AldeTro.Composites;
using AldeTro.Models.Procedures;
using AldeTro.Models.Procedures.Trackwork;
using AldeTro.UI.Activities;
using AldeTro.UI.Forms.Trackwork;
using Xamarin.Forms;
using ButtonView = AldeTro.UI.Forms.Trackwork.ButtonView;

namespace AldeTro.UI.Forms.Pages
{
    public class TrackworkEntryPage : ContentPage, IMicrochipResponder
    {
        /// <summary>
        /// Admits one procedure insert at a time; the procedure-button handler waits on it before
        /// building and inserting a ProcedurePending and releases it in finally.
        /// </summary>
        readonly SemaphoreSlim UpdateSemaphore = new SemaphoreSlim(1, 1);

        TableView TableView;
        ToolbarItem PrevBarButtonItem;
        ToolbarItem NextBarButtonItem;
        /// <summary>
        /// Renewed by each FillTable call and handed to Cancellation.Reset when the page
        /// disappears; the token taken from it is checked after the yield in FillTable and passed
        /// to the race-entry fetch.
        /// </summary>
        CancellationTokenSource FillTableCTS;

        public ProcedureType[] ProcedureTypes { get; private set; }
        public Horse[] AllHorses { get; private set; }
        public Horse SelectedHorse { get; private set; }
        public DateTime ProcedureDate { get; }

        // 0 for no nomination.
        public int NominationID { get; set; }

        /// <summary>
        /// MicrochipRead returns false while this is unset, otherwise whatever the handler returns
        /// for the horse.
        /// </summary>
        public Func<Horse, bool> OnMicrochipRead { get; set; }

        public TrackworkEntryPage(ProcedureType[] procedureTypes, IEnumerable<Horse> allHorses, Horse selectedHorse, DateTime procedureDate)
        {
            ProcedureTypes = procedureTypes;
            // Copied to an array so Prev/Next can find the selected horse by index.
            AllHorses = allHorses.ToArray();
            SelectedHorse = selectedHorse;
            ProcedureDate = procedureDate;

            BackgroundColor = Color.White;
            Title = selectedHorse.Name ?? string.Empty;
            Content = TableView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Data,
            };

            // Stepping buttons are added only when there is more than one horse; with one horse
            // the toolbar stays empty.
            if (AllHorses.Length > 1)
            {
                PrevBarButtonItem = new ToolbarItem { Text = "Prev" };
                NextBarButtonItem = new ToolbarItem { Text = "Next" };

                PrevBarButtonItem.Clicked += (a, b) =>
                {
                    // At the first horse Prev does nothing; otherwise the previous horse becomes
                    // selected and the table is rebuilt, e.g. with three horses and the second
                    // selected, index 1 becomes 0.
                    var currentIndex = Array.IndexOf(AllHorses, SelectedHorse);
                    if (currentIndex == 0)
                        return;

                    SelectedHorse = AllHorses[--currentIndex];
                    FillTable();
                };

                NextBarButtonItem.Clicked += (a, b) =>
                {
                    var currentIndex = Array.IndexOf(AllHorses, SelectedHorse);
                    // At the last horse Next does nothing; e.g. with three horses, index 2 is the
                    // end.
                    if (currentIndex == AllHorses.Length - 1)
                        return;

                    SelectedHorse = AllHorses[++currentIndex];
                    FillTable();
                };

                ToolbarItems.Add(PrevBarButtonItem);
                ToolbarItems.Add(NextBarButtonItem);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The Forms activity calls OnAppearing again on each start, with no OnDisappearing to
            // match, so the page registers only once.
            if (!MicrochipResponders.All.Contains(this))
                MicrochipResponders.Register(this);
            FillTable();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MicrochipResponders.Deregister(this);
            // Pairs with the Renew call in FillTable, so the rebuild's cancellation source is
            // handed over as the page leaves.
            Talroto.Threading.Cancellation.Reset(ref FillTableCTS);
        }

        public bool MicrochipRead(Horse horse)
        {
            return OnMicrochipRead != null && OnMicrochipRead(horse);
        }

        /// <summary>
        /// Rebuilds the table from scratch for the horse selected when it runs and swaps it in with
        /// a single assignment to TableView.Root at the end. It is async void so handlers can call
        /// it without awaiting; each call renews the token, so an older call that has not yet
        /// passed the yield returns without drawing. After the yield the rest runs without
        /// awaiting, apart from the racing data, which fills in later.
        /// </summary>
        async void FillTable()
        {
            var ct = Talroto.Threading.Cancellation.Renew(ref FillTableCTS);

            // Ensure we're called on the UI thread.
            await Task.Yield();

            if (ct.IsCancellationRequested)
                return;

            // Captured into locals so the closures below (inserts, clear, taps) keep this
            // rebuild's horse and date even if Prev/Next later changes SelectedHorse.
            var horse = SelectedHorse;
            var procedureDate = ProcedureDate;

            Title = horse.Name ?? string.Empty;
            var root = new TableRoot(horse.Name ?? string.Empty);
            ButtonViewStringElement nameCell;
            {
                // Horse details section.
                var sireDamFirst = false;
                // The business's parameter row decides whether dam or sire is printed first; with
                // no row found, sire comes first, e.g. "Sire / Dam".
                var parm = App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID);
                if (parm != null)
                    sireDamFirst = parm.UnnamedDamFirst;

                var baseText = sireDamFirst ? "{0} / {1}".Format(horse.Dam, horse.Sire) : "{0} / {1}".Format(horse.Sire, horse.Dam);

                // A location ID of 0 means no location; a location is described only when its
                // status is also found, giving text like "status since date".
                var location = horse.CurrentLocationID == 0 ? null : App.Data.TalrotoSql.Locations.FirstOrDefault(l => l.LocationID == horse.CurrentLocationID);
                LocationStatus locationStatus = null;

                if (location != null)
                    App.Data.TalrotoSql.LocationStatuses.TryFind(location.StatusID, out locationStatus);

                string locationDescription = null;
                if (location != null && locationStatus != null)
                    locationDescription = "{0} since {1}".Format(locationStatus.Description, location.DateOfArrival.ToShortDateString());

                // The trainer is looked up only for the FenteNo provider with a non-zero trainer
                // ID; otherwise it stays null.
                Person trainer = (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo && horse.TrainerID != 0) ? App.Data.TalrotoSql.People.Find(horse.TrainerID) : null;

                // For FenteNo the cell shows age/colour/sex, trainer and location; for other
                // providers it shows name, parentage, age/colour/sex and location, each on its own
                // line.
                nameCell = new ButtonViewStringElement(App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo
                    ? TextUtil.JoinNonEmpty(Environment.NewLine,
                        horse.GetAgeColourSex(),
                        trainer?.DisplayName,
                        locationDescription)
                    : TextUtil.JoinNonEmpty(Environment.NewLine,
                        horse.Name,
                        baseText,
                        horse.GetAgeColourSex(),
                        locationDescription), "");
                // Tapping the details cell opens the horse screen for the horse captured by this
                // rebuild.
                nameCell.Tapped += (s, e) => HorseTabActivity.Start(AldeTroApplication.TopLevelActivity, horse.HorseID, false);

                var horseSection = new TableSection(App.Data.Config.AnimalType()) { nameCell };

                // The brands row appears only when either side's brand is set; markings alone do
                // not add it, though they are included in its text when present.
                if (!string.IsNullOrEmpty(horse.NearSideBrands) || !string.IsNullOrEmpty(horse.FarSideBrands))
                {
                    horseSection.Add(new TextCell
                    {
                        Text = TextUtil.JoinNonEmpty(", ", horse.FarSideBrands, horse.NearSideBrands, horse.Markings),
                        TextColor = Color.Black,
                        Detail = "Brands and markings",
                        DetailColor = UIConstants.SlateGrayForms,
                    });
                }

                root.Add(horseSection);
            }

            {
                string headerInformation = "Scheduled work, {0}, {1}".Format(procedureDate.DayOfWeek, procedureDate.ToShortDateString());
                // With a nomination, the header becomes the race number plus the tab number when
                // non-zero, e.g. race 5 with tab 3 gives "R5 #3"; if the nomination or race is not
                // found, the scheduled-work header stays.
                if (NominationID != 0)
                {
                    var nomination = App.Data.TalrotoSql.Nominations.FirstOrDefault(n => n.NominationID == NominationID);
                    if (nomination != null)
                    {
                        var race = App.Data.TalrotoSql.Races.FirstOrDefault(r => r.RaceID == nomination.RaceID);
                        if (race != null)
                        {
                            headerInformation = "R{0}".Format(race.RaceNumber);

                            if (nomination.TabNumber != 0)
                                headerInformation += " #{0}".Format(nomination.TabNumber);
                        }
                    }
                }
                var section = new TableSection(headerInformation);

                var buttonView = new ButtonViewElement();
                // Without a nomination the work is taken for the procedure date; with one it is
                // taken by nomination ID, passing DateTime.MinValue as the date.
                var work = NominationID == 0
                    ? AldeTro.Models.Procedures.Trackwork.TrackworkModel.ScheduledWork(horse, procedureDate, 0, true)
                    : TrackworkModel.ScheduledWork(horse, DateTime.MinValue, NominationID);

                // Listed once so the drawn buttons and the Clear action work on the same items.
                var workList = work.ToList();

                // Only procedure types shown on this page are passed as IDs; the last argument
                // lets DrawButtons trigger a rebuild.
                TrackworkUI.DrawButtons(buttonView.ButtonView, horse.Name, workList, ProcedureTypes.Select(pt => pt.ProcedureTypeID).ToHashSet(), Navigation, () => FillTable());
                var clearContextAction = new MenuItem { Text = "Clear" };

                // Clear marks every pending item in the drawn list as expired, skipping history
                // items; the table is rebuilt in finally even if an update throws.
                clearContextAction.Clicked += async (a, b) =>
                {
                    try
                    {
                        // Set all the pending work to expired.
                        foreach (var entry in workList.Select(d => d.ProcedureItem).OfType<ProcedurePendingItem>().Select(i => i.ProcedurePending).ToArray())
                        {
                            App.Data.ProcedurePendingManager.Update(
                                entry,
                                pp => pp.Expired = true);
                        }
                    }
                    finally
                    {
                        FillTable();
                    }
                };

                buttonView.ContextActions.Add(clearContextAction);
                section.Add(buttonView);
                root.Add(section);
            }

            // One section per procedure type, each holding a button for every procedure of that
            // type.
            foreach (var procedureType in ProcedureTypes)
            {
                var section = new TableSection(procedureType.ProcedureTypeName);
                var cell = ProcedureTypeElement(procedureType, async (button, procedure) =>
                {
                    // Dimmed at once as feedback; it is never restored, because the rebuild in
                    // finally replaces the button.
                    button.BackgroundColor = button.BackgroundColor.MultiplyAlpha(0.7);
                    await UpdateSemaphore.WaitAsync();

                    try
                    {
                        var pp = ProcedurePending.CreateWithAmbientSettings();
                        pp.HorseID = horse.HorseID;
                        pp.ProcedureID = procedure.ProcedureID;
                        pp.ProcedureDate = procedureDate;
                        // New records start as Completed or Pending depending on the trackwork
                        // default in the config.
                        pp.PendingStatus = App.Data.Config.TrackworkProceduresStatusDefaultsToCompleted() ? ProcedurePendingStatus.Completed : ProcedurePendingStatus.Pending;
                        pp.NominationID = NominationID;
                        // For FenteNo, only vet-list, bleeder-list and lame procedures carry
                        // days-to-clear and the worksheet message; others get 0 and an empty
                        // message, and DaysTo is 0 in both cases. Other providers copy FromDays,
                        // ToDays and the message from the procedure.
                        if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
                        {
                            // Only set these for these procedures
                            if (procedure.IsVetList || procedure.IsBleederList || procedure.IsLame)
                            {
                                pp.DaysFrom = procedure.DaysToClear;
                                pp.WorksheetMessage = procedure.FormattedWorksheetMessage;
                            }
                            else
                            {
                                pp.DaysFrom = 0;
                                pp.WorksheetMessage = "";
                            }
                            pp.DaysTo = 0;
                        }
                        else
                        {
                            pp.DaysFrom = procedure.FromDays;
                            pp.DaysTo = procedure.ToDays;
                            pp.WorksheetMessage = procedure.FormattedWorksheetMessage;
                        }
                        await App.Data.ProcedurePendingManager.InsertAsync(pp);
                    }
                    finally
                    {
                        // Released before the rebuild so a waiting insert can go ahead; the table
                        // is rebuilt once per tap, even when the insert fails.
                        UpdateSemaphore.Release();
                        FillTable();
                    }
                });

                section.Add(cell);
                root.Add(section);
            }

            // Past work is listed only when no nomination is set.
            if (NominationID == 0)
            {
                // Past procedures (not Nominations)

                var procedureTypeIDs = new HashSet<int>(ProcedureTypes.Select(pt => pt.ProcedureTypeID));
                var pastSection = new TableSection("Last 14 days");

                // Work is grouped by procedure date, newest first, and each date becomes one cell
                // with a label per item.
                foreach (var workDate in TrackworkModel.ScheduledWork(horse, DateTime.MinValue).GroupBy(w => w.ProcedureItem.ProcedureDate).OrderByDescending(g => g.Key))
                {
                    var date = workDate.Key;

                    // ToString is shortened to 3 characters because we will fill the screen with this.
                    var cell = new AutoWrapViewStringElement(date.DayOfWeek.ToString().Substring(0, 3) + " " + date.ToString("dd MMM"), "");
                    foreach (var detail in workDate)
                    {
                        // History items are black; pending items are green when their procedure
                        // type is shown on this page, grey otherwise.
                        var colour =
                            detail.ProcedureItem is ProcedureHistoryItem
                            ? Color.Black
                            : procedureTypeIDs.Contains(detail.Procedure.ProcedureTypeID)
                                ? TrackworkUI.GreenColour
                                : TrackworkUI.GrayColour;

                        var label = new Label
                        {
                            Font = Font.SystemFontOfSize(14),
                            LineBreakMode = LineBreakMode.WordWrap,
                            Text = detail.ToString(),
                            TextColor = colour,
                        };
                        cell.AutoWrapView.Children.Add(label);
                    }

                    // Copy all duplicates every item of that date; Copy green copies only those
                    // whose type is on this page. Either way the table is rebuilt; any other
                    // dialog result does nothing.
                    cell.Tapped += async (s, e) =>
                    {
                        var popUpDialog = new PopUpDialog
                        {
                            Title = "Actions"
                        };
                        var copyGreen = popUpDialog.Buttons.Add("Copy green");
                        var copyAll = popUpDialog.Buttons.Add("Copy all");
                        var result = await popUpDialog.ShowDialogAsync();

                        if (result == copyAll)
                        {
                            CopyProcedures(workDate.Select(d => d.ProcedureItem));
                            FillTable();
                            return;
                        }

                        if (result == copyGreen)
                        {
                            CopyProcedures(workDate.Where(d => procedureTypeIDs.Contains(d.Procedure.ProcedureTypeID)).Select(d => d.ProcedureItem));
                            FillTable();
                            return;
                        }
                    };

                    pastSection.Add(cell);
                }

                root.Add(pastSection);
            }

            // Race entries are loaded only when the config asks for them and the provider is not
            // FenteNo; their buttons go into the horse details cell.
            if (App.Data.Config.HorseScreenShowRaceDetails && App.Data.Config.ServiceProviderID != (int)ServiceProviderType.FenteNo)
                FillWithRacingData(nameCell.ButtonView, horse.HorseID, ct);

            TableView.Root = root;
        }

        /// <summary>
        /// Shows a grey "Loading ..." button, fetches race entries on a worker thread, then swaps
        /// it for one blue button per entry, or a "No acceptances" button when none come back. On
        /// cancellation it returns and leaves the placeholder; any other exception replaces it with
        /// a red "Error" button.
        /// </summary>
        async void FillWithRacingData(ButtonView buttonView, int horseID, CancellationToken ct)
        {
            var loadingButton = buttonView.AddButton("Loading ...", TrackworkUI.GrayColour);
            try
            {
                // The token passed to Task.Run only stops the fetch if it has not yet started, so
                // it is checked again afterwards before the cell is touched.
                var race = await Task.Run(() => App.Data.WebApi.GetMobileRaceEntries(App.Data.Config.UserID, App.Data.Config.Password, horseID, App.ClientVersion), ct);
                if (ct.IsCancellationRequested)
                    return;

                buttonView.Children.Remove(loadingButton);

                if (race.Length == 0)
                    buttonView.AddButton("No acceptances", TrackworkUI.GrayColour);

                else
                {
                    foreach (MobileRunnersResult entry in race)
                    {
                        // Each entry's button opens the runner fields screen for that race entry
                        // and horse.
                        buttonView.AddButton(entry.GroupText, UIConstants.TalrotoBlueForms)
                                  .Clicked += (s, e) =>
                                          RunnersFieldsListActivity.Start(AldeTroApplication.TopLevelActivity, entry.RaceCode, entry.RaceEntryCode, entry.HorseID, "Fields");
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                buttonView.Children.Remove(loadingButton);
                buttonView.AddButton("Error", Color.Red);
            }
        }

        /// <summary>
        /// Turns each item into a new pending record with ambient settings applied, its ID cleared
        /// to 0 and its date moved to this page's procedure date, then inserts them all in one
        /// call.
        /// </summary>
        void CopyProcedures(IEnumerable<ProcedureItem> proceduresItems)
        {
            var proceduresPending = proceduresItems
                                        .Select(i => i.ToProcedurePending())
                                        .ToArray();

            foreach (var pp in proceduresPending)
            {
                ProcedurePending.ApplyAmbientSettings(pp);
                pp.ProcedurePendingID = 0;
                pp.ProcedureDate = ProcedureDate;
            }

            App.Data.ProcedurePendingManager.InsertAll(proceduresPending);
        }

        /// <summary>
        /// Builds a cell with a blue button for each procedure of the given type; a click passes
        /// that button and its procedure to the supplied action, which FillTable uses to dim the
        /// button and insert a pending record.
        /// </summary>
        Cell ProcedureTypeElement(ProcedureType procedureType, Action<TrackworkButton, Procedure> buttonClickAction)
        {
            var cell = new ButtonViewElement();

            foreach (var procedure in TrackworkModel.ProceduresForType(procedureType.ProcedureTypeID))
            {
                var button = cell.ButtonView.AddButton(procedure.Description, UIConstants.TalrotoBlueForms);
                button.Clicked += (a, b) => buttonClickAction(button, procedure);
            }

            return cell;
        }
    }
}
