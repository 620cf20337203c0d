/*
 * Drives the people and firms screens on the test Phone by text commands, and checks both the
 * screens' text and, through the web API, what the Server stored. Do runs a chain of commands and
 * fails the test at the first screen that reports a crash or a command that matched nothing, so a
 * broken step is caught where it happens and not at a later assertion. InOrder compares where
 * texts sit within one screen. Each test logs in, works inside try and logs off in finally. The
 * add-and-edit test also writes rows straight into the local database to set up cases that the
 * dialogs cannot create.
 */
using System;
using System.Linq;
using AldeTro.Tests.Host;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The people and firms list, person search, a person's tabs, adding and editing a
    /// person, and a person's notes with the note registry off (jane) and on (vet), driven as a
    /// user drives them on the Phone.
    /// </summary>
    public class PeopleAndFirmsTests
    {
        /// <summary>
        /// Runs the command lines in turn and returns the screen after the last one.
        /// </summary>
        static string Do(params string[] lines)
        {
            // Starts empty, so a call with no lines returns an empty string.
            var screen = "";
            foreach (var line in lines)
            {
                screen = TestDevice.Phone.Execute(line);
                // Both texts are checked after every line, not only the last one, so a long chain
                // such as the person form stops on the step that went wrong.
                Assert.DoesNotContain("crashed", screen);
                Assert.DoesNotContain("Nothing on screen matches", screen);
            }
            return screen;
        }

        /// <summary>
        /// Asserts that every text occurs in the screen and that their first occurrences come in
        /// the order given. For example, positions 5, 20, 12 sort to 5, 12, 20, which differs, so
        /// that case fails.
        /// </summary>
        static void InOrder(string screen, params string[] texts)
        {
            // IndexOf gives -1 for a missing text, and the next line fails on that before any
            // order is compared.
            var at = texts.Select(t => screen.IndexOf(t, StringComparison.Ordinal)).ToArray();
            Assert.All(at, i => Assert.True(i >= 0));
            // Two texts found at the same position still pass, because sorting keeps them equal.
            Assert.Equal(at.OrderBy(i => i), at);
        }

        [Fact]
        public void PeopleAndFirmsListViewsSortAndFilterThePeopleAndATapOpensThePerson()
        {
            Session.LogIn("jane", "grange20");
            try
            {
                var screen = Do("tap People and Firms", "menu View by", "choose Owners");
                Assert.Contains("\"People and Firms (Owners)\"", screen);
                Assert.Contains("Mary Collins", screen);
                Assert.Contains("Grange Stud Pty Ltd", screen);
                Assert.DoesNotContain("Hillview Agistment", screen);

                screen = Do("menu View by", "choose Properties");
                Assert.Contains("Hillview Agistment", screen);
                Assert.Contains("Tom Baxter", screen);
                Assert.DoesNotContain("Mary Collins", screen);

                screen = Do("menu View by", "choose Suppliers");
                Assert.Contains("#0 Equine Supplies Co", screen);
                Assert.DoesNotContain("Mary Collins", screen);
                Assert.DoesNotContain("Hillview Agistment", screen);

                screen = Do("menu View by", "choose All people and firms", "menu Sort", "choose Surname");
                // Checks the section headers as well as the names, so the sort has to group the
                // rows under their headers in this order, and not just order the names.
                InOrder(screen, "-- - --", "Hillview Agistment", "-- B --", "Tom Baxter", "Mary Collins", "Jim Walsh");

                // Reset on the filter menu must bring back people that the earlier views left out.
                screen = Do("menu Filter", "choose Reset");
                Assert.Contains("Jim Walsh", screen);

                screen = Do("tap Mary Collins");
                Assert.StartsWith("== PersonTabActivity \"Mary Collins\"", screen);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void TypingNarrowsThePersonSearchByDisplayNameAndATapOpensThePerson()
        {
            Session.LogIn("jane", "grange20");
            try
            {
                var screen = Do("tap Person Search", "type QueryTextBox gr");
                Assert.Contains("Grange Stud Pty Ltd", screen);
                Assert.Contains("Grange Veterinary Services", screen);
                Assert.DoesNotContain("Mary Collins", screen);

                // The new text replaces the query that was typed before, so the list narrows from
                // both Grange entries down to one.
                screen = Do("type QueryTextBox grange v");
                Assert.Contains("#0 Grange Veterinary Services", screen);
                Assert.DoesNotContain("Grange Stud", screen);

                screen = Do("tap Grange Veterinary Services");
                Assert.StartsWith("== PersonTabActivity \"Grange Veterinary Services\"", screen);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void APersonShowsDetailsHorsesAndNotesOnItsTabsAndHandsCallsAndMailToThePhone()
        {
            Session.LogIn("jane", "grange20");
            try
            {
                var screen = Do("tap Person Search", "type QueryTextBox mary", "tap Mary Collins");
                Assert.Contains("Collins | Surname", screen);
                Assert.Contains("Email | mary.collins@mail.example", screen);
                Assert.Contains("0412 345 678 | Mobile (preferred)", screen);
                Assert.Contains("12 Oak Street / Scone / NSW 2337 / Australia | Primary", screen);
                Assert.Contains("Prefers calls after 5pm.", screen);

                // The mail tap hands an rfc822 message to the Phone, and the call tap hands a tel:
                // dial to it. back returns to the person after each.
                screen = Do("tap mary.collins@mail.example");
                Assert.Contains("To: mary.collins@mail.example", screen);
                Assert.Contains("message/rfc822", screen);
                screen = Do("back", "tap 0412 345 678");
                Assert.Contains("Dialling tel:0412 345 678", screen);

                screen = Do("back", "tap Horses");
                Assert.Contains("Silver Comet (50%)", screen);
                Assert.Contains("Bella Notte (40%)", screen);

                screen = Do("tap Notes");
                Assert.Contains("Phone call | Mary asked about Silver Comet's next start.", screen);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void APersonIsAddedAndEditedThroughTheServerAndThePeopleListAndTabsShowIt()
        {
            Session.LogIn("jane", "grange20");
            try
            {
                Do("tap People and Firms", "menu View by", "choose All people and firms", "menu New person");
                // Saving a new person with no display name is refused with a message, and the OK
                // below closes that message so the form stays open.
                var screen = Do("menu Save");
                Assert.Contains("Display name cannot be empty.", screen);

                Do("choose OK",
                    "tap First Name", "type \"First Name\" Ann", "choose OK",
                    "tap Surname", "type Surname Lee", "choose OK",
                    "tap Company", "type Company Oakdale Farm", "choose OK",
                    "tap Display Name", "choose Other", "type \"Enter Display Name\" Oakdale Farm (Ann Lee)", "choose OK",
                    "tap Email", "type Email ann@oakdale.example", "choose OK",
                    "tap Line 1", "type \"Line 1\" 3 Creek Lane", "choose OK",
                    "tap GST Registered",
                    "tap Role", "choose Owner", "choose Supplier", "choose OK",
                    "tap Add number", "tap Description", "choose Mobile", "tap Number", "type Number 0400 111 222", "choose OK", "menu Save");
                // The chain above ends with the Save that follows the typed number. This further
                // Save is the one after which the people list shows the row as display name, then
                // name and company.
                screen = Do("menu Save");
                Assert.Contains("Oakdale Farm (Ann Lee) | Ann Lee / Oakdale Farm", screen);

                // Starting from the one mobile, the chain changes it to 0400 333 444, adds a work
                // fax ending 1000, adds a work phone ending 2000, changes that phone to end in
                // 3000, and deletes the mobile. That leaves the two numbers checked on the Server
                // below.
                screen = Do("tap Oakdale Farm (Ann Lee)", "menu Edit",
                    "tap 0400 111 222", "tap Number", "type Number 0400 333 444", "choose OK", "menu Save",
                    "tap Add number", "tap Description", "choose Fax Work", "tap Number", "type Number 02 9000 1000", "choose OK", "menu Save",
                    "tap Add number", "tap Description", "choose Phone Work", "tap Number", "type Number 02 9000 2000", "choose OK", "menu Save",
                    "tap 02 9000 2000", "tap Description", "choose Phone Work", "tap Number", "type Number 02 9000 3000", "choose OK", "menu Save",
                    "hold 0400 333 444", "choose Delete", "menu Save");
                Assert.StartsWith("== PersonTabActivity \"Oakdale Farm (Ann Lee)\"", screen);
                Assert.Contains("Oakdale Farm | Organisation", screen);
                Assert.Contains("02 9000 1000 | Fax", screen);
                Assert.Contains("3 Creek Lane", screen);
                Assert.DoesNotContain("0400", screen);

                var config = App.Data.Config;
                // Single fails if the Server holds no person with this display name, or more than
                // one, so a save that creates a duplicate also fails here.
                var person = App.Data.WebApi.GetPeople(config.UserID, config.Password, App.ClientVersion, 0).Single(p => p.DisplayName == "Oakdale Farm (Ann Lee)");
                Assert.Equal(new[] { "Ann", "Lee", "Oakdale Farm", "ann@oakdale.example" }, new[] { person.FirstName, person.Surname, person.Organisation, person.Email });
                Assert.True(person.gstRegistered);
                var numbers = App.Data.WebApi.GetCommsNumbers(config.UserID, config.Password, App.ClientVersion, 0).Where(n => n.PersonID == person.PersonID);
                // The numbers are sorted before they are compared, so the order in which the
                // Server returns them does not matter.
                Assert.Equal(new[] { "02 9000 1000", "02 9000 3000" }, numbers.Select(n => n.TheNumber).OrderBy(n => n));
                var roles = App.Data.WebApi.GetPersonRoles(config.UserID, config.Password, App.ClientVersion, 0).Where(r => r.PersonID == person.PersonID);
                Assert.Equal(new[] { 7 }, roles.Select(r => r.RoleID));

                // Edits and saves this person twice with no change. The address count checked
                // after the next log-in shows that these saves did not add copies of the address.
                Do("back", "back", "tap Person Search", "type QueryTextBox mary", "tap Mary Collins", "menu Edit", "menu Save", "menu Edit", "menu Save");
                screen = Do("back", "back", "tap Person Search", "type QueryTextBox peter", "tap Peter Nguyen", "menu Edit", "tap Role", "choose Supplier", "choose OK");
                // Choosing Supplier for this person brings up the conflict message. OK closes it,
                // and the Save that follows must leave only one unexpired role on the Server.
                Assert.Contains("cannot be an Owner and also be a Supplier", screen);
                Do("choose OK", "menu Save");
                Session.LogIn("jane", "grange20");
                screen = Do("tap Person Search", "type QueryTextBox mary", "tap Mary Collins");
                // Splitting on the address gives one more piece than there are matches. One match
                // gives two pieces, and Skip(1) leaves one, which Single accepts.
                Assert.Single(screen.Split("12 Oak Street").Skip(1));
                // The edit screen stays open here, and the steps after the local inserts use it.
                Assert.StartsWith("== PersonEditActivity", Do("menu Edit"));
                // A role with no expiry date holds DateTime.MinValue, so this filter keeps only
                // the roles still in force.
                roles = App.Data.WebApi.GetPersonRoles(config.UserID, config.Password, App.ClientVersion, 0).Where(r => r.PersonID == 105 && r.DateExpired == DateTime.MinValue);
                Assert.Equal(new[] { 1 }, roles.Select(r => r.RoleID));

                // A role the dialog does not offer stays, and a second stored address is kept.
                var familyCompany = new PersonRole { PersonRoleID = 99, PersonID = 104, RoleID = 10, DateEffective = new DateTime(2020, 1, 1) };
                var postal = new Address { AddressID = 1099, PersonID = 104, Address1 = "PO Box 7" };
                // Local-database writes go through the main thread, as the app's own access does.
                // The rows appear before the role dialog below is opened again.
                MainThread.Invoke(() =>
                {
                    App.Data.TalrotoSql.Roles.Insert(new Role { RoleID = 10, RoleDescription = "Family Company" });
                    App.Data.TalrotoSql.PersonRoles.Insert(familyCompany);
                    App.Data.TalrotoSql.Addresses.Insert(postal);
                });
                // Confirming the role dialog without a change and saving must send the inserted
                // role along with the ones the dialog shows, and the saved person keeps the
                // inserted second address.
                screen = Do("tap Role", "choose OK", "menu Save");
                Assert.StartsWith("== PersonTabActivity \"Mary Collins\"", screen);
                Assert.Contains("PO Box 7", screen);
                roles = App.Data.WebApi.GetPersonRoles(config.UserID, config.Password, App.ClientVersion, 0).Where(r => r.PersonID == 104 && r.DateExpired == DateTime.MinValue);
                // The roles are sorted before they are compared, so only the set of role ids on
                // the Server counts, not the order they arrive in.
                Assert.Equal(new[] { 1, 9, 10 }, roles.Select(r => r.RoleID).OrderBy(id => id));
                // Removes the inserted address row from the local database again, once the checks
                // that need it have passed.
                MainThread.Invoke(() => App.Data.TalrotoSql.Addresses.Delete(postal));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void PersonNotesWithoutTheRegistryAreAddedFollowedEditedAndDeleted()
        {
            Session.LogIn("jane", "grange20");
            try
            {
                Do("tap Person Search", "type QueryTextBox mary", "tap Mary Collins", "menu Add note",
                    "tap Note type", "choose Phoned",
                    "tap Subject", "type Subject Scan results", "choose OK",
                    "tap Details", "type Details Results at https://files.example/scan", "choose OK");
                // The new note is listed first, headed with today's date in the host's short date
                // format, followed by subject and details.
                var screen = Do("menu Save", "tap Notes");
                Assert.Contains("#0 " + DateTime.Today.ToShortDateString() + ": Scan results | Results at https://files.example/scan", screen);

                // Links lists the links found in the note's details, and choosing one opens it.
                screen = Do("tap #0", "choose Links", "choose https://files.example/scan");
                Assert.Contains("https://files.example/scan", screen);

                Do("back", "tap #0", "choose Edit note", "tap Subject", "type Subject Scan results (final)", "choose OK", "menu Save");
                var config = App.Data.Config;
                // StartsWith matches both the old subject and the edited one, so Single also fails
                // if the edit left a second note behind.
                var note = App.Data.WebApi.GetNotesForEntity(config.UserID, config.Password, 104, "Person", App.ClientVersion).Single(n => n.NotesSubject.StartsWith("Scan results"));
                Assert.Equal(("Scan results (final)", "Phoned"), (note.NotesSubject, note.SubType));

                screen = Do("tap #0", "choose Delete note", "choose Delete");
                Assert.DoesNotContain("Scan results", screen);
                // The deleted note has to be gone from the Server as well as from the Notes tab.
                Assert.DoesNotContain(App.Data.WebApi.GetNotesForEntity(config.UserID, config.Password, 104, "Person", App.ClientVersion), n => n.NotesSubject.StartsWith("Scan results"));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void PersonRegistryNotesAreMarkedCompleteAndIncompleteAddedWithAHorseAndDeleted()
        {
            Session.LogIn("vet", "river10");
            try
            {
                var screen = Do("tap Person Search", "type QueryTextBox lucy", "tap Lucy Hart", "tap Notes", "tap #0", "choose Mark as complete");
                // Marking the note complete shows today's date together with the logged-in user's
                // name on the note.
                Assert.Contains("Completed on: " + DateTime.Today.ToString("dd/MM/yyyy") + " by Dr Alan Reid", screen);
                var config = App.Data.Config;
                // Asks the Server again on every call, so each assertion sees the state after the
                // step just before it.
                Func<NoteRegistryNote[]> notes = () => App.Data.WebApi.GetNoteRegistryNotesForEntity(config.UserID, config.Password, 155, "Person", App.ClientVersion);
                Assert.Equal(DateTime.Today, notes().Single(n => n.NotesID == 6101).CompletedDate.Date);

                screen = Do("tap #0", "choose Mark as incomplete");
                Assert.DoesNotContain("Completed on", screen);
                // Marking it incomplete clears the completed date on the Server back to the
                // default DateTime, not to some other date.
                Assert.Equal(default(DateTime), notes().Single(n => n.NotesID == 6101).CompletedDate);

                Do("menu Add note",
                    "tap Subject", "type Subject Race plan", "choose OK",
                    "tap Details", "type Details Spring campaign\nthen the Derby", "choose OK",
                    "tap Horse", "choose River Star",
                    "tap Follow up", "tap Follow up date", "type datePicker " + DateTime.Today.AddDays(9).ToString("yyyy-MM-dd"), "choose OK");
                screen = Do("menu Save", "tap Notes");
                Assert.Contains("Race plan | Spring campaign", screen);
                var added = notes().Single(n => n.NotesSubject == "Race plan");
                // The linked horse and the follow-up date must reach the Server as chosen on the
                // form.
                Assert.Equal((251, DateTime.Today.AddDays(9)), (added.LinkHorseID, added.FollowUpDate.Date));

                // Edited, it keeps its follow-up date and one break per line.
                Do("tap #0", "choose Edit note", "tap Subject", "type Subject Race plans", "choose OK", "menu Save");
                added = notes().Single(n => n.NotesSubject == "Race plans");
                // The single line break typed between the two lines comes back from the Server as
                // one carriage return and line feed pair.
                Assert.Equal(("Spring campaign\r\nthen the Derby", DateTime.Today.AddDays(9)), (added.Notes, added.FollowUpDate.Date));

                screen = Do("tap #0", "choose Delete note", "choose Delete");
                Assert.DoesNotContain("Race plan", screen);
                // After the delete, the Server no longer holds a note with the edited subject.
                Assert.DoesNotContain(notes(), n => n.NotesSubject == "Race plans");
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
