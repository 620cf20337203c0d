/*
 * Shows one meeting's runners as tabs, one per filter mode, each a table of horses grouped by
 * first letter with Unfit and Fit toggle buttons on every row. The tabbed page builds its tabs
 * once in the constructor. While it is shown it is registered as a microchip responder, and it
 * forwards each read to the current tab. A tab rebuilds its table on appearing through a yielding
 * fill that checks a cancellation token before it writes. Button presses change the runner's vet
 * check through a per-row adapter, then refresh the rows in place or rebuild the table. Tapping a
 * row, or reading a chip that matches one, pushes a work entry page for that runner.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AldeTro.Models.Meetings;
using AldeTro.Models.Vetting;
using AldeTro.UI.Activities;
using Talroto.Threading;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// Tabbed container for the detail tabs; each tab reads the shared MeetingInfo through its
    /// Parent property.
    /// </summary>
    public class MeetingEntriesPage : TabbedPage, IMicrochipResponder
    {
        // Data

        MeetingInfo MeetingInfo { get; }

        // Ctor

        public MeetingEntriesPage(MeetingInfo meetingInfo)
        {
            // Kept so every tab can read the meeting ID and meeting date when it builds its rows.
            MeetingInfo = meetingInfo;

            // Track place name and short date joined by one space; the date format follows the
            // current culture.
            Title = meetingInfo.Track.PlaceName + " " + meetingInfo.Meeting.MeetingDate.ToShortDateString();

            foreach (MeetingEntriesPageMode mode in Enum.GetValues(typeof(MeetingEntriesPageMode))) {
                if (mode == MeetingEntriesPageMode.CheckAfterRace) {
                    // The check tab is added only when a check-after-race procedure can be found;
                    // without one there are four tabs.
                    if (VetCheck.FindCheckAfterRaceProcedure() != null) {
                        Children.Add(new MeetingEntriesDetailPage(this, mode, "Check"));
                    }
                } else {
                    Children.Add(new MeetingEntriesDetailPage(this, mode, mode.ToString()));
                }
            }
        }

        // Page methods

        protected override void OnAppearing()
        {
            // After registration the current tab is refilled; casting CurrentPage holds because
            // the constructor adds only MeetingEntriesDetailPage children.
            base.OnAppearing();
            // The Forms activity calls OnAppearing again on each start, with no OnDisappearing to
            // match, so the page registers only once.
            if (!MicrochipResponders.All.Contains(this))
                MicrochipResponders.Register(this);
            ((MeetingEntriesDetailPage) CurrentPage).FillTable();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Registration lasts only while the page is shown; the next OnAppearing registers it
            // again.
            MicrochipResponders.Deregister(this);
        }

        /// <summary>
        /// The result comes from the current tab: false only when that tab has no table yet, true
        /// otherwise, including when the horse is not listed and a message is shown.
        /// </summary>
        public bool MicrochipRead(Horse horse)
        {
            IMicrochipResponder r = CurrentPage as IMicrochipResponder;
            return r != null && r.MicrochipRead(horse);
        }

        // MeetingEntriesPageMode

        enum MeetingEntriesPageMode
        {
            /// <summary>
            /// No filter: every runner of the meeting is listed.
            /// </summary>
            All,
            /// <summary>
            /// Only runners whose fit toggle is on.
            /// </summary>
            Fit,
            /// <summary>
            /// Only runners whose unfit toggle is on.
            /// </summary>
            Unfit,
            /// <summary>
            /// Only runners with neither toggle on.
            /// </summary>
            ToDo,
            /// <summary>
            /// Only runners whose check-after-race toggle exists and is on.
            /// </summary>
            CheckAfterRace
        }

        // MeetingEntriesDetailPage

        sealed class MeetingEntriesDetailPage : ContentPage, IMicrochipResponder
        {
            // Data

            public MeetingEntriesPage Parent { get; }

            /// <summary>
            /// Chooses which runners BuildTableRoot keeps; it is fixed for the life of the tab.
            /// </summary>
            public MeetingEntriesPageMode Mode { get; }

            /// <summary>
            /// Root stays null until the first fill; MicrochipRead and SoftUpdate treat a null Root
            /// as nothing to search or refresh.
            /// </summary>
            ScrollableTableView TableView { get; }

            // Ctor

            public MeetingEntriesDetailPage(MeetingEntriesPage parent, MeetingEntriesPageMode mode, string title)
            {
                Parent = parent;
                Mode = mode;

                BackgroundColor = Color.White;
                Title = title;

                // Uneven rows let a cell grow when flag lines are appended to its detail text.
                var tableView = new ScrollableTableView {
                    HasUnevenRows = true
                };
                TableView = tableView;

                Content = tableView;
            }

            // Page methods

            protected override void OnAppearing()
            {
                base.OnAppearing();
                FillTable();
            }

            // Methods

            CancellationTokenSource FillTableCTS;

            /// <summary>
            /// Fire-and-forget refill: it renews the shared token and yields. On the first fill
            /// only, it shows a loading root and yields again so the placeholder can render. It
            /// then builds and assigns the real root. The token is checked after each yield, so a
            /// call whose token has been cancelled returns without touching the table.
            /// </summary>
            public async void FillTable()
            {
                try {
                    // The source is kept in FillTableCTS, so every FillTable call on this tab goes
                    // through the same field.
                    CancellationToken ct = Cancellation.Renew(ref FillTableCTS);

                    if (!await AtomicYield(ct))
                        return;

                    // The loading placeholder appears only on the first fill; later refills keep
                    // the old rows visible until the new root replaces them.
                    if (TableView.Root == null) {
                        TableView.Root = TableViewUtil.CreateLoadingRoot();

                        if (!await AtomicYield(ct))
                            return;
                    }

                    // No await follows the last token check, so a call that reaches this point
                    // always assigns its result on the UI thread.
                    TableView.Root = BuildTableRoot();
                } catch (OperationCanceledException) {
                    // interrupted between awaits; ignore
                }
            }

            /// <summary>
            /// Refreshes every existing cell from its adapter without querying data again; the
            /// adapter reads the toggle values live, so the buttons pick up the new state. Each
            /// cast to VettingCell holds because BuildTableRoot adds only VettingCells.
            /// </summary>
            void SoftUpdate()
            {
                if (TableView.Root == null) return;

                foreach (TableSection section in TableView.Root) {
                    foreach (VettingCell cell in section) {
                        cell.RebindToContext();
                    }
                }
            }

            /// <summary>
            /// Returns false when the token is cancelled either before or after the yield. Awaiting
            /// Task.Yield lets pending UI work, such as drawing the loading root, run first and
            /// then resumes on the captured context.
            /// </summary>
            async Task<bool> AtomicYield(CancellationToken ct)
            {
                if (ct.IsCancellationRequested) return false;
                await Task.Yield();
                return !ct.IsCancellationRequested;
            }

            // Methods

            TableRoot BuildTableRoot()
            {
                // A new model over App.Data is made on each build, so every fill reads the current
                // data.
                var models = new MeetingModel(App.Data);

                // Runners are sorted by name before grouping, and GroupBy keeps keys in first-seen
                // order, so the sections come out alphabetical. Null or empty names sort first,
                // which puts their "-" section at the top.
                var groups = models.GetRunners(Parent.MeetingInfo.Meeting.MeetingID)
                    .OrderBy(r => r.Horse.Name)
                    .GroupBy(r => {
                        string name = r.Horse.Name;
                        // The first letter is uppercased, so "bay star" and "Bold Run" both fall
                        // under "B".
                        if (!string.IsNullOrEmpty(name)) return char.ToUpper(name[0]).ToString();
                        return "-";
                    });

                // Procedure histories are read once per build and shared by every runner's
                // VetCheck. Rows with a zero nomination ID, a zero horse ID or the expired flag
                // are dropped.
                ProcedureHistory[] rawProcedureHistories = App.Data.TalrotoSql.ProcedureHistory
                    .Where(ph => ph.NominationID != 0 && ph.HorseID != 0 && !ph.Expired)
                    .ToArray();

                var table = new TableRoot();

                foreach (var group in groups) {
                    // Each section is titled with its group letter.
                    var section = new TableSection(group.Key);

                    foreach (RaceRunner runner in group) {
                        // Built from the shared histories for this horse and nomination; the mode
                        // filter below reads its toggles.
                        VetCheck vetCheck = VetCheck.ForNomination(runner.Horse.HorseID, runner.Nomination.NominationID, rawProcedureHistories);

                        // The All mode matches none of these branches, so it keeps every runner.
                        // CheckAfterRaceToggle can be null, and that case is skipped like an off
                        // toggle.
                        if (Mode == MeetingEntriesPageMode.Fit) {
                            if (!vetCheck.FitToRaceToggle.Value) continue;
                        } else if (Mode == MeetingEntriesPageMode.Unfit) {
                            if (!vetCheck.UnfitToRaceToggle.Value) continue;
                        } else if (Mode == MeetingEntriesPageMode.ToDo) {
                            if (vetCheck.FitToRaceToggle.Value) continue;
                            if (vetCheck.UnfitToRaceToggle.Value) continue;
                        } else if (Mode == MeetingEntriesPageMode.CheckAfterRace) {
                            if (vetCheck.CheckAfterRaceToggle == null || !vetCheck.CheckAfterRaceToggle.Value) continue;
                        }

                        // The adapter holds the row's text and colours; the flag checks below
                        // append lines to its Detail before the cell is bound.
                        var adapter = new VettingCellAdapter(this, runner, vetCheck);

                        // Find looks the club record up by horse ID; when it returns null the row
                        // keeps its default black and grey.
                        HorseRaceClub od = App.Data.TalrotoSql.HorsesRaceClub.Find(runner.Horse.HorseID);
                        if (od != null) {
                            // r records whether any flag matched; one match is enough to turn both
                            // lines red. For example, a horse on the bleeder list with a next
                            // eligible date gets "Race 3" plus two extra lines, all in red.
                            bool r = false;
                            if (od.NeedsBarrierTrial) {
                                adapter.Detail += Environment.NewLine + "Needs barrier trial";
                                r = true;
                            }
                            if (od.OnBleederList) {
                                adapter.Detail += Environment.NewLine + "On bleeder list";
                                r = true;
                            }
                            if (od.OnVetList) {
                                adapter.Detail += Environment.NewLine + "On vet list";
                                r = true;
                            }
                            // DateTime.MinValue is treated as no next eligible date.
                            if (od.NextEligibleDate != DateTime.MinValue) {
                                adapter.Detail += Environment.NewLine + "Next eligible: " + od.NextEligibleDate.ToShortDateString();
                                r = true;
                            }
                            if (r) {
                                adapter.TextColor = Color.Red;
                                adapter.DetailColor = Color.Red;
                            }
                        }

                        // Setting BindingContext triggers OnBindingContextChanged, which copies
                        // the adapter values into the cell.
                        var cell = new VettingCell {
                            BindingContext = adapter
                        };
                        // Each lambda captures its own runner, because the foreach variable is new
                        // on every iteration.
                        cell.Tapped += async (a, b) => {
                            await ShowNavigationDialogAsync(runner);
                        };

                        cell.ContextActions.Add(new MenuItem {
                            Text = "View Horse",
                            Command = new Command(() => HorseTabActivity.Start(AldeTroApplication.TopLevelActivity, runner.Horse.HorseID, false))
                        });

                        cell.ContextActions.Add(new MenuItem {
                            Text = "Add Procedure",
                            Command = new Command(() => ShowNewProcedureScreen(runner, false))
                        });

                        section.Add(cell);
                    }

                    // Sections emptied by the mode filter are left out, so a letter appears only
                    // when some runner passed.
                    if (section.Count != 0) table.Add(section);
                }

                return table;
            }

            async Task ShowNavigationDialogAsync(RaceRunner runner)
            {
                TrackworkEntryPage page = WorkEntryPageForRunner(runner);
                await Navigation.PushAsync(page);
            }

            TrackworkEntryPage WorkEntryPageForRunner(RaceRunner runner)
            {
                // Only batch-entry procedure types are offered, sorted by name, for a one-horse
                // list at the meeting date. Chip reads on that page come back here with popping
                // on.
                var procedureTypes = App.Data.TalrotoSql.ProcedureTypes.Where(pt => pt.BatchEntry).OrderBy(pt => pt.ProcedureTypeName).ToArray();
                var horses         = new[] { runner.Horse };

                return new TrackworkEntryPage(procedureTypes, horses, runner.Horse, Parent.MeetingInfo.Meeting.MeetingDate) {
                    NominationID    = runner.Nomination.NominationID,
                    OnMicrochipRead = horse => MicrochipRead(horse, true)
                };
            }

            async void ShowLamenessScreen(RaceRunner runner)
            {
                var page = new SelectLamenessProcedurePage();
                page.ProcedureSelected += async procedure => {
                    await Navigation.PopAsync();
                    await Navigation.PushAsync(new LamenessPage(runner.Horse.HorseID, procedure.ProcedureID, runner.Nomination.NominationID));
                };
                await Navigation.PushAsync(page);
            }

            void ShowInjectionScreen(RaceRunner runner)
            {
                Navigation.PushAsync(new InjectionMarkCheckPage(runner.Horse.HorseID, runner.Nomination.NominationID));
            }

            /// <summary>
            /// Passes the horse and nomination IDs by name to the activity; the row menu calls it
            /// with unfitToRaceOnly false.
            /// </summary>
            void ShowNewProcedureScreen(RaceRunner runner, bool unfitToRaceOnly)
            {
                ProcedureAddActivity.Start(
                    horseID: runner.Horse.HorseID,
                    nominationID: runner.Nomination.NominationID,
                    unfitToRaceOnly: unfitToRaceOnly
                );
            }

            /// <summary>
            /// Interface entry point: it searches this tab's rows without popping any pages.
            /// </summary>
            public bool MicrochipRead(Horse horse)
            {
                return MicrochipRead(horse, false);
            }

            /// <summary>
            /// If the stack empties before Parent reaches the top, the loop still ends and the read
            /// runs. That read searches this tab's rows and pushes a new work entry page.
            /// </summary>
            async void PopToParentThenRead(Horse horse)
            {
                // Ensure we're on our parent page
                while (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last() != Parent) {
                    await Navigation.PopAsync();
                }
                MicrochipRead(horse, false);
            }

            public bool MicrochipRead(Horse horse, bool popChildrenIfFound)
            {
                // Pages pushed on top are popped one at a time and each pop is waited for, until
                // the tabbed parent is on top; the read then runs there and counts as handled.
                if (popChildrenIfFound) {
                    // Before the first fill there is nothing to search, so the read is not
                    // handled.
                    if (TableView.Root == null) return false;
                    PopToParentThenRead(horse);
                    return true;
                }

                if (TableView.Root == null) return false;

                // Linear search in which the first row with a matching horse ID wins. Only rows
                // kept by this tab's mode are searched, so a horse filtered out of this tab gets
                // the message below.
                foreach (TableSection section in TableView.Root) {
                    foreach (VettingCell cell in section) {
                        VettingCellAdapter context = (VettingCellAdapter) cell.BindingContext;
                        if (context.Runner.Horse.HorseID == horse.HorseID) {
                            Navigation.PushAsync(WorkEntryPageForRunner(context.Runner));
                            return true;
                        }
                    }
                }

                // The read still counts as handled after the message, so true is returned.
                MessageBox.Show("Horse '" + horse.Name + "' not in the list.");
                return true;
            }

            // VettingCellAdapter

            sealed class VettingCellAdapter
            {
                /// <summary>
                /// Lets the toggle methods refresh or rebuild the tab that owns the row.
                /// </summary>
                public MeetingEntriesDetailPage Page { get; }

                public RaceRunner Runner { get; }

                public VetCheck VetCheck { get; }

                /// <summary>
                /// Text and Detail are settable so BuildTableRoot can append flag lines after
                /// construction.
                /// </summary>
                public string Text { get; set; }
                public Color TextColor { get; set; }

                public string Detail { get; set; }
                public Color DetailColor { get; set; }

                /// <summary>
                /// Same first-letter rule as the grouping key, but applied to Text, which can
                /// include the tab number suffix.
                /// </summary>
                public string Heading {
                    get {
                        if (!string.IsNullOrEmpty(Text)) return char.ToUpper(Text[0]).ToString();
                        return "-";
                    }
                }

                /// <summary>
                /// Read live on every call, so a rebind shows the toggle's current value.
                /// </summary>
                public bool FitToRace   => VetCheck.FitToRaceToggle.Value;

                public bool UnfitToRace => VetCheck.UnfitToRaceToggle.Value;

                public VettingCellAdapter(MeetingEntriesDetailPage page, RaceRunner runner, VetCheck vetCheck)
                {
                    Page     = page;
                    Runner   = runner;
                    VetCheck = vetCheck;

                    // A TabNumber of 0 shows the name alone; 5 gives "Name (#5)".
                    Text = Runner.Nomination.TabNumber == 0
                        ? Runner.Horse.Name
                        : $"{Runner.Horse.Name} (#{Runner.Nomination.TabNumber})";

                    // Example: race 3 with group type "G1" gives "Race 3(G1)"; an empty group type
                    // gives "Race 3".
                    Detail = $"Race {Runner.Race.RaceNumber}" + (string.IsNullOrEmpty(Runner.Race.GroupType) ? "" : "(" + Runner.Race.GroupType + ")");

                    TextColor   = Color.Black;
                    DetailColor = UIConstants.SlateGrayForms;
                }

                /// <summary>
                /// When fit is off and unfit is on, the user is asked to confirm first, and Yes
                /// tries to clear unfit. A message is shown if an approved procedure blocks the
                /// change. The fit toggle is then flipped and the tab's rows are refreshed in
                /// place.
                /// </summary>
                public async void ToggleFitToRace()
                {
                    if (!VetCheck.FitToRaceToggle.Value && VetCheck.UnfitToRaceToggle.Value) {
                        var dialog = new PopUpDialog {
                            Text = "This will remove all 'Unfit' procedures. Are you sure you want to proceed?"
                        };
                        var yesButton = dialog.Buttons.Add(
                            "Yes",
                            () => { if (!VetCheck.UnfitToRaceToggle.TrySetValue(false)) MessageBox.Show("Unable to toggle: procedure has been approved."); }
                        );
                        dialog.DefaultButton.Text = "No";

                        // ShowDialogAsync returns the pressed button; anything other than Yes,
                        // including the default No, leaves both toggles as they were.
                        if (await dialog.ShowDialogAsync() != yesButton) return;
                    }

                    // TrySetValue returns false for an approved procedure. SoftUpdate only
                    // refreshes rows, so a row that no longer fits the tab's mode stays until the
                    // next FillTable.
                    if (!VetCheck.FitToRaceToggle.TrySetValue(!VetCheck.FitToRaceToggle.Value)) MessageBox.Show("Unable to toggle: procedure has been approved.");
                    Page.SoftUpdate();
                }

                /// <summary>
                /// Does not set the unfit toggle directly: it opens the work entry page, then
                /// rebuilds the table once the push has finished and one yield has passed.
                /// </summary>
                public async void ToggleUnfitToRace()
                {
                    await Page.ShowNavigationDialogAsync(Runner);
                    await Task.Yield();
                    Page.FillTable();
                }
            }

            sealed class VettingCell : AccessoryViewCell
            {
                /// <summary>
                /// The button states follow the two bindable properties below, not the adapter
                /// directly.
                /// </summary>
                readonly OnOffButton UnfitButton;
                readonly OnOffButton FitButton;

                /// <summary>
                /// The change callback pushes each new value onto the matching button's On
                /// property; the default is false.
                /// </summary>
                public static readonly BindableProperty FitButtonOnProperty = BindablePropertyX.Create(
                    (VettingCell c) => c.FitButtonOn, false,
                    BindingMode.TwoWay, null,
                    (bindable, oldValue, newValue) => ((VettingCell)bindable).FitButton.On = (bool) newValue
                );

                public static readonly BindableProperty UnfitButtonOnProperty = BindablePropertyX.Create(
                    (VettingCell c) => c.UnfitButtonOn, false,
                    BindingMode.TwoWay, null,
                    (bindable, oldValue, newValue) => ((VettingCell)bindable).UnfitButton.On = (bool) newValue
                );

                public bool FitButtonOn {
                    get => (bool) GetValue(FitButtonOnProperty);
                    set => SetValue(FitButtonOnProperty, value);
                }

                public bool UnfitButtonOn {
                    get => (bool) GetValue(UnfitButtonOnProperty);
                    set => SetValue(UnfitButtonOnProperty, value);
                }

                public VettingCell()
                {
                    UnfitButton = new OnOffButton(false) {
                        Text = "Unfit",
                        OnColor = Color.Red
                    };

                    FitButton = new OnOffButton(false) {
                        Text = "Fit",
                        OnColor = Color.Green
                    };

                    // ToggleUnfitToRace and ToggleFitToRace are async void, so RebindToContext
                    // runs as soon as they reach their first await. Any later state is shown by
                    // their own refresh.
                    UnfitButton.Clicked += (s, e) => {
                        VettingCellAdapter context = (VettingCellAdapter) BindingContext;
                        if (context != null) {
                            context.ToggleUnfitToRace();
                            RebindToContext();
                        }
                    };

                    FitButton.Clicked += (s, e) => {
                        VettingCellAdapter context = (VettingCellAdapter) BindingContext;
                        if (context != null) {
                            context.ToggleFitToRace();
                            RebindToContext();
                        }
                    };

                    AccessoryView = new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            UnfitButton,
                            FitButton
                        }
                    };
                }

                /// <summary>
                /// A new or cleared context is copied into the cell at once.
                /// </summary>
                protected override void OnBindingContextChanged()
                {
                    base.OnBindingContextChanged();
                    RebindToContext();
                }

                /// <summary>
                /// All six values are copied from the adapter; a null context resets the cell to
                /// blank text, default colours and both buttons off.
                /// </summary>
                public void RebindToContext()
                {
                    VettingCellAdapter context = (VettingCellAdapter) BindingContext;
                    if (context != null) {
                        Text        = context.Text;
                        TextColor   = context.TextColor;
                        Detail      = context.Detail;
                        DetailColor = context.DetailColor;
                        FitButtonOn = context.FitToRace;
                        UnfitButtonOn = context.UnfitToRace;
                    } else {
                        Text        = "";
                        TextColor   = Color.Default;
                        Detail      = "";
                        DetailColor = Color.Default;
                        FitButtonOn = false;
                        UnfitButtonOn = false;
                    }
                }

                // OnOffButton

                sealed class OnOffButton : Button
                {
                    /// <summary>
                    /// Backing field read through GetValueOrDefault, so an unset value reads as
                    /// off.
                    /// </summary>
                    bool? _on;

                    public bool On {
                        get => _on.GetValueOrDefault();
                        set {
                            // The button is repainted only when the value actually changes.
                            if (!_on.HasValue || value != _on.GetValueOrDefault()) {
                                _on = value;
                                UpdateBgColor();
                            }
                        }
                    }

                    Color _onColor;

                    /// <summary>
                    /// Changing the colour always repaints, so a new OnColor shows at once while
                    /// the button is on.
                    /// </summary>
                    public Color OnColor {
                        get => _onColor;
                        set {
                            _onColor = value;
                            UpdateBgColor();
                        }
                    }

                    // Ctor

                    public OnOffButton(bool initialState)
                    {
                        // The constructor sets both fields and then paints once; the Fit and Unfit
                        // initializers replace OnColor afterwards.
                        _on       = initialState;
                        _onColor  = UIConstants.TalrotoBlueForms;

                        UpdateBgColor();
                    }

                    // Methods

                    void UpdateBgColor()
                    {
                        // BatchBegin and BatchCommit group the background and text colour changes
                        // into one update; the finally block commits even if a setter throws.
                        BatchBegin();
                        try {
                            // On fills the button with OnColor and white text, for example red for
                            // Unfit. Off uses a transparent background with blue text.
                            if (On) {
                                BackgroundColor = OnColor;
                                TextColor = Color.White;
                            } else {
                                BackgroundColor = Color.Transparent;
                                TextColor = UIConstants.TalrotoBlueForms;
                            }
                        } finally {
                            BatchCommit();
                        }
                    }
                }
            }
        }
    }
}
