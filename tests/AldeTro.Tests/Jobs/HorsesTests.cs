/*
 * Drives the horse screens through the phone's text commands and checks the screen text each
 * command returns. Every test logs in, then logs off in a finally block, so a failed assertion
 * still ends the session before the next test runs. The first test walks the list's views, then
 * its age sort, its filters and the row actions. The second runs the local search and then the
 * Server search, which can add a horse, match one already held or offer a rename. The third fills
 * the add-horse form, saves it and finds the new horse in the list and in search.
 */
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The horse jobs: the horse lists by view with sort and filter, the horse search that
    /// reaches the Server and adding a horse.
    /// </summary>
    public class HorsesTests
    {
        /// <summary>
        /// Returns the whole screen as text after the command has run, so each assertion is a
        /// substring search over it.
        /// </summary>
        static string Run(string command) => TestDevice.Phone.Execute(command);

        static void AssertBefore(string screen, string first, string second)
        {
            // The Contains checks must come first: IndexOf returns -1 for a missing text, and -1 <
            // n would pass the order check wrongly.
            Assert.Contains(first, screen);
            Assert.Contains(second, screen);
            // Only first occurrences are compared, so a text that appears earlier elsewhere on the
            // screen decides the order.
            Assert.True(screen.IndexOf(first) < screen.IndexOf(second), first + " should come before " + second + ":\n" + screen);
        }

        [Fact]
        public void HorsesListShowsEachViewSortsFiltersAndOpensAHorse()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                var screen = Run("tap Horses");
                // The list opens in the owners view, and the test returns to that view before it
                // checks sort and filter.
                Assert.Contains("HorsesListActivity \"Horses (All horses, owners)\"", screen);
                // Under the name sort, rows are grouped under letter headers, so the K header must
                // come before a horse that starts with K.
                AssertBefore(screen, "-- K --", "Kingsford | Written Tycoon / Kings Lady / 7 y/o chestnut gelding / Peter Nguyen");

                // Each view the login allows: a horse it shows, and one it leaves out.
                var views = new[]
                {
                    new[] { "All horses, locations", "Spelling - Hillview Agistment", "Old Timer" },
                    new[] { "All horses in work", "Silver Comet", "Kingsford" },
                    new[] { "Horses on farm", "Rosie | Weanling - born", "Silver Comet" },
                    new[] { "Spelling or training", "Kingsford", "Rosie" },
                    new[] { "Horses on farm and brands", "14 y/o bay mare / G / 3/12", "Kingsford" },
                    new[] { "Our horses", "60% - Grange Stud Pty Ltd / 40% - Mary Collins", "Kingsford" },
                    new[] { "This season's bookings", "Booked to Midnight Express", "Rosie" },
                    new[] { "All horses by lot", "Lot 0 | Rosie", "Old Timer" },
                    new[] { "Horses with Nicknames", "Racehorse / Comet", "Old Timer" },
                    new[] { "All horses, last procedure", "Pregnancy test", "Old Timer" },
                    new[] { "Non-current horses", "Old Timer | Racehorse", "Rosie" },
                };
                // Each entry holds the menu label (which the title also shows), a text the view
                // must show and a horse it must leave out. The views are switched one after
                // another with no reset between them.
                foreach (var view in views)
                {
                    Run("menu View by");
                    screen = Run("choose " + view[0]);
                    Assert.Contains("\"Horses (" + view[0] + ")\"", screen);
                    Assert.Contains(view[1], screen);
                    Assert.DoesNotContain(view[2], screen);
                }
                // Going back to the owners view means the sort and filter checks run against the
                // full list.
                Run("menu View by");
                Run("choose All horses, owners");

                Run("menu Sort");
                screen = Run("choose Age");
                // Age headers in numeric order: as plain text "15" would sort before "2", so this
                // passes only if the age sort is numeric.
                AssertBefore(screen, "-- 2 --", "-- 15 --");
                // The trailing " |" matches only the row that starts with that name, not a row
                // that gives it as a sire.
                AssertBefore(screen, "Rosie", "Midnight Express |");

                Run("menu Filter");
                Run("choose Sex");
                screen = Run("choose Mare");
                Assert.Contains("Bella Notte", screen);
                Assert.DoesNotContain("Kingsford", screen);
                // "menu" with no argument lists the menu items, and the Filter item carries the
                // count of active filters.
                Assert.Contains("Filter (1)", Run("menu"));
                Run("menu Filter");
                // Resetting the Sex filter first means the Paddock check sees only its own filter.
                Run("choose Reset");
                Run("menu Filter");
                Run("choose Paddock");
                screen = Run("choose River Flat");
                Assert.Contains("Midnight Express", screen);
                Assert.DoesNotContain("Bella Notte", screen);
                Run("menu Filter");
                screen = Run("choose Reset");
                // Kingsford was left out by both filters, so it shows again only once every filter
                // is cleared.
                Assert.Contains("Kingsford", screen);

                // Tapping a row opens the horse's tabbed screen, whose trainer row carries the
                // change action.
                screen = Run("tap Kingsford");
                Assert.Contains("HorseTabActivity \"Kingsford\"", screen);
                Assert.Contains("Tom Baxter | Change Trainer", screen);
                Run("back");
                // "hold" is a long press, which opens the Actions dialog instead of the horse.
                screen = Run("hold Rosie");
                Assert.Contains("-- Dialog \"Actions\" --", screen);
                Assert.Contains("* Add Procedure", screen);
                Run("choose Cancel");

                // Puts the name sort back, the order the opening letter-header check expects, in
                // case the choice outlasts the screen.
                Run("menu Sort");
                Run("choose Horse name");
                Run("back");
            }
            finally
            {
                // Runs even after a failed assertion, so the next test starts logged out.
                Session.LogOff();
            }
        }

        [Fact]
        public void HorseSearchFiltersLocallyAndAddsOrMatchesServerHorses()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                Run("tap Horse Search");
                // Typing alone filters the horses already held, without the search button, and
                // rows are numbered from #0.
                var screen = Run("type query Ki");
                Assert.Contains("#0 Kingsford | Written Tycoon/Kings Lady", screen);
                Assert.DoesNotContain("Silver Comet", screen);

                // A studbook horse is not held: the app offers to add it through the Server.
                Run("type query Starlight");
                // The search button asks the Server, whose answer includes studbook horses that
                // are not held locally.
                screen = Run("tap searchbutton");
                Assert.Contains("Starlight Dancer | Zoustar / Dancing Star", screen);
                screen = Run("tap Starlight Dancer");
                Assert.Contains("-- Dialog \"Horse not in database\" --", screen);
                // Yes adds the horse through the Server and opens its tabs straight away.
                screen = Run("choose Yes");
                Assert.Contains("HorseTabActivity \"Starlight Dancer\"", screen);
                Run("back");
                screen = Run("tap searchbutton");
                // Once added, the horse is held and shows up as a numbered row when the search is
                // run again.
                Assert.Contains("#1 Starlight Dancer", screen);

                // A non-current horse of the provider is matched and kept.
                Run("type query Old Timer");
                Run("tap searchbutton");
                // A non-current horse is matched to the record already held and opens directly,
                // with no add dialog.
                screen = Run("tap Old Timer");
                Assert.Contains("HorseTabActivity \"Old Timer\"", screen);
                Run("back");

                // The studbook's unnamed foal matches Rosie, whose name differs: a rename is offered.
                Run("type query Autumn");
                Run("tap searchbutton");
                screen = Run("tap Midnight Express/Autumn Rose 24");
                Assert.Contains("Do you wish to update this horse's name to: Midnight Express/Autumn Rose 24", screen);
                // Declining the rename opens the horse under the name already held.
                screen = Run("choose No");
                Assert.Contains("HorseTabActivity \"Rosie\"", screen);
                Run("back");
                // The first back leaves the horse tabs and the second leaves the search screen.
                Run("back");

                screen = Run("tap Horses");
                Assert.Contains("Starlight Dancer | Zoustar / Dancing Star / 5 y/o bay mare", screen);
                Run("back");
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void AddHorseSavesThroughTheServerAndOpensItsTabs()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                Run("tap Horses");
                Run("menu Add horse");
                // Each entry is the field label, a space and then the value.
                foreach (var field in new[] { "Name Lucky Clover", "Sire Snitzel", "Dam Four Leaves", "Microchip 985100010055501", "Colour Bay", "Sex Filly" })
                {
                    // Takes the text before the first space, so "Name Lucky Clover" gives "Name".
                    // Labels that contain spaces (Type of Horse, Trainer) are set separately
                    // below.
                    var name = field.Substring(0, field.IndexOf(' '));
                    Run("tap " + name);
                    // The type command gets the whole entry, label and then value, while the
                    // dialog for that field is open.
                    Run("type " + field);
                    Run("choose OK");
                }
                Run("tap DOB");
                // The date picker takes the date in year-month-day form.
                Run("type datePicker 2023-09-15");
                Run("choose OK");
                Run("tap Type of Horse");
                Run("choose Racehorse");
                Run("tap Trainer");
                var screen = Run("choose Tom Baxter");
                // The form echoes each value before saving, so a field that lost its entry fails
                // here rather than after the save.
                Assert.Contains("Microchip | 985100010055501", screen);
                Assert.Contains("Trainer | Tom Baxter", screen);

                // Save goes through the Server and then opens the new horse's tabs.
                screen = Run("menu Save");
                Assert.Contains("HorseTabActivity \"Lucky Clover\"", screen);
                Assert.Contains("3 y/o bay filly", screen);
                Assert.Contains("Tom Baxter | Change Trainer", screen);
                screen = Run("back");
                // Back from the tabs lands on the horse list, which already carries the new row
                // with its parentage.
                Assert.Contains("Lucky Clover | Snitzel / Four Leaves / 3 y/o bay filly", screen);
                Run("back");

                Run("tap Horse Search");
                Run("type query Lucky");
                screen = Run("tap searchbutton");
                // The new horse is held now, so it is listed as row #0 of the search.
                Assert.Contains("#0 Lucky Clover | Snitzel / Four Leaves", screen);
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
