/*
 * Builds the app's main menu as a sectioned table and wires each row to a screen, a filter dialog
 * or a sync action. Which rows appear depends on the logged-in configuration and its service
 * provider ID. BuildTable runs on create and again on every resume; it checks stored filter IDs
 * (trainer, owner, property, practitioner, carer) against people and roles in the local database
 * and clears any that no longer match. Filter changes write to App.Settings, clear cached horse or
 * person lists and refresh the table. One static microchip scanner is shared by every instance,
 * and the sync, reload and log-off paths either restart this menu or return to the login page.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Talroto.Linq.Expressions;
using AldeTro.Data;
using AldeTro.Data.Tables;
using AldeTro.UI.Dialogues;
using AldeTro.UI.Forms;
using AldeTro.UI.Forms.Pages;
using AldeTro.Models.Reports;
using Android.Graphics;
using Android.Net;
using AldeTro.Sync;
using AldeTro.UI.HorseList;
using AldeTro.UI.ListTemplate;
using AldeTro.UI.PersonList;
using AldeTro.Bluetooth;
using Android.Support.V4.Content;
using Android.Support.V4.App;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "AldeTro", Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainMenuActivity : AldeTroListActivity
    {
        /// <summary>
        /// Label for the first entry in the property picker. It is paired with PersonID 0, so
        /// choosing it clears the property filter.
        /// </summary>
        const string ANYPROPERTY = "Any Property";
        /// <summary>
        /// Label for the first entry in the breed picker. Choosing it stores an empty Breed,
        /// meaning no breed filter.
        /// </summary>
        const string ANYBREED = "Any Breed";
        /// <summary>
        /// Every permission request on this screen uses this one code, including the Bluetooth
        /// requests. All their results therefore take the same branch in
        /// OnRequestPermissionsResult.
        /// </summary>
        const int REQUEST_COARSE_LOCATION = 1;

        /// <summary>
        /// There is one scanner per process, shared by every instance of this activity. Its
        /// connection therefore outlives any single menu instance.
        /// </summary>
        static readonly MicrochipScanner MicrochipScanner;

        /// <summary>
        /// A static constructor runs once per process, so the connect and disconnect message boxes
        /// are attached once, however many menus get created.
        /// </summary>
        static MainMenuActivity()
        {
            MicrochipScanner = new MicrochipScanner();
            MicrochipScanner.ScannerConnected += () => MessageBox.Show("Scanner connected");
            MicrochipScanner.ScannerDisconnected += () => MessageBox.Show("Scanner disconnected");
        }

        /// <summary>
        /// Startup needs a loaded configuration: almost every row decision in BuildTable reads
        /// App.Data.Config.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ListTemplate);

            if(App.Data.Config == null)
            {
                // the user may have pressed/tapped back during the startup sync
                Finish();
                // Finish runs first so that this menu is not left under the login page on the back
                // stack.
                FormsUtil.StartActivity(this, new LoginPage());
                return;
            }

            // The loading placeholder is shown until BuildTable swaps in the real TableRoot at its
            // end.
            ListAdapter = new LoadingSection();
            // The Android lifecycle calls OnResume right after this as well, so on first launch
            // the table is built twice.
            BuildTable();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ShowBackButton = false; // the main menu has no navigation bar back button
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rebuilding on each resume lets the rows pick up filter values, pending-change counts
            // and scanner state that changed while other screens were open.
            BuildTable();
        }

        public override void Finish()
        {
            // The Bluetooth link is dropped whenever this menu closes, whether through log-off,
            // reload or a normal finish.
            if(MicrochipScanner.IsScannerConnected)
                MicrochipScanner.DisconnectFromMicrochipScanner();

            base.Finish();
        }

        protected override void OnDestroy()
        {
            Console.WriteLine(@"MainMenuActivity.OnDestroy().");

            // The scanner is disconnected before it is disposed, so an open link is not left
            // behind when the activity is destroyed.
            if(MicrochipScanner.IsScannerConnected)
                MicrochipScanner.DisconnectFromMicrochipScanner();
            MicrochipScanner.Dispose();
            
            base.OnDestroy();
        }

        #region Release Controllers

        /// <summary>
        /// Clears the cached list data of the horse and people list screens, so their next use
        /// reloads from the database. Log-off calls this so no previous user's lists survive.
        /// </summary>
        void ReleaseSharedControllers()
        {
            ReleaseHorsesController();
            ReleasePeopleAndFirmsController();
            ReleaseRunnersController();
            ReleaseProceduresController();
        }

        /// <summary>
        /// The horse list cache is static on the generic base activity. Clearing it makes the horse
        /// list re-query and apply the current trainer, owner, meeting, property or breed filter.
        /// </summary>
        void ReleaseHorsesController() => ViewByBaseActivity<Horse, HorseViewBy, HorseOrderBy, HorseListItemTemplate>.ClearListCache();

        void ReleasePeopleAndFirmsController() => ViewByBaseActivity<Person, PersonViewBy, PersonOrderBy, PersonListItemTemplate>.ClearListCache();

        void ReleaseRunnersController()
        {
        }

        void ReleaseProceduresController()
        {
        }

        #endregion Release Controllers

        /// <summary>
        /// Builds the whole menu from scratch into a fresh TableRoot and makes it the list adapter.
        /// The filter rows added here persist their selections in App.Settings. Each tap handler
        /// captures root so it can call NotifyDataSetChanged after changing a row's value.
        /// </summary>
        void BuildTable()
        {
            TableRoot root = new TableRoot();

            var table = new TableSection("Horses");
            var allHorsesListElement = CreateItem("Horses", Resource.Drawable.IconHorse);
            allHorsesListElement.Tapped += () => HorsesListActivity.Start(this);
            table.Add(allHorsesListElement);

            // The trainer filter is offered to vets and to three specific service provider IDs.
            if(App.Data.Config.IsVet || App.Data.Config.ServiceProviderID == (int)ServiceProviderType.VJ
                || App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo
                || App.Data.Config.ServiceProviderID == (int) ServiceProviderType.ValtaRex)
            {
                var procedureSelectTrainer = CreateItem("Trainer Filter", Resource.Drawable.IconPerson);
                {
                    Person trainer = null;
                    int trainerID = App.Settings.TrainerID;
                    if(trainerID != 0)
                    {
                        trainer = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == trainerID);
                        var trainerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals(nameof(OwnerType.Trainer), StringComparison.InvariantCultureIgnoreCase));
                        // A stored trainer stays selected only if the person still exists and
                        // holds at least one Trainer role row whose DateExpired is
                        // DateTime.MinValue, meaning it has not expired. Otherwise the stored ID
                        // is reset to 0. For example, a trainer whose only Trainer role has an
                        // expiry date is dropped here.
                        if(trainer == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == trainerID && pr.RoleID == trainerRole.RoleID).Any(pr => pr.DateExpired == DateTime.MinValue))
                        {
                            trainer = null;
                            App.Settings.TrainerID = 0;
                        }
                    }
                    procedureSelectTrainer.Value = trainer == null ? "" : trainer.DisplayName;
                }
                procedureSelectTrainer.Tapped += () =>
                {
                    // Single requires exactly one role whose description matches "Trainer"
                    // ignoring case. The role ID limits the person picker to trainers.
                    Role trainerRole = App.Data.TalrotoSql.Roles.Single(r => r.RoleDescription.Equals(nameof(OwnerType.Trainer), StringComparison.InvariantCultureIgnoreCase));
                    UIUtil.PersonSelectDialog(this, trainerRole.RoleID, "Select Trainer", App.Settings.TrainerID, (personID, displayName) =>
                    {
                        App.Settings.TrainerID = personID;
                        // A personID of 0 means the user picked no trainer, so the row shows an
                        // empty value.
                        if(personID != 0)
                            procedureSelectTrainer.Value = displayName;
                        else
                            procedureSelectTrainer.Value = string.Empty;

                        // Clears the cached horse list so it is rebuilt with the new trainer, then
                        // refreshes the table so the row shows the new text.
                        ReleaseHorsesController();
                        ReleaseRunnersController();
                        root.NotifyDataSetChanged();
                    });
                };
                table.Add(procedureSelectTrainer);
            }
            else
            {
                // Providers without this row get the stored trainer cleared, so no trainer filter
                // stays set without a row that shows it.
                App.Settings.TrainerID = 0;
            }

            // The owner filter exists only for the FenteNo provider. It uses the same validation
            // pattern as the trainer, against the Owner role.
            if(App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
            {
                var procedureSelectOwner = CreateItem("Owner Filter", Resource.Drawable.IconPerson);
                {
                    Person owner = null;
                    int managingOwnerID = App.Settings.ManagingOwnerID;
                    if(managingOwnerID != 0)
                    {
                        owner = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == managingOwnerID);
                        var ownerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals(nameof(OwnerType.Owner), StringComparison.OrdinalIgnoreCase));
                        // As with the trainer, the owner must still exist and hold an Owner role
                        // row with no expiry date; otherwise ManagingOwnerID resets to 0.
                        if(owner == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == managingOwnerID && pr.RoleID == ownerRole.RoleID).Any(pr => pr.DateExpired == DateTime.MinValue))
                        {
                            owner = null;
                            App.Settings.ManagingOwnerID = 0;
                        }
                    }
                    procedureSelectOwner.Value = owner == null ? "" : owner.DisplayName;
                }
                procedureSelectOwner.Tapped += () =>
                {
                    Role ownerRole = App.Data.TalrotoSql.Roles.Single(r => r.RoleDescription.Equals(nameof(OwnerType.Owner), StringComparison.OrdinalIgnoreCase));
                    UIUtil.PersonSelectDialog(this, ownerRole.RoleID, "Select Owner", App.Settings.ManagingOwnerID, (personID, displayName) =>
                    {
                        App.Settings.ManagingOwnerID = personID;
                        if(personID != 0)
                            procedureSelectOwner.Value = displayName;
                        else
                            procedureSelectOwner.Value = string.Empty;

                        // Only the horse list depends on the owner filter here, so only its cache
                        // is cleared.
                        ReleaseHorsesController();
                        root.NotifyDataSetChanged();
                    });
                };
                table.Add(procedureSelectOwner);
            }
            else
            {
                // Clears a stored owner for providers that have no Owner Filter row.
                App.Settings.ManagingOwnerID = 0;
            }

            // The meeting filter is also limited to FenteNo.
            if(App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
            {
                var procedureSelectMeeting = CreateItem("Meeting Filter", Resource.Drawable.IconPerson);
                Models.Meetings.MeetingInfo currentMeeting = null;
                int meetingID = App.Settings.MeetingID;
                if(meetingID != 0)
                {
                    // If the stored meeting can't be found, the row shows no value but the stored
                    // MeetingID is kept.
                    if(new Models.Meetings.MeetingInfo.Finder(App.Data).TryFind(meetingID, out currentMeeting))
                    {
                        procedureSelectMeeting.Value = currentMeeting.ToString();
                    }
                }

                procedureSelectMeeting.Tapped += () =>
                {
                    // The choices are meetings from the date six months before today, sorted
                    // newest first. Each becomes a dialog item keyed by its MeetingID.
                    var dialogItems = new Models.Meetings.MeetingModel(App.Data).GetMeetings(System.DateTime.Today.AddMonths(-6))
                                                                .OrderByDescending(m => m.Meeting.MeetingDate)
                                                                .Select(m => new UIUtil.DialogItem(m.Meeting.MeetingID, m.ToString()));

                    // The dialog offers "None" along with the meetings. A meetingID of 0 from the
                    // callback means no filter, and the row text is cleared.
                    UIUtil.SelectDialog(this, dialogItems, App.Settings.MeetingID, "Select Meeting", "None", (meetingID, displayText) =>
                    {
                        App.Settings.MeetingID = meetingID;
                        procedureSelectMeeting.Value = (meetingID == 0) ? "" : displayText;

                        ReleaseHorsesController();
                        root.NotifyDataSetChanged();
                    });
                };

                table.Add(procedureSelectMeeting);
            }
            else
            {
                App.Settings.MeetingID = 0;
            }

            // The property filter on the horse side is shown for VJ, ValtaRex and LanviLor.
            if(App.Data.Config.ServiceProviderID == (int) ServiceProviderType.VJ 
                || App.Data.Config.ServiceProviderID == (int) ServiceProviderType.ValtaRex
                || App.Data.Config.ServiceProviderID  == (int) ServiceProviderType.LanviLor)
            {
                var propertyFilterItem = CreateItem("Property Filter", Resource.Drawable.IconPerson);
                {
                    Person property = null;
                    int propertyID = App.Settings.PropertyID;
                    if(propertyID != 0)
                    {
                        property = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == propertyID);
                        Role propertyRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals(nameof(OwnerType.Property), StringComparison.InvariantCultureIgnoreCase));
                        // Unlike the other checks, any Property role row for the person is
                        // accepted here, expired or not.
                        if(property == null || !App.Data.TalrotoSql.PersonRoles.Any(pr => pr.PersonID == propertyID && pr.RoleID == propertyRole.RoleID))
                        {
                            property = null;
                            App.Settings.PropertyID = 0;
                        }
                    }
                    propertyFilterItem.Value = property == null ? string.Empty : property.DisplayName;
                }

                propertyFilterItem.Tapped += () =>
                {
                    Role propertyRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => string.Equals(r.RoleDescription, nameof(OwnerType.Property), StringComparison.InvariantCultureIgnoreCase));
                    // The picker lists people holding an unexpired Property role, joined from
                    // PersonRoles to People and sorted by display name.
                    var properties = App.Data.TalrotoSql.PersonRoles.Where(pr => pr.RoleID == propertyRole.RoleID && pr.DateExpired == DateTime.MinValue)
                        .Join(App.Data.TalrotoSql.People, pr => pr.PersonID, p => p.PersonID, (pr, p) => new { PersonRole = pr, Person = p })
                        .Select(prp => prp.Person)
                        .OrderBy(p => p.DisplayName);

                    var items = new List<Person>();
                    // This placeholder person has ID 0 and becomes the first item, so choosing it
                    // stores PropertyID 0.
                    var noProperty = new Person() { DisplayName = ANYPROPERTY, PersonID = 0 };
                    items.Add(noProperty);
                    items.AddRange(properties);

                    // The dialog preselects the stored property if that person still exists, and
                    // "Any Property" otherwise.
                    var selectedProperty = noProperty;

                    if(App.Settings.PropertyID != 0)
                    {
                        var selected = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == App.Settings.PropertyID);
                        if(selected != null)
                            selectedProperty = selected;
                    }

                    Action<Person> selectProperty = person =>
                    {
                        // Storing the chosen PersonID (0 for the placeholder) drives both the row
                        // text and the horse list cache reset below.
                        App.Settings.PropertyID = person.PersonID;
                        if(App.Settings.PropertyID != 0)
                            propertyFilterItem.Value = person.DisplayName;
                        else
                            propertyFilterItem.Value = string.Empty;

                        root.NotifyDataSetChanged();
                        ReleaseHorsesController();
                    };

                    UIUtil.SelectSingleDialogPerson(this, "Property", selectedProperty, items.ToArray(), selectProperty);
                };
                table.Add(propertyFilterItem);
            }

            // The breed filter is shown for VJ and ValtaRex. The row shows the stored breed text
            // directly, and an empty string means any breed.
            if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.VJ || App.Data.Config.ServiceProviderID == (int)ServiceProviderType.ValtaRex) {
                var breedFilterItem = CreateItem("Breed Filter", Resource.Drawable.IconPerson);
                breedFilterItem.Value = App.Settings.Breed;
                breedFilterItem.Tapped += () =>
                {
                    var items = new List<string>();
                    items.Add(ANYBREED);
                    // Breeds come from all horses, de-duplicated ignoring case and sorted. "Any
                    // Breed" always sits at index 0.
                    var databaseItems = App.Data.TalrotoSql.Horses.Select(h => h.Breed)
                            .Distinct(StringComparer.InvariantCultureIgnoreCase)
                            .OrderBy(b => b);
                    items.AddRange(databaseItems);

                    // The dialog returns an index into items. Index 0 stores an empty Breed; any
                    // other index stores that breed. For example, with items ["Any Breed", "Arab",
                    // "Warmblood"], index 2 stores "Warmblood".
                    UIUtil.SelectSingleDialog(this, "Breed", App.Settings.Breed == string.Empty ? ANYBREED : App.Settings.Breed, items.ToArray(), index =>
                    {
                        if(index == 0)
                            App.Settings.Breed = string.Empty;
                        else
                            App.Settings.Breed = items[index];

                        breedFilterItem.Value = App.Settings.Breed;
                        root.NotifyDataSetChanged();
                        ReleaseHorsesController();
                    });
                };
                table.Add(breedFilterItem);
            }

            var manHorseSearchItem = CreateItem("Horse Search", Resource.Drawable.IconMagnifyingGlass);
            manHorseSearchItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<MainHorseSearchActivity>(this);
            table.Add(manHorseSearchItem);

            // The people section gets rows only when the configuration enables people on the main
            // screen; otherwise it stays empty and is skipped below.
            var peopleFirmsTable = new TableSection("People and Firms");
            if(App.Data.Config.MainScreenShowPeople)
            {
                var findPeopleAndFirmsItem = CreateItem("People and Firms", Resource.Drawable.IconUsers);
                findPeopleAndFirmsItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<PeopleAndFirmsListActivity>(this);
                peopleFirmsTable.Add(findPeopleAndFirmsItem);


                var personSearchItem = CreateItem("Person Search", Resource.Drawable.IconMagnifyingGlass);
                personSearchItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<PeopleAndFirmsSearchActivity>(this);
                peopleFirmsTable.Add(personSearchItem);
            }

            // A section is added to root only if it has rows, so an empty section doesn't show a
            // bare header.
            if(table.Count != 0)
                root.Add(table);

            if(peopleFirmsTable.Count != 0)
                root.Add(peopleFirmsTable);

            // Works out which businesses the user can choose. Each unexpired Parms entry is
            // matched to its person in People; the first match ends the inner search, and that
            // person is kept only if not expired.
            if(App.Data.Config.MainScreenShowProcedures)
            {
                List<Person> people = new List<Person>();
                foreach(var owner in App.Data.TalrotoSql.Parms)
                {
                    if(owner.Expired)
                        continue;

                    foreach(var person in App.Data.TalrotoSql.People)
                    {
                        if(person.PersonID != owner.PersonID)
                            continue;

                        if(person.Expired)
                            break;

                        people.Add(person);
                        break;
                    }
                }

                // With no business people, BusinessID is set to 0.
                if(people.Count == 0)
                {
                    App.Settings.BusinessID = 0;
                }
                else
                {
                    // For the WelbeLia provider, BusinessID is fixed at 1 and no Business row is
                    // shown.
                    if(App.Data.Config.ServiceProviderID == (int)ServiceProviderType.WelbeLia)
                    {
                        App.Settings.BusinessID = 1;
                    }
                    else
                    {
                        // Sorting by display name decides which business becomes the default.
                        people = people.OrderBy(p => p.DisplayName).ToList();

                        var currentlySelectedBusinessID = App.Settings.BusinessID;

                        // A stored BusinessID of 0, or one that is no longer in the list, is
                        // replaced by the first business alphabetically. For example, people [Acme
                        // 7, Brook 3] with a stored 5 store 7.
                        if(currentlySelectedBusinessID == 0 || !people.Any(p => p.PersonID == currentlySelectedBusinessID))
                        {
                            currentlySelectedBusinessID = people[0].PersonID;
                            App.Settings.BusinessID = currentlySelectedBusinessID;
                        }

                        // The Business row is only shown when there is a real choice (two or more
                        // businesses).
                        if(people.Count > 1)
                        {
                            // This cannot be null: the block above guarantees
                            // currentlySelectedBusinessID is in people.
                            Person selected = people.FirstOrDefault(p => p.PersonID == currentlySelectedBusinessID);

                            var selectBusinessElement = CreateItem("Business", Resource.Drawable.IconPerson);
                            selectBusinessElement.Value = selected.DisplayName;
                            selectBusinessElement.Tapped += () =>
                            {
                                // The callback only updates the row text and refreshes the table;
                                // the dialog itself receives no selected ID from here.
                                UIUtil.BusinessSelectDialog(this, (personID, displayName) =>
                                {
                                    selectBusinessElement.Value = displayName;
                                    ReleaseProceduresController();
                                    root.NotifyDataSetChanged();
                                });
                            };

                            // table always holds the Horses and Horse Search rows, so it has
                            // already been added to root. This row therefore appears at the end of
                            // the Horses section.
                            table.Add(selectBusinessElement);
                        }
                    }
                }
            }

            // The section caption depends on whether the news feed is enabled, even though runners
            // and meetings can also appear in it.
            var recentOperationsTable = new TableSection(App.Data.Config.MainScreenShowNewsFeed ? "News" : "Racing");

            if(App.Data.Config.MainScreenShowRunners)
            {
                var runnersItem = CreateItem("Runners", Resource.Drawable.IconCalendarPencil);
                runnersItem.Tapped += () =>
                {
                    ActivityExtensions.StartActivityViaIntent<RunnersActivity>(this);
                };
                recentOperationsTable.Add(runnersItem);

                // Vets also get a State row next to Runners.
                if(App.Data.Config.IsVet == true)
                {
                    var selectState = CreateItem("State", "", Resource.Drawable.IconGeo);
                    var currentlySelectedState = App.Settings.State;
                    selectState.Value = currentlySelectedState;
                    selectState.Tapped += () =>
                    {
                        // The callback's first value is not used; the state is stored as the
                        // selected display text.
                        UIUtil.StateSelectDialog(this, (personID, displayName) =>
                        {
                            App.Settings.State = displayName;
                            selectState.Value = displayName;
                            ReleaseRunnersController();
                            root.NotifyDataSetChanged();
                        });
                    };
                    recentOperationsTable.Add(selectState);
                }
            }

            // Meetings opens a Xamarin.Forms page wrapped in a NavigationPage, unlike the
            // intent-started activities elsewhere.
            if (AldeTroConfigExtensions.NeedsLocalRacingData(App.Data.Config))
            {
                var meetingsItem = CreateItem("Meetings", Resource.Drawable.Icon);
                meetingsItem.Tapped += () =>
                {
                    FormsUtil.StartActivity(this, new Xamarin.Forms.NavigationPage(new MeetingsPage()));
                };
                recentOperationsTable.Add(meetingsItem);
            }

            if(App.Data.Config.MainScreenShowNewsFeed)
            {
                var newsItem = CreateItem("Stable News", Resource.Drawable.IconNews);
                newsItem.Tapped += () => NewsFeedActivity.Start(this);
                recentOperationsTable.Add(newsItem);
            }

            if(recentOperationsTable.Count != 0)
                root.Add(recentOperationsTable);

            // Per-person report rows are shown when the configuration names a premier person. Only
            // reports that person is allowed to run are listed.
            if(App.Data.Config.PremierPersonID != null)
            {
                var pbReportsSection = new TableSection("Reports");
                // This query is deferred: it runs once for the loop below and again for the Count
                // check further down.
                var adHocReportPermissionsIDs = App.Data.TalrotoSql.AdHocReportPermissions.Where(p => p.PersonID == App.Data.Config.PremierPersonID && p.IsAllowed).Select(p =>  p.AdHocReportID);

                using(var e = adHocReportPermissionsIDs.GetEnumerator())
                {
                    while(e.MoveNext())
                    {
                        // Copying the current ID into a loop-local variable gives each tap handler
                        // its own report ID to capture.
                        int reportID = e.Current;
                        var report = App.Data.TalrotoSql.AdHocReports.FirstOrDefault(r => r.AdHocReportID == reportID);
                        if(report != null)
                        {
                            var reportItem = CreateItem(report.Title, Resource.Drawable.Icon);
                            // Picks how to open a report. With no parameters and no CrystalName it
                            // shows the grid page; with parameters it asks for them first;
                            // otherwise it downloads the file. For example, a report with 2
                            // parameters opens the parameters page whether or not CrystalName is
                            // set.
                            reportItem.Tapped += async () =>
                            {
                                var parameterCount = App.Data.TalrotoSql.AdHocReportParameters.Count(p => p.AdHocReportID == reportID);

                                if(parameterCount == 0 && string.IsNullOrEmpty(report.CrystalName))
                                {
                                    FormsUtil.StartActivityWithNavigation(new ReportGridPage(reportID));
                                }
                                else
                                {
                                    if(parameterCount != 0)
                                    {
                                        FormsUtil.StartActivityWithNavigation(new ReportParametersPage(reportID));
                                        return;
                                    }

                                    // No parameter values are passed, since this branch only runs
                                    // for reports that have none.
                                    var url = AdHocReportModel.GetUrl(report, null);

                                    var dialogue = new ReportDownloadingDialogue(this, report, url);
                                    try
                                    {
                                        dialogue.Show();

                                        await dialogue.LoadDataAsync();
                                        // The progress dialog is dismissed before the report is
                                        // opened, so it is not left on top of the viewer.
                                        dialogue.Dismiss();

                                        await dialogue.OpenReportAsync();
                                    }
                                    catch(Exception ex)
                                    {
                                        dialogue.Dismiss();

                                        // A cancelled download ends quietly. Any other error shows
                                        // the full exception text in a pop-up.
                                        if(ex is OperationCanceledException || ex is TaskCanceledException)
                                            return;

                                        await new PopUpDialog { Title = "Error downloading report", Text = ex.ToString() }.ShowDialogAsync();
                                    }
                                }
                            };

                            pbReportsSection.Add(reportItem);
                        }
                    }
                }
                // The Reports section is added only when at least one permission is allowed for
                // the premier person.
                if(adHocReportPermissionsIDs.Count() > 0)
                {
                    root.Add(pbReportsSection);
                }
            }

            // A second, single-row Reports entry is added when ad-hoc reports are supported and
            // any reports exist; it opens the report type picker.
            if (AldeTroConfigExtensions.AdHocReportsSupported(App.Data.Config))
            {
                var count = App.Data.TalrotoSql.AdHocReports.Count();
                if (count != 0)
                {
                    var pbReportsSection = new TableSection("Reports");
                    var reportListItem = CreateItem("Reports", Resource.Drawable.Icon);
                    reportListItem.Tapped += () => FormsUtil.StartActivityWithNavigation(new SelectReportTypePage());
                    pbReportsSection.Add(reportListItem);

                    root.Add(pbReportsSection);
                }
            }

            // Procedures
            var procTable = new TableSection("Procedures");
            if(App.Data.Config.MainScreenShowProcedures)
            {
                var procEntryItem = CreateItem("Entry", Resource.Drawable.IconMagnifyingGlass);
                procEntryItem.Tapped += () => ProcedureAddActivity.Start();
                procTable.Add(procEntryItem);

                var procedureListItem = CreateItem("Unapproved Procedures", Resource.Drawable.Icon);
                procedureListItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<ProceduresActivity>(this);
                procTable.Add(procedureListItem);

                // The Procedure Wizard is skipped for FenteNo. For other providers it appears only
                // if some procedure type allows batch entry.
                if(App.Data.Config.ServiceProviderID != (int)ServiceProviderType.FenteNo)
                {
                    bool customListExists = App.Data.TalrotoSql.ProcedureTypes.Any(pt => pt.BatchEntry);
                    if(customListExists)
                    {
                        var proceduresGenericLaunchItem = CreateItem("Procedure Wizard", Resource.Drawable.IconDoc);
                        proceduresGenericLaunchItem.Tapped += () =>
                        {
                            // The types are re-read and sorted on each tap, and items is built
                            // from the same array in the same order. The dialog's index therefore
                            // maps straight to types[index].
                            var types = App.Data.TalrotoSql.ProcedureTypes.Where(pt => pt.BatchEntry)
                                                                        .OrderBy(pt => pt.ProcedureTypeName).ToArray();
                            var items = types.Select(pt => pt.ProcedureTypeName).ToArray();

                            UIUtil.SelectSingleDialog(this, "Procedure Wizard", "", items, index =>
                            {
                                var procTypeID = types[index].ProcedureTypeID;
                                ProceduresGenericActivity.Start(this, procTypeID);
                            });
                        };
                        procTable.Add(proceduresGenericLaunchItem);
                    }
                }

                if(App.Data.Config.MainScreenShowWeights)
                {
                    var weightsItem = CreateItem("Weights", Resource.Drawable.IconDoc);
                    weightsItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<WeightsActivity>(this);
                    procTable.Add(weightsItem);
                }

                // The Practitioner row depends on a Practitioner role existing in the data;
                // without one, any stored practitioner is cleared.
                bool practitionerRoleExists = App.Data.TalrotoSql.Roles.Any(r => r.RoleDescription.Equals(nameof(OwnerType.Practitioner), StringComparison.InvariantCultureIgnoreCase));
                if(practitionerRoleExists)
                {
                    var procedureSelectPractitioner = CreateItem("Practitioner", "", Resource.Drawable.IconPerson);
                    {
                        Person practitioner = null;
                        int practitionerID = App.Settings.PractitionerID;
                        if(practitionerID != 0)
                        {
                            practitioner = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == practitionerID);
                            var practitionerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals(nameof(OwnerType.Practitioner), StringComparison.InvariantCultureIgnoreCase));
                            // As with the trainer, the stored practitioner must exist and hold an
                            // unexpired Practitioner role; otherwise the ID resets to 0 and the
                            // row reads "None".
                            if(practitioner == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == practitionerID && pr.RoleID == practitionerRole.RoleID).Any(pr => pr.DateExpired == DateTime.MinValue))
                            {
                                practitioner = null;
                                App.Settings.PractitionerID = 0;
                            }
                        }
                        procedureSelectPractitioner.Value = practitioner == null ? "None" : practitioner.DisplayName;
                    }
                    procedureSelectPractitioner.Tapped += () =>
                    {
                        Role practitionerRole = App.Data.TalrotoSql.Roles.Single(r => r.RoleDescription.Equals(nameof(OwnerType.Practitioner), StringComparison.InvariantCultureIgnoreCase));
                        UIUtil.PersonSelectDialog(this, practitionerRole.RoleID, "Select Practitioner", App.Settings.PractitionerID, (personID, displayName) =>
                        {
                            App.Settings.PractitionerID = personID;

                            procedureSelectPractitioner.Value = displayName;
                            ReleaseProceduresController();
                            root.NotifyDataSetChanged();
                        });
                    };
                    procTable.Add(procedureSelectPractitioner);
                }
                else
                {
                    App.Settings.PractitionerID = 0;
                }

                // This procedures-side Property row shares App.Settings.PropertyID with the horse
                // Property Filter, so choosing in either one changes both.
                if(App.Data.Config.ServiceProviderID != (int)ServiceProviderType.FenteNo)
                {
                    var procedureSelectProperty = CreateItem("Property", Resource.Drawable.IconGeo);
                    {
                        Person property = null;
                        int propertyID = App.Settings.PropertyID;
                        if(propertyID != 0)
                        {
                            property = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == propertyID);
                            var propertyRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals(nameof(OwnerType.Property), StringComparison.InvariantCultureIgnoreCase));
                            // Here, unlike the horse-side check, only an unexpired Property role
                            // keeps the stored property.
                            if(property == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == propertyID && pr.RoleID == propertyRole.RoleID).Any(pr => pr.DateExpired == DateTime.MinValue))
                            {
                                property = null;
                                App.Settings.PropertyID = 0;
                            }
                        }
                        procedureSelectProperty.Value = property == null ? "None" : property.DisplayName;
                    }
                    procedureSelectProperty.Tapped += () =>
                    {
                        Role propertyRole = App.Data.TalrotoSql.Roles.Single(r => r.RoleDescription.Equals(nameof(OwnerType.Property), StringComparison.InvariantCultureIgnoreCase));
                        UIUtil.PersonSelectDialog(this, propertyRole.RoleID, "Select Property", App.Settings.PropertyID, (personID, displayName) =>
                        {
                            App.Settings.PropertyID = personID;
                            procedureSelectProperty.Value = displayName;

                            root.NotifyDataSetChanged();
                        });
                    };
                    procTable.Add(procedureSelectProperty);
                }

                // The Carer row needs a Carer role and a provider other than FenteNo. The provider
                // is read from App.Config here rather than App.Data.Config.
                if(App.Data.TalrotoSql.Roles.Any(r => r.RoleDescription.Equals(nameof(OwnerType.Carer), StringComparison.OrdinalIgnoreCase))
                    && App.Config.ServiceProviderID != (int)ServiceProviderType.FenteNo)
                {
                    var carerSelect = CreateItem("Carer", "", Resource.Drawable.IconPerson);
                    {
                        Person carer = null;
                        int carerID = App.Settings.CarerID;
                        if(carerID != 0)
                        {
                            carer = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == carerID);
                            var carerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals(nameof(OwnerType.Carer), StringComparison.InvariantCultureIgnoreCase));
                            // Keeps the stored carer only if that person still has an unexpired
                            // Carer role; otherwise CarerID resets to 0.
                            if(carer == null || !App.Data.TalrotoSql.PersonRoles.Where(pr => pr.PersonID == carerID && pr.RoleID == carerRole.RoleID).Any(pr => pr.DateExpired == DateTime.MinValue))
                            {
                                carer = null;
                                App.Settings.CarerID = 0;
                            }
                        }
                        carerSelect.Value = carer == null ? "None" : carer.DisplayName;
                    }
                    carerSelect.Tapped += () =>
                    {
                        Role carerRole = App.Data.TalrotoSql.Roles.Single(r => r.RoleDescription.Equals(nameof(OwnerType.Carer), StringComparison.InvariantCultureIgnoreCase));
                        UIUtil.PersonSelectDialog(this, carerRole.RoleID, "Select Carer", App.Settings.CarerID, (carerID, carerDisplayName) =>
                        {
                            App.Settings.CarerID = carerID;
                            carerSelect.Value = carerDisplayName;
                            root.NotifyDataSetChanged();
                        });
                    };
                    procTable.Add(carerSelect);
                }

                // The Diary row is only offered on API level 11 (Honeycomb) or later.
                if(Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Honeycomb)
                {
                    var procedureTemplateListItem = CreateItem("Diary", Resource.Drawable.Icon);
                    procedureTemplateListItem.Tapped += () => DiaryActivity.Start(this);
                    procTable.Add(procedureTemplateListItem);
                }
            }

            // Treatments is independent of MainScreenShowProcedures, so the Procedures section can
            // exist with only this row.
            if(App.Data.Config.ProceduresScreenShowTreatments)
            {
                var treatmentsItem = CreateItem("Treatments", Resource.Drawable.IconPerson);
                procTable.Add(treatmentsItem);
                treatmentsItem.Tapped += () => TreatmentsActivity.Start(this);
            }

            if(procTable.Count != 0)
                root.Add(procTable);

            // Media
            var mediaTable = new TableSection(caption: "Media");
            // Recent Media and Upload Videos share one condition: documents and photos must be
            // shown and sales must not be supported.
            if(App.Data.Config.HorseScreenShowDocumentsAndPhotos && !AldeTroConfigExtensions.SalesSupported(App.Data.Config))
            {
                var recentMediaItem = CreateItem("Recent Media", Resource.Drawable.IconCamera);
                mediaTable.Add(recentMediaItem);
                recentMediaItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<RecentMediaActivity>(this);
            }

            // The voice note upload row needs both an FTP user name and a password in the
            // configuration.
            if(!string.IsNullOrEmpty(App.Data.Config.FtpUserName) && !string.IsNullOrEmpty(App.Data.Config.FtpPassword))
            {
                var uploadVoiceNotesItem = CreateItem("Upload Voice Notes", Resource.Drawable.IconMic);
                mediaTable.Add(uploadVoiceNotesItem);
                uploadVoiceNotesItem.Tapped += () => ActivityExtensions.StartActivityViaIntent<VoiceNoteUploadActivity>(this);
            }

            if(App.Data.Config.HorseScreenShowDocumentsAndPhotos && !AldeTroConfigExtensions.SalesSupported(App.Data.Config))
            {
                var uploadVideosItem = CreateItem("Upload Videos", "", Resource.Drawable.Icon);
                uploadVideosItem.Tapped += () => FormsUtil.StartActivityWithNavigation(new VideoUploadPage());
                mediaTable.Add(uploadVideosItem);
            }

            if(mediaTable.Any())
                root.Add(mediaTable);

            // Microchip Scanner
            if(MicrochipScanner.BluetoothAvailable)
            {
                var scannerTable = new TableSection("Microchip Scanner");
                // The caption is set below from the scanner's current state.
                var scannerElement = CreateItem(String.Empty, "", Resource.Drawable.IconBluetooth);
                scannerElement.Tapped += async () =>
                {
                    // location permission is required for bluetooth discovery
                    if(ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted ||
                      ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                    {
                        // Both location permissions are requested together. When granted,
                        // OnRequestPermissionsResult performs the connect toggle, so this tap does
                        // not connect.
                        ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation }, REQUEST_COARSE_LOCATION);
                    }
                    else
                        await HandleScannerConnectToggleAsync();

                    // The Bluetooth connect and scan permissions are checked after the location
                    // branch, whatever it did, and each is requested separately with the same
                    // request code.
                    if(ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.BluetoothConnect) != Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.BluetoothConnect }, REQUEST_COARSE_LOCATION);
                    }

                    if(ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.BluetoothScan) != Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.BluetoothScan }, REQUEST_COARSE_LOCATION);
                    }
                };

                // The initial caption reflects the current connection, and later changes arrive
                // through the weak handlers below.
                if(MicrochipScanner.IsScannerConnected)
                {
                    scannerElement.Caption = "Disconnect Microchip Scanner";
                    scannerElement.ImageResourceID = Resource.Drawable.IconBluetoothSignalled;
                }
                else
                {
                    scannerElement.Caption = "Connect Microchip Scanner";
                }
                scannerTable.Add(scannerElement);

                scannerElement.Tag = root; // so the handlers below don't capture the table root

                // Weak handlers let the static scanner's events update this row without keeping
                // the row, or the activity, alive. Each handler receives the element and reaches
                // the table root through its Tag.
                Talroto.WeakEvents.HookUpWeakHandlerAction(scannerElement, handler => MicrochipScanner.ScannerConnected += handler, handler => MicrochipScanner.ScannerConnected -= handler, ui =>
                {
                    ui.Caption = "Disconnect Microchip Scanner";
                    ui.ImageResourceID = Resource.Drawable.IconBluetoothSignalled;
                    try
                    {
                        ((TableRoot)ui.Tag).NotifyDataSetChanged();
                    }
                    catch(ArgumentException) { } // table not bound to view
                    catch(ObjectDisposedException) { } // activity destroyed
                });

                // On disconnect, the caption and icon return to the connect state.
                Talroto.WeakEvents.HookUpWeakHandlerAction(scannerElement, handler => MicrochipScanner.ScannerDisconnected += handler, handler => MicrochipScanner.ScannerDisconnected -= handler, ui =>
                {
                    ui.Caption = "Connect Microchip Scanner";
                    ui.ImageResourceID = Resource.Drawable.IconBluetooth;
                    try
                    {
                        ((TableRoot)ui.Tag).NotifyDataSetChanged();
                    }
                    catch(ArgumentException) { } // table not bound to view
                    catch(ObjectDisposedException) { } // activity destroyed
                });

                // A connection error restores the connect caption and icon, just as a disconnect
                // does.
                Talroto.WeakEvents.HookUpWeakHandlerAction(scannerElement, handler => MicrochipScanner.ScannerConnectionError += handler, handler => MicrochipScanner.ScannerConnectionError -= handler, ui =>
                {
                    ui.Caption = "Connect Microchip Scanner";
                    ui.ImageResourceID = Resource.Drawable.IconBluetooth;
                    try
                    {
                        ((TableRoot)ui.Tag).NotifyDataSetChanged();
                    }
                    catch(ArgumentException) { } // table not bound to view
                    catch(ObjectDisposedException) { } // activity destroyed
                });

                // A cancelled connection attempt is handled the same way as a disconnect.
                Talroto.WeakEvents.HookUpWeakHandlerAction(scannerElement, handler => MicrochipScanner.ScannerConnectionCanceled += handler, handler => MicrochipScanner.ScannerConnectionCanceled -= handler, ui =>
                {
                    ui.Caption = "Connect Microchip Scanner";
                    ui.ImageResourceID = Resource.Drawable.IconBluetooth;
                    try
                    {
                        ((TableRoot)ui.Tag).NotifyDataSetChanged();
                    }
                    catch(ArgumentException) { } // table not bound to view
                    catch(ObjectDisposedException) { } // activity destroyed
                });

                root.Add(scannerTable);
            }

            var dataTable = new TableSection("Sync");
            // When sync is enabled, an extra row uploads changes without reloading, and the reload
            // row uploads before it reloads.
            bool syncEnabled = App.Data.SyncEnabled;
            if(syncEnabled)
            {
                // For example, 3 pending changes make the subtitle read "3 changes will be
                // uploaded."
                int age = App.Data.GetPendingSyncChangeCount();
                string postText = string.Format("{0} changes will be uploaded.", age);
                var uploadChangesElement = CreateItem("Upload Changes Only", postText, Resource.Drawable.IconMagnifyingGlass);
                uploadChangesElement.Tapped += async () =>
                {
                    // After a successful upload the table is rebuilt, so the pending count and row
                    // states are current.
                    var success = await UploadChangesAsync();
                    if(success)
                        BuildTable();
                };
                dataTable.Add(uploadChangesElement);
            }

            var reloadText = syncEnabled ? "Upload Changes and Reload Data" : "Reload Data";
            var reloadItem = CreateItem(reloadText, Resource.Drawable.IconDownload);
            // DateTime.MinValue means no reload has happened yet, so no subtitle is shown.
            // Otherwise the subtitle shows day, short month and 24-hour time.
            if(App.Settings.LastDataReload != DateTime.MinValue)
            {
                reloadItem.Value = "Last refresh: " + App.Settings.LastDataReload.ToString("dd MMM HH:mm");
            }
            if(!syncEnabled)
            {
                reloadItem.Tapped += SyncReload;
            }
            else
            {
                // A reload only follows a successful upload. A failed or cancelled upload offers a
                // forced reload instead, which discards the unsent changes.
                reloadItem.Tapped += async () =>
                {
                    var success = await UploadChangesAsync();
                    if(success) 
                        SyncReload();
                    else
                    {
                        new PopUpDialog { Text = "Do you wish to abandon your changes and force-reload data (unsynchronised changes will be permanently lost)?", Buttons = { { "Proceed", SyncReload } } }.Show();
                    }
                };
            }
            dataTable.Add(reloadItem);
            root.Add(dataTable);

            // The update check is fire-and-forget and may add a section to this root later.
            CheckForUpdatesAsync(root);

            // The adapter is set after the update check starts. That check's first await hands
            // control back here, so root is usually already the adapter when the version text
            // arrives.
            ListAdapter = root;
        }

        /// <summary>
        /// Toggles the scanner: it disconnects if connected, otherwise it tries to connect. A
        /// connect failure is reported to diagnostics and not shown to the user.
        /// </summary>
        async Task HandleScannerConnectToggleAsync()
        {
            if(MicrochipScanner.IsScannerConnected)
                MicrochipScanner.DisconnectFromMicrochipScanner();
            else
            {
                try
                {
                    await MicrochipScanner.ConnectAsync();
                }
                catch(Exception ex)
                {
                    Xamarin.Insights.Report(new DiagnosticException("MicrpchipScanner.ConnectAsync failed: " + ex));
                }
            }
        }

        /// <summary>
        /// This is async void, so Android does not wait for it; the base call runs only after any
        /// awaited toggle or dialog finishes.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if(requestCode == REQUEST_COARSE_LOCATION)
            {
                // The toggle runs only if every permission in this result was granted. An empty
                // result, which Android can return when a request is interrupted, does nothing.
                if(grantResults.Length > 0 && grantResults.All(r => r == Android.Content.PM.Permission.Granted))
                    await HandleScannerConnectToggleAsync();
            }
            else
            {
                await new PopUpDialog
                {
                    Title = "Error connecting microchip scanner",
                    Text = "AldeTro needs location permissions to activate bluetooth connectivity"
                }.ShowDialogAsync();
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Downloads the published version text and, if App.NeedsUpdating says so, adds a "New
        /// version" section whose tap opens the download base URL in a browser. Any failure is only
        /// written to the console.
        /// </summary>
        async void CheckForUpdatesAsync(TableRoot root)
        {
            var aldeTroUrl = App.Flavour.VersionCheckUrlBase_Android;
            var manifestUrl = Talroto.Text.UrlUtil.Combine(aldeTroUrl, "version.txt");

            using(var client = new System.Net.WebClient()) {
                try {
                    // The blocking WebClient download runs on a pool thread, and the await resumes
                    // on the UI thread.
                    string version = await Task.Run(() => client.DownloadString(manifestUrl));

                    if(App.NeedsUpdating(version))
                    {
                        TableSection section = new TableSection("New version");
                        ImageTextCell el = new ImageTextCell(
                            caption: "A new version of AldeTro (" + version + ") is available for download.",
                            value: null
                        ) {
                            ImageResourceID = Resource.Drawable.IconBluetooth,
                        };
                        el.CaptionColor = Android.Graphics.Color.SlateGray;
                        el.Tapped += () => {
                            var rIntent = new Intent(Intent.ActionView);
                            rIntent.SetData(Android.Net.Uri.Parse(aldeTroUrl));
                            StartActivity(rIntent);
                        };
                        try
                        {
                            // The announcement URL is built by plain concatenation onto the base
                            // URL.
                            var announcementUrl = aldeTroUrl + "message.txt";
                            using(var messageClient = new System.Net.WebClient())
                            {
                                var message = await Task.Run(() => messageClient.DownloadString(announcementUrl));
                                // The announcement becomes the row's subtitle only if it has
                                // visible text and is shorter than 10000 characters. A failure
                                // here leaves the version row without a message.
                                if(!string.IsNullOrWhiteSpace(message) && message.Length < 10000)
                                {
                                    el.Value = message;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Console.WriteLine("Failed to get message {0}", ex);
                        }
                       
                        section.Add(el);
                        // The section is inserted only if this root is still the adapter. A
                        // rebuild during the download will have made root stale.
                        if(root == this.ListAdapter)
                            root.Insert(0, section);
                        root.NotifyDataSetChanged();
                    }

                } catch(Exception ex) {
                    Console.WriteLine("Version number download task failed: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Uploads the pending changes. The return value indicates whether it completed successfully.
        /// </summary>
        async System.Threading.Tasks.Task<bool> UploadChangesAsync()
        {
            // Loops until the sync succeeds, the user cancels, or the user declines to retry after
            // an error. Each attempt gets a new cancellation source and a new progress dialog.
            while(true)
            {
                try
                {
                    var cts = new CancellationTokenSource();
                    using(var b = new AlertDialog.Builder(this))
                    {
                        b.SetTitle("Uploading changes ...");
                        b.SetCancelable(true);
                        // The dialog is cancellable, so backing out of it cancels the token, and
                        // SynchroniseAsync then ends with OperationCanceledException.
                        b.SetOnCancelListener(new CustomCancelListener(cts.Cancel));
                        using(var pleaseWait = b.Create())
                        {
                            pleaseWait.Show();
                            try
                            {
                                await BasicSync.SynchroniseAsync(cts.Token);
                                // A return value of true tells the callers that every pending
                                // change was uploaded.
                                return true;
                            }
                            catch(OperationCanceledException)
                            {
                                return false;
                            }
                            finally
                            {
                                // A cancel request can only come from the cancel listener, which
                                // means the dialog has already been cancelled, so it is only
                                // dismissed on the other paths.
                                if(!cts.IsCancellationRequested)
                                {
                                    pleaseWait.Dismiss();
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any other exception offers a retry. Yes repeats the loop, and No reports
                    // failure to the caller.
                    var choice = await new ErrorDialogue("Sync failed", "Data upload failed. Retry?", ErrorDialogueButtons.YesNo, ex).ShowAsync();
                    if(choice == ErrorDialogueResult.No)
                        return false;
                }
            }
        }

        /// <summary>
        /// Disconnects the scanner, refetches all data from the web service behind a progress
        /// dialog, then replaces this activity with a new main menu built from the new data. On
        /// failure it only logs, and the current menu stays.
        /// </summary>
        async void SyncReload()
        {
            if(MicrochipScanner.IsScannerConnected)
                MicrochipScanner.DisconnectFromMicrochipScanner();

            var dataCachingDialogue = new DataCachingDialogue(this, App.Data.Config, AldeTro.Data.Refresh.DataRefreshSource.WebService);
            dataCachingDialogue.Show();
            try
            {
                await dataCachingDialogue.LoadDataAsync();

                // The new instance rebuilds everything from the refreshed data, including
                // OnCreate's config check.
                Finish();
                ActivityExtensions.StartActivityViaIntent<MainMenuActivity>(this);
            }
            catch(Exception)
            {
                Console.WriteLine("Failed to load dialogue");
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Activity_MainMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch(item.ItemId)
            {
                case Resource.Id.menuitem_logoff:
                    // Log-off asks for confirmation first when there are unsynchronised changes.
                    LogOffWithPrompt();
                    return true;

                case Resource.Id.menuitem_change_password:
                    ActivityExtensions.StartActivityViaIntent<ChangePasswordActivity>(this);
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        // We intentionally do not call the base implementation, Back on the root
        // activity should send the app to the background
        public override void OnBackPressed()
        {
            MoveTaskToBack(true);
        }

        /// <summary>
        /// With pending changes, Proceed calls LogOff and the changes are discarded. With none, it
        /// logs off at once.
        /// </summary>
        void LogOffWithPrompt()
        {
            if(App.Data.GetPendingSyncChangeCount() != 0)
            {
                new PopUpDialog
                {
                    Title = "Log off?",
                    Text = "You have un-uploaded changes pending. Are you sure you want to abandon them (the changes will be permanently lost)?",
                    Buttons = { { "Proceed", LogOff } }
                }.Show();
            }
            else
            {
                LogOff();
            }
        }

        /// <summary>
        /// Clears cached data, the config and the user settings, then the list caches, and returns
        /// to login. A null Config also sends any later OnCreate of this menu back to the login
        /// page.
        /// </summary>
        void LogOff()
        {
            App.Data.ClearCache();
            App.Data.Config = null;
            App.UserSettingsStore.SaveSettings(null);
            App.Settings.Reset();

            ReleaseSharedControllers();
            Finish();

            FormsUtil.StartActivity(this, new LoginPage());
        }

        /// <summary>
        /// Shortcut for a row with an empty value.
        /// </summary>
        ImageTextCell CreateItem(string caption, int imageID)
        {
            return CreateItem(caption, "", imageID);
        }

        /// <summary>
        /// Builds a plain image-and-text row. Callers attach Tapped handlers and may set Value
        /// later.
        /// </summary>
        ImageTextCell CreateItem(string caption, string value, int imageID)
        {
            var element = new ImageTextCell(null ,null) { ImageResourceID = imageID, Caption = caption, Value = value };
            return element;
        }
    }
}
