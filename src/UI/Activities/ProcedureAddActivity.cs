/*
 * Drives a form for recording a pending procedure against horses or clients, and saves it. Start
 * packs the launch options into StartArgs. OnCreate then seeds the instance fields from an
 * existing pending record (edit or copy), from a preset horse or client, or from blank defaults,
 * and BuildTable renders every section from those fields. Each picker or prompt writes back into
 * the fields and either refreshes its own cell in place or calls BuildTable again to rebuild the
 * whole list. Saving validates the fields, then either updates the one existing record and closes,
 * or clones a template record once per selected horse and client and inserts them in turn with a
 * retry prompt. Business, practitioner, property and carer choices are kept in App.Settings rather
 * than in fields, so they carry over between uses of the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeTro.UI.Forms;
using AldeTro.UI.Forms.Pages;
using AldeTro.UI.ListTemplate;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talroto;
using AldeTro.Models.Breeding;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// Locked to portrait. The form state lives only in the instance fields below and is not
    /// written to the saved-instance bundle by this class.
    /// </summary>
    [Activity(Label = "Add Procedure", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProcedureAddActivity : AldeTroListActivity, IMicrochipResponder
    {
        /// <summary>
        /// Request-code constants grouped under one name.
        /// </summary>
        private static class Req
        {
            public const int SelectHorse = 0;
            public const int SelectPerson = 0;
            public const int SelectProcedure = 1;
        }

        /// <summary>
        /// Shared launcher. Start passes a StartArgs object through it, and OnCreate takes it back
        /// with ConsumeArg on the incoming Intent, so every launch of this screen is expected to go
        /// through Start.
        /// </summary>
        private static readonly ActivityStarter<ProcedureAddActivity, StartArgs> Starter =
            new ActivityStarter<ProcedureAddActivity, StartArgs>();

        /// <summary>
        /// Set once in OnCreate. It is read again later only by the procedure picker, for
        /// UnfitToRaceOnly.
        /// </summary>
        StartArgs Args;

        /// <summary>
        /// True only when an existing pending record is opened for editing, not for copying. It
        /// disables the horse, client and procedure pickers, makes MicrochipRead ignore scans, and
        /// adds the read-only "Original ..." rows to the Misc section.
        /// </summary>
        bool __lockHorseAndProcedure;

        /// <summary>
        /// Zero means saving inserts new records; non-zero means saving updates the record with
        /// this ID. A copy keeps it at zero, so the copy is saved as new records.
        /// </summary>
        int    _procedurePendingID;
        /// <summary>
        /// Selected horse and client IDs. Either array can still be null, for example the
        /// horse-only start never assigns _personIDs, so readers use ?. and ?? 0 to treat null as
        /// empty. The pickers and microchip scans keep the two lists exclusive by clearing one when
        /// the other is set.
        /// </summary>
        int[]  _horseIDs;
        int[]  _personIDs;
        /// <summary>
        /// Date portion only on new entries. The clearance date shown under the FenteNo provider is
        /// derived from this value plus _daysFrom.
        /// </summary>
        DateTime _procedureDate;
        int    _nominationID;
        int    _procedureID;
        decimal _qty;
        /// <summary>
        /// Holds the worksheet message, or the clearance reason when the service provider is
        /// FenteNo.
        /// </summary>
        string _worksheet;
        /// <summary>
        /// Day offsets copied to DaysFrom and DaysTo. Under FenteNo, _daysFrom is the number of
        /// days until clearance, and _daysTo may stay zero.
        /// </summary>
        int _daysFrom;
        int _daysTo;
        decimal _weight;
        /// <summary>
        /// Movement details, used only when the procedure is an arrival, departure or movement.
        /// _movementPropertyID is a PersonID chosen from people holding the Property role, and it
        /// is saved as Location only for those procedures.
        /// </summary>
        int _movementStatusID;
        int _movementPropertyID;
        int _movementPaddockID;
        string _movementReason;
        decimal _dispensingFee;
        string _comments;
        /// <summary>
        /// DateTime.MinValue stands for "no time entered"; SaveProcedure stores that case as a null
        /// ProcedureWhen.
        /// </summary>
        DateTime _when;

        /// <summary>
        /// Opens the screen on top of AldeTroApplication.TopLevelActivity. OnCreate gives
        /// precedence to procedurePendingID, then horseID, then personID; when all are zero the
        /// form opens blank. copy has an effect only together with procedurePendingID, and
        /// nominationID is used only when the loaded record has none.
        /// </summary>
        public static void Start(
            int  procedurePendingID = 0,
            int  horseID            = 0,
            int  personID           = 0,
            bool copy               = false,
            int  nominationID       = 0,
            bool unfitToRaceOnly    = false)
        {
            var args = new StartArgs
            {
                ProcedurePendingID = procedurePendingID,
                HorseID            = horseID,
                PersonID           = personID,
                Copy               = copy,
                NominationID       = nominationID,
                UnfitToRaceOnly    = unfitToRaceOnly
            };
            Starter.StartActivity(AldeTroApplication.TopLevelActivity, args);
        }
        
        /// <summary>
        /// Seeds the form fields from the launch arguments, then renders the form once. Each branch
        /// starts with ResetProcedure so the procedure fields hold defaults before anything is
        /// copied in.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ListActivity);

            // Must run before the branches, which all read Args.
            Args = Starter.ConsumeArg(Intent);

            if (Args.ProcedurePendingID != 0)
            {
                // Used for:
                // - Copying a pending procedure
                // - Updating a pending procedure
 
                ResetProcedure();

                // A missing record stops creation with an exception rather than opening an empty
                // edit form.
                var pp = App.Data.TalrotoSql.ProceduresPending.Find(Args.ProcedurePendingID);
                if (pp == null)
                    throw new Exception("ProcedurePending not found");
                // For a copy the ID is not kept, so _procedurePendingID stays 0 and SaveProcedure
                // inserts instead of updating.
                if (!Args.Copy)
                    _procedurePendingID = Args.ProcedurePendingID;
                // The horse takes precedence: a record carrying both a HorseID and a PersonID is
                // loaded as a horse record. Both arrays are assigned here, so an edit always
                // starts with non-null selections.
                if (pp.HorseID != 0)
                {
                    _horseIDs = new[] { pp.HorseID };
                    _personIDs = new int[0];
                }
                else if (pp.PersonID != 0)
                {
                    _personIDs = new[] { pp.PersonID };
                    _horseIDs = new int[0];
                }
                else
                    throw new InvalidOperationException("Neither HorseID nor PersonID supplied.");
                // Copies every stored field back into the form, so saving an edit rewrites the
                // same values unless the user changes them.
                _procedureDate  = pp.ProcedureDate;
                _comments       = pp.Comments;
                _nominationID   = pp.NominationID;
                _procedureID    = pp.ProcedureID;
                _qty            = pp.Qty;
                _worksheet      = pp.WorksheetMessage;
                _daysFrom       = pp.DaysFrom;
                _daysTo         = pp.DaysTo;
                _weight         = pp.Weight;
                _movementStatusID = pp.StatusID;
                _movementPropertyID = pp.Location;
                _movementPaddockID   = pp.PaddockID;
                _movementReason      = pp.Reason;
                _dispensingFee       = pp.DispensingFee;
                // A stored null time maps to the MinValue sentinel, which the time cell shows as
                // 00:00.
                _when                = pp.ProcedureWhen ?? DateTime.MinValue;

                // Copies stay editable, so the user can move the copied procedure to another horse
                // or client or change the procedure.
                __lockHorseAndProcedure = !Args.Copy;
            }
            else if (Args.HorseID != 0)
            {
                // Used for:
                // - Adding a procedure to a consignment/individual horse

                ResetProcedure();

                // Only _horseIDs is assigned in this branch; _personIDs stays null, which the rest
                // of the class treats as no clients.
                _horseIDs = new[] { Args.HorseID };
                _procedureDate = DateTime.Now.Date;
            }
            else if (Args.PersonID != 0)
            {
                // Used for:
                // - Adding a procedure to a person

                ResetProcedure();

                _personIDs = new[] { Args.PersonID };
                _procedureDate = DateTime.Now.Date;
            }
            else
            {
                // ResetProcedure leaves the selection arrays and the date untouched, so this
                // branch sets them explicitly to an empty selection dated today.
                ResetProcedure();
                _horseIDs = new int[0];
                _personIDs = new int[0];
                _procedureDate = DateTime.Now.Date;
            }

            // A nomination loaded from an existing record wins; the launch argument fills in only
            // when the record had none (or no record was loaded).
            if (_nominationID == 0)
                _nominationID = Args.NominationID;

            BuildTable();
        }
        
        /// <summary>
        /// Called for each microchip scan while the screen is registered. Unless the form is
        /// locked, the scanned horse replaces any selection and clients are cleared. The method
        /// returns true whether or not the scan was applied.
        /// </summary>
        public bool MicrochipRead(Horse horse)
        {
            if (!__lockHorseAndProcedure)
            {
                _horseIDs = new[] { horse.HorseID };
                _personIDs = Array.Empty<int>();
                BuildTable();
            }
            return true;
        }

        /// <summary>
        /// Registration is tied to the visible lifetime: OnStart registers and OnStop removes it,
        /// so scans only reach this screen while it is on view.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            MicrochipResponders.Register(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            MicrochipResponders.Deregister(this);
        }

        /// <summary>
        /// Restores the procedure-specific fields to defaults, with Qty set to 1 and every other
        /// number at 0. It does not touch the selection, the date, the nomination or
        /// _procedurePendingID, which is why callers set those themselves.
        /// </summary>
        void ResetProcedure()
        {
            _procedureID = 0;
            _daysFrom = 0;
            _daysTo = 0;
            _worksheet = string.Empty;
            _qty = 1.0M;
            _weight = 0;
            _movementStatusID = 0;
            _movementPropertyID = 0;
            _movementPaddockID = 0;
            _movementReason = string.Empty;
            _dispensingFee = 0;
            _comments = string.Empty;
            _when = DateTime.MinValue;
        }

        /// <summary>
        /// Rebuilds the whole list from the current field values and settings, querying the
        /// database again on every call. Changes that affect which sections appear, or that need a
        /// name looked up, call this method again; plain text and number edits update their own
        /// cell and call NotifyDataSetChanged instead. Some settings can also be written as a side
        /// effect, since stale business, practitioner, property and carer IDs are reset here.
        /// </summary>
        void BuildTable()
        {
            var root = new TableRoot();

            // Date selection
            var dateSection = new TableSection("Date");
            // ToShortDateString uses the current culture's short date format.
            var dateSelectItem = new TextCell("Date", _procedureDate.ToShortDateString());
            // The picker opens on the current _procedureDate. On confirmation it updates the field
            // and the cell in place, without rebuilding the table.
            dateSelectItem.Tapped += delegate
            {
                // Date selection
                var dp = new DatePickerDialog(
                    this,
                    (s, e) => {
                        dateSelectItem.Value = e.Date.ToShortDateString();
                        _procedureDate = e.Date;
                        root.NotifyDataSetChanged();
                    },
                    _procedureDate.Year, _procedureDate.Month - 1, _procedureDate.Day);
                dp.Show();
            };
            dateSection.Add(dateSelectItem);
            root.Add(dateSection);

            // Horse selection
            var horseSection = new TableSection("Horse");
            // The cell's caption doubles as the selection summary: it shows "Select" until
            // something is chosen.
            var horseSelectItem = new TextCell("Select", null);
            if (!__lockHorseAndProcedure)
                horseSelectItem.Tapped += SelectHorses;
            else
                horseSelectItem.Enabled = false;

            // The count decides the caption. With 0 horses it stays "Select"; with 1 it shows the
            // horse name, plus a breeding description for brood mares when stud tables are needed;
            // with 3 it reads "3 selected".
            switch (_horseIDs?.Length ?? 0)
            {
                case 0:
                    break;
                case 1:
                {
                    // A selected ID with no matching horse throws, so a horse deleted from the
                    // data while selected stops the rebuild.
                    var horse = App.Data.TalrotoSql.Horses.SingleOrDefault(h => h.HorseID == _horseIDs[0]);
                    if (horse == null)
                        throw new Exception("Horse not found");
                    horseSelectItem.Caption = horse.Name;
                    // Both spellings of the brood mare type are accepted, and the comparison
                    // ignores case.
                    if (App.Data.Config.NeedsStudTables() &&
                        (string.Equals(horse.TypeOfHorse, "Brood Mare", StringComparison.InvariantCultureIgnoreCase) || 
                        string.Equals(horse.TypeOfHorse, "Broodmare", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        horseSelectItem.Value = HorseBreedingInfo.GetBreedingDescription(horse, App.Data.TalrotoSql, true);
                    }
                    break;
                }
                default:
                    horseSelectItem.Caption = string.Format("{0} selected", _horseIDs?.Length);
                    break;
            }
            horseSection.Add(horseSelectItem);
            root.Add(horseSection);

            // Person
            var personSection = new TableSection("Client");
            var personSelectItem = new TextCell("Select", null);
            if (!__lockHorseAndProcedure)
                personSelectItem.Tapped += SelectPerson;
            else
                personSelectItem.Enabled = false;

            // Same count-based caption rule as for horses, using the person's DisplayName.
            switch (_personIDs?.Length ?? 0)
            {
                case 0:
                    break;
                
                case 1:
                {
                    var person = App.Data.TalrotoSql.People.SingleOrDefault(h => h.PersonID == _personIDs[0]);
                    if (person == null)
                        throw new Exception("Person not found");
                    personSelectItem.Caption = person.DisplayName;
                    break;
                }
                default:
                    personSelectItem.Caption = string.Format("{0} selected", _personIDs?.Length);
                    break;
            }
            // The client cell is built either way, but it is shown only when procedures for
            // clients are enabled. Without it the user has no way to pick clients here, although
            // one preset by Start or by an edited record still takes part in the save.
            if (App.Config.ProceduresToClientsEnabled)
            {
                personSection.Add(personSelectItem);
                root.Add(personSection);
            }

            // Procedure
            var procedureSection = new TableSection("Procedure");
            var procedureItem = new TextCell("Select", null);
            if (!__lockHorseAndProcedure)
                procedureItem.Tapped += () =>
                {
                    // UnfitToRaceOnly launches a restricted procedure list in place of the general
                    // one.
                    if (Args.UnfitToRaceOnly)
                    {
                        var spp = new SelectUnfitToRaceProcedurePage();
                        spp.ProcedureSelected += p =>
                        {
                            // Closes AldeTroApplication.TopLevelActivity before applying the
                            // choice, so the picker screen is expected to be the top-level
                            // activity when ProcedureSelected fires. The same pattern is used for
                            // all three pickers.
                            AldeTroApplication.TopLevelActivity.Finish();
                            OnProcedureSelected(p);
                        };
                        spp.StartActivityWithNavigation();
                    }
                    else
                    {
                        // Collects the distinct procedure types the type page supports. When there
                        // is only one, the type step is skipped and the procedure list for that
                        // type opens directly.
                        var procedurePageProcedureTypes = SelectProcedureTypePage.SupportedProcedures
                            .Select(p => p.ProcedureTypeID)
                            .Distinct()
                            .ToArray();

                        if (procedurePageProcedureTypes.Length == 1)
                        {
                            var spp = new SelectProcedurePage(procedurePageProcedureTypes[0]);
                            spp.ProcedureSelected += p =>
                            {
                                AldeTroApplication.TopLevelActivity.Finish();
                                OnProcedureSelected(p);
                            };
                            spp.StartActivityWithNavigation();
                        }
                        else
                        {
                            var sptp = new SelectProcedureTypePage();
                            sptp.ProcedureSelected += p =>
                            {
                                AldeTroApplication.TopLevelActivity.Finish();
                                OnProcedureSelected(p);
                            };
                            sptp.StartActivityWithNavigation();
                        }
                    }
                };
            else
                procedureItem.Enabled = false;
            // The selected procedure's flags decide what the Detail section holds: movement
            // fields, weight, time served, or quantity.
            Procedure procedure = null;
            if (_procedureID != 0)
            {
                // An ID that no longer matches a procedure throws rather than showing the form
                // with an empty procedure.
                procedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == _procedureID);
                if (procedure == null)
                    throw new Exception("Procedure not found.");
                procedureItem.Caption = procedure.Description;
            }
            procedureSection.Add(procedureItem);
            root.Add(procedureSection);

            // Procedure detail
            var detailSection = new TableSection("Detail");

            // Movement?
            if (procedure != null && (procedure.IsArrival || procedure.IsDeparture || procedure.IsMovement))
            {
                // Movement Status
                if (procedure.IsArrival || procedure.IsMovement)
                {
                    // Arrivals and movements get Status and Paddock cells; departures show only
                    // Property and Reason.
                    var currentStatus = App.Data.TalrotoSql.LocationStatuses.SingleOrDefault(s => s.StatusID == _movementStatusID);
                    var detailStatusItem = new TextCell (null as string) { Caption = "Status" };
                    if (currentStatus != null)
                        detailStatusItem.Value = currentStatus.Description;
                    detailStatusItem.Tapped += delegate
                    {
                        var itemCollection = App.Data.TalrotoSql.LocationStatuses
                            .OrderBy(s => s.Description)
                            .Select(s => new UIUtil.DialogItem(s.StatusID, s.Description))
                            .ToList();
                        // The dialog includes a "None" entry. Every choice rebuilds the whole
                        // table, so that the new status description is looked up again.
                        UIUtil.SelectDialog(this, itemCollection, _movementStatusID, "Select status", "None", (id, value) =>
                        {
                            _movementStatusID = id;
                            BuildTable();
                        });
                    };
                    detailSection.Add(detailStatusItem);
                }

                // Movement Property of Location
                var currentProperty = App.Data.TalrotoSql.People.SingleOrDefault(l => l.PersonID == _movementPropertyID);
                // This Property cell writes _movementPropertyID, not App.Settings.PropertyID. The
                // Misc Property row is left out for movement procedures, so only this value is
                // used for them.
                var detailProperty = new TextCell(null as string) { Caption = "Property" };
                if (currentProperty != null)
                    detailProperty.Value = currentProperty.DisplayName;
                detailProperty.Tapped += delegate
                {
                    // The role is found by its description "Property", compared without regard to
                    // case. Its RoleID limits the dialog to people holding that role.
                    var role = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Property", StringComparison.InvariantCultureIgnoreCase));
                    UIUtil.PersonSelectDialog(this, role.RoleID, "Select property", _movementPropertyID, (id, value) =>
                    {
                        _movementPropertyID = id;
                        BuildTable();
                    });
                };
                detailSection.Add(detailProperty);

                // Movement Paddock
                if (procedure.IsArrival || procedure.IsMovement)
                {
                    var currentPaddock = App.Data.TalrotoSql.Paddocks.SingleOrDefault(p => p.PaddockID == _movementPaddockID);
                    var detailPaddock = new TextCell(null as string) { Caption = "Paddock" };
                    if (currentPaddock != null)
                        detailPaddock.Value = currentPaddock.PaddockName;
                    detailPaddock.Tapped += delegate
                    {
                        // Lists only paddocks that have not expired. Once a property is chosen,
                        // the list is also narrowed to that property's paddocks (LocationID equal
                        // to the property's PersonID); with no property, every paddock is listed.
                        var itemCollection = App.Data.TalrotoSql.Paddocks
                            .Where(p => !p.Expired && (_movementPropertyID == 0 || p.LocationID == _movementPropertyID))
                            .OrderBy(p => p.PaddockName)
                            .Select(p => new UIUtil.DialogItem(p.PaddockID, p.PaddockName))
                            .ToList();
                        UIUtil.SelectDialog(this, itemCollection, _movementPaddockID, "Select paddock", "None", (id, value) =>
                        {
                            _movementPaddockID = id;
                            // Picking a paddock before any property fills the property in from the
                            // paddock. For example, with property 0 and a paddock at LocationID
                            // 42, _movementPropertyID becomes 42.
                            if (_movementPropertyID == 0)
                            {
                                var paddock = App.Data.TalrotoSql.Paddocks.FirstOrDefault(p => p.PaddockID == _movementPaddockID);
                                if (paddock != null)
                                    _movementPropertyID = paddock.LocationID;
                            }
                            BuildTable();
                        });
                    };
                    detailSection.Add(detailPaddock);
                }

                // Movement Reason
                var detailReasonItem = new TextCell(null as string)
                {
                    Caption = "Reason",
                    Value = _movementReason
                };
                detailReasonItem.Tapped += delegate
                {
                    // The reason is plain text, so it updates its cell in place without a rebuild.
                    UIUtil.PromptMessageText(this, "Reason", _movementReason, new Action<string>(value =>
                    {
                        _movementReason = value;
                        detailReasonItem.Value = value;
                        root.NotifyDataSetChanged();
                    }));
                };
                detailSection.Add(detailReasonItem);
            }
            // Weight?
            else if (procedure != null && procedure.IsWeight)
            {
                // The "#.#" format drops trailing zeros and shows zero as an empty string; 72.46
                // displays as "72.5".
                var weightItem = new TextCell("Weight", _weight.ToString("#.#"));
                weightItem.Tapped += delegate
                {
                    PromptNumericValue(
                        "Weight",
                        _weight,
                        false,
                        weight =>
                        {
                            Console.WriteLine("Weight value changed: {0}.", weight);
                            _weight = weight;
                            weightItem.Value = weight.ToString("#.#");
                            root.NotifyDataSetChanged();
                        });
                };
                detailSection.Add(weightItem);
            }
            else if (procedure != null && procedure.IsMareServed)
            {
                // Shows only hours and minutes in 24-hour form; the MinValue sentinel appears as
                // 00:00.
                var whenItem = new TextCell("Time Served", _when.ToString("HH:mm"));
                whenItem.Tapped += delegate
                {
                    // PromptTimeValue returns today's date at the chosen time, so _when is no
                    // longer the MinValue sentinel and will be saved.
                    PromptTimeValue(whenItem.Caption, _when, new Action<DateTime>(when =>
                    {
                        _when = when;

                        whenItem.Value = _when.ToString("HH:mm");
                        root.NotifyDataSetChanged();
                    }));
                };
                detailSection.Add(whenItem);
            }
            // Defaults
            else
            {
                // The default detail for any procedure that is neither a movement, a weight nor a
                // mare service.
                var detailQtyItem = new TextCell(null as string)
                {
                    Caption = "Qty",
                    Value = _qty.ToString("#.#")
                };
                detailQtyItem.Tapped += delegate
                {
                    PromptNumericValue("Qty", _qty, false, new Action<decimal>(value =>
                    {
                        _qty = value;
                        detailQtyItem.Value = value.ToString();
                        root.NotifyDataSetChanged();
                    }));

                };
                detailSection.Add(detailQtyItem);
            }
            // Always add comments
            var detailCommentsItem = new TextCell(null as string) { Caption = "Comments", Value = _comments };
            // Comments are present for every procedure type. The worksheet prompt and the copy
            // checkbox below also write to this cell through the detailCommentsItem reference.
            detailCommentsItem.Tapped += delegate
            {
                UIUtil.PromptMessageText(this, "Comments", _comments, new Action<string>(value =>
                {
                    _comments = value;
                    detailCommentsItem.Value = value;
                    root.NotifyDataSetChanged();
                }));
            };
            detailSection.Add(detailCommentsItem);

            root.Add(detailSection);

            // Under the FenteNo provider only vet list, bleeder list and lame procedures get a
            // Clearance section, and no Worksheet section is added for any procedure. Every other
            // provider always gets the Worksheet section.
            if (App.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
            {
                if (procedure != null && (procedure.IsVetList || procedure.IsBleederList || procedure.IsLame))
                {
                    var clearanceSection = new TableSection("Clearance");
                    // The clearance reason is stored in _worksheet, the same field other providers
                    // use for the worksheet message.
                    var reason = new TextCell(
                        caption: null as string,
                        value: _worksheet)
                    {
                        Caption = "Reason"
                    };
                    reason.Tapped += delegate
                    {
                        UIUtil.PromptMessageText(this, reason.Caption, _worksheet,
                            new Action<string>(value =>
                        {
                            _worksheet = value;
                            reason.Value = _worksheet;
                            root.NotifyDataSetChanged();
                        }));
                    };
                    clearanceSection.Add(reason);
                    var dateCleared = new TextCell(null as string)
                    {
                        Caption = "Date Cleared",
                        Value = _procedureDate.AddDays(_daysFrom).ToShortDateString()
                    };
                    dateCleared.Tapped += delegate
                    {
                        var indeterminateDate = _procedureDate.AddDays(_daysFrom);
                        var dialog = new DatePickerDialog(
                            this,
                            (s, e) =>
                            {
                                // The chosen date is converted back into a day offset. From 10
                                // March, picking 24 March stores 14; picking an earlier date gives
                                // a negative value, which ValidateForm rejects.
                                _daysFrom = (int)(e.Date.Subtract(_procedureDate)).TotalDays;
                                BuildTable();
                            },
                            indeterminateDate.Year, indeterminateDate.Month - 1, indeterminateDate.Day);
                        dialog.Show();
                    };
                    clearanceSection.Add(dateCleared);
                    root.Add(clearanceSection);
                }
            }
            else
            {
                // For providers other than FenteNo, the message and both day offsets are editable
                // directly.
                var worksheetSection = new TableSection("Worksheet");
                var worksheetMessageItem = new TextCell(
                    caption: null as string,
                    value: _worksheet)
                {
                    Caption = "Message"
                };
                worksheetMessageItem.Tapped += delegate
                {
                    UIUtil.PromptMessageText(this, "Worksheet", _worksheet,
                        new Action<string>(value =>
                    {
                        _worksheet = value;
                        worksheetMessageItem.Value = _worksheet;
                        // When the copy setting is on, each edit of the worksheet message also
                        // replaces the comments, in the field and on screen.
                        if (App.Settings.CopyWorksheetMessageToComments)
                        {
                            _comments = value;
                            detailCommentsItem.Value = value;
                        }
                        root.NotifyDataSetChanged();
                    }));
                };
                worksheetSection.Add(worksheetMessageItem);
                var worksheetDaysFrom = new TextCell(
                    caption: null as string,
                    value: _daysFrom.ToString())
                {
                    Caption = "Days From"
                };
                worksheetDaysFrom.Tapped += delegate
                {
                    PromptNumericValue("Days From", _daysFrom, false, new Action<decimal>(value =>
                    {
                        // The prompt returns a decimal, and the cast drops any fraction, so 2.7
                        // becomes 2.
                        _daysFrom = (int) value;
                        worksheetDaysFrom.Value = _daysFrom.ToString();
                        root.NotifyDataSetChanged();
                    }));
                };
                worksheetSection.Add(worksheetDaysFrom);
                var worksheetDaysTo = new TextCell(
                    caption: null as string,
                    value: _daysTo.ToString())
                {
                    Caption = "Days To"
                };
                worksheetDaysTo.Tapped += delegate
                {
                    PromptNumericValue("Days To", _daysTo, false, new Action<decimal>(value =>
                    {
                        _daysTo = (int)value;
                        worksheetDaysTo.Value = _daysTo.ToString();
                        root.NotifyDataSetChanged();
                    }));
                };
                worksheetSection.Add(worksheetDaysTo);
                root.Add(worksheetSection);
            }

            // Looked up for the read-only "Original ..." rows. Those rows are built only when the
            // form is locked, which requires a non-zero _procedurePendingID.
            var procedurePending = App.Data.TalrotoSql.ProceduresPending.FirstOrDefault(pp => pp.ProcedurePendingID == _procedurePendingID);
            
            var miscSection = new TableSection("Misc");

            // Business
            var bizCollection = new List<Person>();
            // The business list holds each non-expired Parms entry whose PersonID matches a person
            // who has not expired either; the inner loop stops at the first matching person.
            foreach (var p in App.Data.TalrotoSql.Parms)
            {
                if (p.Expired)
                    continue;
                foreach (var pers in App.Data.TalrotoSql.People)
                {
                    if (pers.PersonID != p.PersonID) continue;
                    if (pers.Expired) break;
                    bizCollection.Add(pers);
                    break;
                }
            }
            // With no businesses, the stored choice is cleared, so the save writes ProviderID 0.
            // Otherwise a stored ID that is zero or no longer listed falls back to the first
            // business alphabetically.
            if (bizCollection.Count == 0)
                App.Settings.BusinessID = 0;
            else
            {
                bizCollection = bizCollection.OrderBy(p => p.DisplayName).ToList();
                var currentlySelectedBusinessID = App.Settings.BusinessID;
                if (currentlySelectedBusinessID == 0 ||
                    !bizCollection.Any(p => p.PersonID == currentlySelectedBusinessID))
                {
                    currentlySelectedBusinessID = bizCollection[0].PersonID;
                    App.Settings.BusinessID = currentlySelectedBusinessID;
                }
                // The cell is shown only when there is a real choice. With one business it is
                // still selected silently through App.Settings.BusinessID.
                if (bizCollection.Count > 1)
                {
                    var currentBiz = bizCollection.FirstOrDefault(p => p.PersonID == currentlySelectedBusinessID);
                    var businessItem = new TextCell(null as string) { Caption = "Business", Value = currentBiz.DisplayName };
                    businessItem.Tapped += delegate
                    {
                        // The callback only rebuilds. The new business is read back from
                        // App.Settings.BusinessID on the rebuild, so the dialog is expected to
                        // store the choice there.
                        UIUtil.BusinessSelectDialog(this, (a, _) => BuildTable());
                    };
                    miscSection.Add(businessItem);

                    if (__lockHorseAndProcedure)
                    {
                        var originalBusinessItem = new TextCell(null as string) { Caption = "Original business", Value = "None", Enabled = false };
                        if (procedurePending != null && procedurePending.ProviderID != 0)
                        {
                            // The original provider is looked up only among current businesses, so
                            // a provider that has since expired shows as "None".
                            Person person = bizCollection.SingleOrDefault(p => p.PersonID == procedurePending.ProviderID);
                            if (person != null)
                                originalBusinessItem.Value = person.DisplayName;
                        }
                        miscSection.Add(originalBusinessItem);
                    }
                }
            }          

            // Practitioner 
            if ((App.Data.TalrotoSql.Roles.Any(r => r.RoleDescription.Equals("Practitioner", StringComparison.InvariantCultureIgnoreCase))))
            {
                // Shown only when a Practitioner role exists; otherwise the stored practitioner is
                // cleared so it is not saved as PerformedByID.
                var practitionerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Practitioner", StringComparison.InvariantCultureIgnoreCase));
                var practitionerName = string.Empty;
                
                var practitionerItem = new TextCell(null as string) ;
                practitionerItem.Caption = "Practitioner";
                practitionerItem.Value = practitionerName;
                
                var practitionerID = App.Settings.PractitionerID;
                Person practitioner = null;
                // The stored practitioner is checked again on every build: the person must still
                // exist and still hold the Practitioner role, or else the setting is reset to 0
                // and the cell shows "None".
                if (practitionerID != 0)
                {
                    practitioner = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == practitionerID);
                    // check if it's still valid
                    if (practitioner == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == practitionerID && pr.RoleID == practitionerRole.RoleID).Any())
                    {
                        practitioner = null;
                        App.Settings.PractitionerID = 0;
                    }
                }

                practitionerItem.Value = practitioner == null ? "None" : practitioner.DisplayName; 
                practitionerItem.Tapped += delegate
                {
                    // The choice goes straight into App.Settings, so it carries over to later
                    // procedures and later uses of the screen.
                    UIUtil.PersonSelectDialog(this, practitionerRole.RoleID, "Practitioner", App.Settings.PractitionerID,
                        new UIUtil.ItemSelected(
                        (id, s) =>
                        {
                            App.Settings.PractitionerID = id;
                            BuildTable();
                        })
                    );
                };
                miscSection.Add(practitionerItem);

                if (__lockHorseAndProcedure)
                {
                    // The original practitioner comes from the record's PerformedByID, which is
                    // the field SaveProcedure writes the practitioner into.
                    var originalPractitionerItem = new TextCell(null as string) { Caption = "Original practitioner", Value = "None", Enabled = false };
                    if (procedurePending != null && procedurePending.PerformedByID != 0)
                    {
                        Person person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == procedurePending.PerformedByID);
                        if (person != null)
                            originalPractitionerItem.Value = person.DisplayName;
                    }
                    miscSection.Add(originalPractitionerItem);
                }
            }
            else
                App.Settings.PractitionerID = 0;

            // Property
            if (procedure == null || (!procedure.IsArrival && !procedure.IsDeparture && !procedure.IsMovement))
            {
                // Shown only for non-movement procedures, which save App.Settings.PropertyID as
                // their Location; movement procedures use the Property cell in the Detail section
                // instead.
                var propertyRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Property", StringComparison.InvariantCultureIgnoreCase));
                var propertyName = string.Empty;

                var propertyItem = new TextCell(null as string);
                propertyItem.Caption = "Property";
                propertyItem.Value = propertyName;

                Person property = null;
                var propertyID = App.Settings.PropertyID;
                // Same check as for the practitioner: a stored property that is missing or no
                // longer holds the Property role is reset to 0.
                if (propertyID != 0)
                {
                    property = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == propertyID);
                    // check if it's still valid
                    if (property == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == propertyID && pr.RoleID == propertyRole.RoleID).Any())
                    {
                        property = null;
                        App.Settings.PropertyID = 0;
                    }
                }

                propertyItem.Value = property == null ? "None" : property.DisplayName;
                
                propertyItem.Tapped += () =>
                {
                    UIUtil.PersonSelectDialog(this, propertyRole.RoleID, "Select Property", App.Settings.PropertyID,
                        new UIUtil.ItemSelected(
                        (id, s) =>
                        {
                            App.Settings.PropertyID = id;
                            BuildTable();
                        })
                    );
                };
                miscSection.Add(propertyItem);

                if (__lockHorseAndProcedure)
                {
                    var originalPropertyItem = new TextCell(null as string) {Caption = "Original property", Value = "None", Enabled = false};
                    // The original property is read from the record's Location field, which holds
                    // a property PersonID for either kind of procedure.
                    if (procedurePending != null && procedurePending.Location != 0)
                    {
                        Person person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == procedurePending.Location);
                        if (person != null)
                            originalPropertyItem.Value = person.DisplayName;
                    }
                    miscSection.Add(originalPropertyItem);
                }
            }

            // Carer
            if (App.Data.TalrotoSql.Roles.Any(r => r.RoleDescription.Equals("Carer", StringComparison.OrdinalIgnoreCase)) &&
                App.Config.ServiceProviderID != (int)ServiceProviderType.FenteNo)
            {
                // The carer row appears only when a Carer role exists and the provider is not
                // FenteNo; otherwise CarerID is reset to 0, so the save writes TrainerID 0.
                var carerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Carer", StringComparison.InvariantCultureIgnoreCase));
                var carerName = string.Empty;

                var carerItem = new TextCell(null as string);
                carerItem.Caption = "Carer";
                carerItem.Value = carerName;

                Person carer = null;
                var carerID = App.Settings.CarerID;
                // The stored carer is checked again on every build; one who is missing or has lost
                // the role is reset to 0.
                if (carerID != 0)
                {
                    carer = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == carerID);
                    // check if it's still valid
                    if (carer == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == carerID && pr.RoleID == carerRole.RoleID).Any())
                    {
                        carer = null;
                        App.Settings.CarerID = 0;
                    }
                }

                carerItem.Value = carer == null ? "None" : carer.DisplayName;
                carerItem.Tapped += delegate
                {
                    UIUtil.PersonSelectDialog(this, carerRole.RoleID, "Carer", App.Settings.CarerID,
                        new UIUtil.ItemSelected(
                        (id, s) =>
                        {
                            App.Settings.CarerID = id;
                            BuildTable();
                        })
                    );
                };
                miscSection.Add(carerItem);

                if (__lockHorseAndProcedure)
                {
                    var originalCarerItem = new TextCell(null as string) { Caption = "Original carer", Value = "None", Enabled = false };
                    // The carer is saved into TrainerID, so the original carer is read back from
                    // that field.
                    if (procedurePending != null && procedurePending.TrainerID != 0)
                    {
                        Person person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == procedurePending.TrainerID);
                        if (person != null)
                            originalCarerItem.Value = person.DisplayName;
                    }
                    miscSection.Add(originalCarerItem);
                }
            }
            else
                App.Settings.CarerID = 0;

            // The checkbox mirrors the persisted CopyWorksheetMessageToComments setting, which
            // OnProcedureSelected and the worksheet prompt both consult.
            var copyWorksheetToCommentsCell = new AldeTro.UI.ListTemplate.CheckBoxCell("Copy worksheet message to comments", null);
            copyWorksheetToCommentsCell.IsChecked = App.Settings.CopyWorksheetMessageToComments;
            
            copyWorksheetToCommentsCell.Tapped += delegate
            {
                // The tap toggles the box by hand and saves the new state at once. The Comments
                // cell then displays either the worksheet message or an empty value.
                copyWorksheetToCommentsCell.IsChecked = !copyWorksheetToCommentsCell.IsChecked;
                App.Settings.CopyWorksheetMessageToComments = copyWorksheetToCommentsCell.IsChecked;
                if (App.Settings.CopyWorksheetMessageToComments)
                    detailCommentsItem.Value = _worksheet;
                else
                    detailCommentsItem.Value = string.Empty;

                root.NotifyDataSetChanged();
            };
            miscSection.Add(copyWorksheetToCommentsCell);

            if (miscSection.Count > 0)
                root.Add(miscSection);

            // The new adapter is bound before the old one is disposed, so the list is never left
            // pointing at a disposed adapter.
            var previousAdapter = ListAdapter;
            ListAdapter = root;
            previousAdapter?.Dispose();
        }

        /// <summary>
        /// Applies a picked procedure: it resets all procedure fields, then fills the defaults the
        /// procedure defines. Values typed for the previous procedure are discarded.
        /// </summary>
        void OnProcedureSelected(Procedure procedure)
        {
            ResetProcedure();

            _procedureID = procedure.ProcedureID;
            // Under FenteNo, only clearance-type procedures (vet list, bleeder list, lame) take a
            // clearance day count and message; every other procedure gets 0 days and an empty
            // message. _daysTo stays 0 either way, which ValidateForm allows for this provider.
            if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
            {
                if (procedure.IsVetList || procedure.IsBleederList || procedure.IsLame)
                {
                    _daysFrom = procedure.DaysToClear;
                    _worksheet = procedure.FormattedWorksheetMessage;
                }
                else
                {
                    _daysFrom = 0;
                    _worksheet = "";
                }
            }
            else
            {
                // Other providers take both day offsets and the formatted message. The message is
                // also copied into comments when the setting is on.
                _daysFrom = procedure.FromDays;
                _daysTo = procedure.ToDays;
                _worksheet = procedure.FormattedWorksheetMessage;
                if (App.Settings.CopyWorksheetMessageToComments)
                    _comments = procedure.FormattedWorksheetMessage;
            }
            _dispensingFee = procedure.DispensingFee;
            // Movement procedures start with their property set to the last property chosen in
            // settings; the user can change it in the Detail section.
            if (procedure.IsArrival || procedure.IsDeparture || procedure.IsMovement)
                _movementPropertyID = App.Settings.PropertyID;

            BuildTable();
        }

        /// <summary>
        /// Replaces the whole horse selection with the picker's result and clears any clients,
        /// keeping the two selections exclusive.
        /// </summary>
        void SelectHorses()
        {
            ProceduresAddSelectHorse.Start(
                horseIDs =>
                {
                    _horseIDs = horseIDs;
                    _personIDs = Array.Empty<int>();
                    BuildTable();
                }
            );
        }

        /// <summary>
        /// The mirror of SelectHorses: the chosen clients replace any selection and horses are
        /// cleared.
        /// </summary>
        void SelectPerson()
        {
            ProceduresAddSelectClient.Start(
                personIDs =>
                {
                    _personIDs = personIDs;
                    _horseIDs = Array.Empty<int>();
                    BuildTable();
                }
            );
        }

        /// <summary>
        /// Shows a number entry dialog with minus and plus buttons. Steps are 0.5 when isDecimal is
        /// true and 1 otherwise; every caller in this class passes false. onUpdate runs only when
        /// OK is pressed and the text parses as a decimal; otherwise a toast appears and the value
        /// is left unchanged.
        /// </summary>
        void PromptNumericValue(string title, decimal currentValue, bool isDecimal, Action<decimal> onUpdate)
        {
            using (var builder = new AlertDialog.Builder(this))
            {                
                builder.SetTitle(title);
                
                var view = LayoutInflater.Inflate(Resource.Layout.NumericValueEntry, null);

                var input = view.FindViewById<EditText>(Resource.Id.Input);
                // With isDecimal false the keyboard is set to whole-number entry.
                input.InputType = isDecimal ? Android.Text.InputTypes.NumberFlagDecimal : Android.Text.InputTypes.ClassNumber;
                // The current value is shown in the current culture's format, and decimal.TryParse
                // reads it back using the same culture.
                input.Text = currentValue.ToString();
                
                var decrementValueButton = view.FindViewById<Button>(Resource.Id.DecrementValueButton);
                decrementValueButton.Click += (s, e) => IncrementEditText(isDecimal ? -0.5f : -1f, input);
                
                var incrementValueButton = view.FindViewById<Button>(Resource.Id.IncrementValueButton);
                incrementValueButton.Click += (s, e) => IncrementEditText(isDecimal ? 0.5f : 1.0f, input);
                
                builder.SetView(view);
                
                builder.SetPositiveButton("OK",
                    delegate
                    {
                        decimal value;
                        if (decimal.TryParse(input.Text, out value))
                            onUpdate(value);
                        else
                            Toast.MakeText(this, "Invalid value", ToastLength.Short).Show();
                    }
                );
                builder.Show();
            }
        }

        void PromptTimeValue(string title, DateTime currentValue, Action<DateTime> onUpdate)
        {
            // Opens a 24-hour time picker starting at currentValue's hour and minute. The callback
            // always builds today's date with the chosen time and zero seconds: picking 14:30
            // gives today at 14:30:00, whatever date currentValue held.
            using (var dialog = new TimePickerDialog(this, (sender, e) => {
                var newDate = DateTime.Today;
                newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, e.HourOfDay, e.Minute, 0);
                onUpdate(newDate);
            }, currentValue.Hour, currentValue.Minute, true))
            {
                dialog.SetTitle(title);
                dialog.Show();
            }
        }

        /// <summary>
        /// Adds the step to the number in the text box. Text that does not parse, including an
        /// empty box, becomes "0" and the step is not applied. The value can go below zero ("0"
        /// with a step of -1 gives "-1"); ValidateForm rejects negative quantities and days.
        /// </summary>
        void IncrementEditText(float increment, EditText editText)
        {
            if (float.TryParse(editText.Text, out var value))
                editText.Text = (value + increment).ToString();
            else
                editText.Text = "0";
        }
        
        /// <summary>
        /// Inflates the menu that holds the Save button handled in OnOptionsItemSelected.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.ProcedureAddMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Save is the only item handled here; every other item is passed to the base class.
            if (item.ItemId == Resource.Id.SaveButton)
            {
                SaveProcedure();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        
        /// <summary>
        /// Saves in a fixed order: validate, load or create the record, copy in the form fields and
        /// settings, resolve its Location, then update or insert. A validation message appears as a
        /// toast and nothing is written.
        /// </summary>
        void SaveProcedure()
        {
            var formError = ValidateForm();
            if (formError != null)
            {
                Toast.MakeText(this, formError, ToastLength.Short).Show();
                return;
            }

            ProcedurePending pp = null;
            if (_procedurePendingID == 0)
                pp = new ProcedurePending();
            else
            {
                // An edit reloads the stored record, so any fields this method does not set keep
                // their stored values.
                pp = App.Data.TalrotoSql.ProceduresPending.Find(_procedurePendingID);
                if (pp == null)
                    throw new Exception("ProcedurePending not found.");
            }

            pp.ProcedureDate = _procedureDate;
            pp.Comments = _comments;
            pp.Expired = false;
            pp.NominationID = _nominationID;
            // Business, carer and practitioner come from App.Settings, not from the form fields,
            // so they reflect whatever the Misc rows last stored.
            pp.ProviderID = App.Settings.BusinessID;
            pp.TrainerID = App.Settings.CarerID;
            pp.PerformedByID = App.Settings.PractitionerID;
            pp.ProcedureID = _procedureID;
            pp.WorksheetMessage = _worksheet;
            pp.DaysFrom = _daysFrom;
            pp.DaysTo = _daysTo;
            pp.Qty = _qty;
            pp.StatusID = _movementStatusID;
            pp.PaddockID = _movementPaddockID;
            pp.Reason = _movementReason;
            pp.DispensingFee = _dispensingFee;
            pp.Weight = _weight;
            // The MinValue sentinel is saved as null, so only a time actually entered is stored.
            pp.ProcedureWhen = _when == DateTime.MinValue ? null as DateTime? : _when;

            var procedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == _procedureID);
            if (procedure == null)
                throw new Exception("Procedure not found.");

            bool movement = procedure.IsArrival || procedure.IsDeparture || procedure.IsMovement;
            
            // Movement procedures use the property picked in the Detail section; all others use
            // the Misc property from settings.
            pp.Location = movement ? _movementPropertyID : App.Settings.PropertyID;

            // An update writes exactly one record, so more than one horse or client is refused
            // with a message and nothing is saved.
            if (_procedurePendingID != 0)
            {
                // Update an existing pending procedure

                if (_horseIDs?.Length > 1)
                {
                    MessageBox.Show("Only one horse must be selected.");
                    return;
                }
                if (_personIDs?.Length > 1)
                {
                    MessageBox.Show("Only one client must be selected.");
                    return;
                }

                pp.ProcedurePendingID = _procedurePendingID;
                // Both links are cleared first so that only the selected one is set. The record
                // needs exactly one entry in one list and an empty other list; any other
                // combination throws.
                pp.HorseID = pp.PersonID = 0;

                if (_horseIDs?.Length == 1 && _personIDs?.Length == 0) pp.HorseID = _horseIDs[0];
                else if (_personIDs?.Length == 1 && _horseIDs?.Length == 0) pp.PersonID = _personIDs[0];
                else throw new Exception("Only one " + App.Data.Config.AnimalType().ToLower() + "/client must be selected when updating a pending procedure.");

                TryUpdateProcedureAsync(pp);
            }
            else
            {
                // Insert a new pending procedure

                var newProceduresPendings = new List<ProcedurePending>();
                // The insert path clones the filled record once per horse and once per client.
                // Each clone has ID 0 and the other link cleared, so three horses produce three
                // records.
                if (_horseIDs != null)
                {
                    foreach (var horseID in _horseIDs)
                    {
                        var newProcedurePending = pp.Clone();
                        newProcedurePending.ProcedurePendingID = 0;
                        newProcedurePending.HorseID = horseID;
                        newProcedurePending.PersonID = 0;

                        newProceduresPendings.Add(newProcedurePending);
                    }
                }
                if (_personIDs != null)
                {
                    foreach (var personID in _personIDs)
                    {
                        var newProcedurePending = pp.Clone();
                        newProcedurePending.ProcedurePendingID = 0;
                        newProcedurePending.PersonID = personID;
                        newProcedurePending.HorseID = 0;

                        newProceduresPendings.Add(newProcedurePending);
                    }
                }

                TryInsertProceduresAsync(newProceduresPendings);
            }
        }

        /// <summary>
        /// Inserts the records one at a time. Each success is removed from ppList, so after a
        /// failure the retry offer resends only the records not yet saved: with five records and
        /// the third failing, the retry covers records three to five. A failure returns early,
        /// which skips the form reset at the end.
        /// </summary>
        async void TryInsertProceduresAsync(IEnumerable<ProcedurePending> pps)
        {
            var ppList = pps.ToList();

            var config = App.Data.Config;

            using (var progress = new ProgressDialog(this))
            {
                progress.SetMessage("Saving...");
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();                
                // Loops over a snapshot because ppList is changed inside the loop.
                foreach (var pp in ppList.ToArray())
                {
                    try
                    {
                        await App.Data.ProcedurePendingManager.InsertAsync(pp);
                        ppList.Remove(pp);
                    }
                    catch (Exception e)
                    {
                        // The failure is reported, then the progress dialog is dismissed before
                        // the retry question is shown.
                        Xamarin.Insights.Report(e);

                        progress.Dismiss();
                        using (var builder = new AlertDialog.Builder(this))
                        {
                            builder.SetTitle("Unable to save procedure");
                            builder.SetPositiveButton("Yes", (s, args) => { TryInsertProceduresAsync(ppList); });
                            builder.SetNegativeButton("No", (s, args) => { });
                            builder.SetMessage("Would you like to retry?");
                            builder.Show();
                        }
                        return;
                    }
                }

                progress.Dismiss();
                MessageBox.Show("Saved!");
            }
            
            // After a full save, horses are cleared and procedure fields reset unless the config
            // says to keep them. Clients, the date and the nomination are kept in every case.
            if (!App.Data.Config.ProceduresKeepHorseOnSave)
                _horseIDs = new int[0];
            if (!App.Data.Config.ProceduresKeepProcedureOnSave)
                ResetProcedure();
            
            BuildTable();
        }

        /// <summary>
        /// Updates the single record and closes the screen on success. On failure it offers a retry
        /// with the same record object. The finally block dismisses the progress dialog in both
        /// cases.
        /// </summary>
        async void TryUpdateProcedureAsync(ProcedurePending pp)
        {
            var config = App.Data.Config;

            using (var progress = new ProgressDialog(this))
            {
                progress.SetMessage("Saving...");
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();
                try
                {
                    await App.Data.ProcedurePendingManager.UpdateAsync(pp);
                    Finish();
                }
                catch (Exception)
                {
                    using (var builder = new AlertDialog.Builder(this))
                    {
                        builder.SetTitle("Unable to save procedure");
                        builder.SetPositiveButton("Yes", (s, args) => { TryUpdateProcedureAsync(pp); });
                        builder.SetNegativeButton("No", (s, args) => { });
                        builder.SetMessage("Would you like to retry?");
                        builder.Show();
                    }
                }
                finally
                {
                    progress.Dismiss();
                }
            }
        }

        /// <summary>
        /// Returns the first problem found as a message, or null when the form can be saved. Checks
        /// run from cheap field checks to database-backed checks, and the order decides which
        /// message the user sees first.
        /// </summary>
        string ValidateForm()
        {
            // A null array counts as no selection.
            if (
                (_horseIDs?.Length ?? 0) == 0 &&
                (_personIDs?.Length ?? 0) == 0)
                return "You need to select a horse/client before you press 'Save'";
            if (_procedureID == 0)
                return "You need to select a procedure before you press 'Save'";

            // Only negative quantities are rejected; a quantity of zero passes.
            if (_qty < decimal.Zero)
                return "Invalid Qty value";
            if (_daysFrom < 0)
                return "Invalid Days From value";
            if (_daysTo < 0)
                return "Invalid Days To value";
            // Days From greater than Days To is rejected, except under FenteNo with Days To at
            // zero, where only Days From is used. For example, 14 and 0 pass under FenteNo and
            // fail for other providers.
            if (_daysFrom > _daysTo)
            {
                if (_daysTo == 0 && App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
                {
                    // Do not stop the procedure if days to is zero as some procedures do not have a days to
                }
                else
                {
                    return "Days from cannot be greater than days to";
                }
            }
            // FenteNo entries cannot be saved without a practitioner.
            if (
                App.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo &&
                App.Settings.PractitionerID == 0)
            {
                return "Please select practitioner";
            }
            
            // A procedure ID that no longer exists throws rather than returning a message.
            var procedure = App.Data.TalrotoSql.Procedures.Find(_procedureID);
            if (procedure == null)
                throw new Exception("Procedure not found.");

            // Arrivals and movements need a known status. A status whose Property value is not
            // "Exit" (compared without regard to case) also requires a property.
            if (procedure.IsArrival || procedure.IsMovement)
            {
                var selectedStatus = App.Data.TalrotoSql.LocationStatuses.SingleOrDefault(ls => ls.StatusID == _movementStatusID);
                if (selectedStatus == null)
                    return "Please select a valid status";

                if (!string.Equals(selectedStatus.Property, "Exit", StringComparison.InvariantCultureIgnoreCase) && _movementPropertyID == 0)
                    return "If a non-exit Status is selected, you must choose a Property";
            }
            else if (procedure.IsWeight)
            {
                // Zero is rejected as a missing weight, and -1 is treated as a parse-error marker.
                if (_weight == 0M)
                    return "You must specify a non-zero weight.";
                if (_weight == -1.0M)
                    return "Error parsing weight.";
            }
            else if (procedure.IsMareServed)
            {
                // Each selected horse must pass the breeding check before a mare service is saved.
                // The first failure's message is returned, with a fallback text when the check
                // gives none.
                if (_horseIDs != null)
                {
                    foreach (var horseId in _horseIDs)
                    {
                        string error;
                        if (!BreedingValidation.ValidateBeforeMareServed(App.Data, App.Settings, horseId, out error))
                        {
                            return error ?? "Breeding info validation failed.";
                        }
                    }
                }
            }

            // When the config requires paddocks, non-exit arrivals and movements also need one.
            // selectedStatus is non-null here because the earlier status check has already
            // returned for a missing status.
            if (App.Data.Config.ProceduresPaddockRequired)
            {
                if (procedure.IsArrival || procedure.IsMovement)
                {
                    var selectedStatus = App.Data.TalrotoSql.LocationStatuses.SingleOrDefault(ls => ls.StatusID == _movementStatusID);

                    if (!string.Equals(selectedStatus.Property, "Exit", StringComparison.InvariantCultureIgnoreCase) && _movementPaddockID == 0)
                        return "If a non-exit Status is selected, you must choose a Paddock.";
                }
            }

            return null;
        }

        /// <summary>
        /// Carries Start's options to OnCreate through the shared Starter.
        /// </summary>
        private sealed class StartArgs
        {
            public int ProcedurePendingID
            {
                get;
                set;
            }

            public int HorseID
            {
                get;
                set;
            }

            public int PersonID
            {
                get;
                set;
            }

            public bool Copy
            {
                get;
                set;
            }

            public int NominationID
            {
                get;
                set;
            }

            public bool UnfitToRaceOnly
            {
                get;
                set;
            }
        }
    }
}
