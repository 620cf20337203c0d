/*
 * Logs in as users of different provider types and sets each main-menu filter through its pick
 * dialog. It checks the value stored in App.Settings and which horses the horse list then shows,
 * or the runners list for State. In the first test each filter is set back to a neutral or other
 * item before the next one is tried. In the second, the owner filter stays on under the trainer
 * filter. Every test logs off in finally, and the first also restores the horse list's static view
 * field by reflection.
 */
using System;
using System.Reflection;
using AldeTro.Tests.Host;
using AldeTro.UI.Activities;
using AldeTro.UI.HorseList;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Each main-menu filter sets its setting, and the horse lists (or the runners, for the
    /// state) then show only the matching horses. Some filters are offered only to some
    /// provider types: hill is a VJ provider, coast a FenteNo one.
    /// </summary>
    public class FilterJobTests
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        /// <summary>
        /// Opens the horse list and returns it, back on the main menu.
        /// </summary>
        static string Horses()
        {
            var list = Do("tap Horses");
            Do("back");
            return list;
        }

        /// <summary>
        /// Opens a main-menu row's dialog and picks the item with that text; the tests then read
        /// the setting it stored.
        /// </summary>
        static void Pick(string row, string item)
        {
            Do("tap " + row);
            Do("choose " + item);
        }

        [Fact]
        public void BusinessTrainerBreedAndPropertyNarrowTheHorseLists()
        {
            // The horse list's view is kept for the whole process; the view chosen here is undone.
            var viewBy = typeof(ViewByBaseActivity<Horse, HorseViewBy, HorseOrderBy, HorseListItemTemplate>).GetField("ViewByAlias", BindingFlags.NonPublic | BindingFlags.Static);
            // ViewByAlias is static, so it is read with a null instance; its value is kept so that
            // the finally block can write it back.
            var view = viewBy.GetValue(null);
            try
            {
                Session.LogIn("hill", "hill601");
                var all = Horses();
                Assert.Contains("Hill Song", all);
                Assert.Contains("Lane Dancer", all);
                // Ridge Runner appears only once Ridge Farm is picked as the business.
                Assert.DoesNotContain("Ridge Runner", all);

                Pick("Business", "Ridge Farm");
                // Business Ridge Farm stores 614, the same ID that Property Filter stores for
                // Ridge Farm further down.
                Assert.Equal(614, App.Settings.BusinessID);
                var list = Horses();
                Assert.Contains("Ridge Runner", list);
                Assert.DoesNotContain("Hill Song", list);
                // Picking Hillside Stud puts the business back, so the later lists again contain
                // Hill Song.
                Pick("Business", "Hillside Stud");

                Pick("Trainer Filter", "Tom Baker");
                Assert.Equal(612, App.Settings.TrainerID);
                list = Horses();
                Assert.Contains("Hill Song", list);
                Assert.DoesNotContain("Lane Dancer", list);
                Pick("Trainer Filter", "None");

                // The breed is stored as its name, and Any Breed below widens the list again.
                Pick("Breed Filter", "Standardbred");
                Assert.Equal("Standardbred", App.Settings.Breed);
                list = Horses();
                Assert.Contains("Lane Dancer", list);
                Assert.DoesNotContain("Hill Song", list);
                Pick("Breed Filter", "Any Breed");

                Pick("Property Filter", "Ridge Farm");
                Assert.Equal(614, App.Settings.PropertyID);
                // The property filter is checked under the View by choice All horses, locations,
                // which the finally block undoes through ViewByAlias.
                Do("tap Horses");
                Do("menu View by");
                list = Do("choose All horses, locations");
                Assert.Contains("Lane Dancer", list);
                Assert.DoesNotContain("Hill Song", list);
                Do("back");

                // The Property row sets the same PropertyID as Property Filter, here 611 for
                // Hillside Stud.
                Pick("Property", "Hillside Stud");
                Assert.Equal(611, App.Settings.PropertyID);
                list = Horses();
                Assert.Contains("Hill Song", list);
                Assert.DoesNotContain("Lane Dancer", list);
            }
            finally
            {
                viewBy.SetValue(null, view);
                Session.LogOff();
            }
        }

        [Fact]
        public void OwnerAndTrainerNarrowTheHorseListOfAFenteNoProvider()
        {
            try
            {
                Session.LogIn("coast", "coast602");
                var dialog = Do("tap Meeting Filter");
                // The Acceptances meeting four days ahead must be listed before the Results
                // meeting twenty days back.
                var coming = DateTime.Today.AddDays(4).ToShortDateString() + " - Gold Coast (Acceptances), Provincial";
                Assert.True(dialog.IndexOf(coming) < dialog.IndexOf(DateTime.Today.AddDays(-20).ToShortDateString() + " - Gold Coast (Results)"));
                Do("choose " + coming);
                Assert.Contains("Meeting Filter | " + coming, Do("show"));
                var list = Horses();
                Assert.Contains("Tide Turner", list);
                Assert.Contains("Salt Spray", list);
                // With the meeting picked, Sea Breeze drops out, and it returns once the filter is
                // set to None.
                Assert.DoesNotContain("Sea Breeze", list);
                Pick("Meeting Filter", "None");
                Assert.Contains("Sea Breeze", Horses());

                dialog = Do("tap Owner Filter");
                // Ned Cove must appear exactly once in the owner dialog.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(dialog, "Ned Cove"));
                Do("choose Ned Cove");
                Assert.Equal(643, App.Settings.ManagingOwnerID);
                list = Horses();
                Assert.Contains("Tide Turner", list);
                Assert.Contains("Salt Spray", list);
                Assert.DoesNotContain("Sea Breeze", list);

                // The owner filter is left on, so this list reflects owner and trainer together.
                // Tide Turner, kept by the owner, goes once Mia Shore is the trainer.
                Pick("Trainer Filter", "Mia Shore");
                list = Horses();
                Assert.Contains("Owner Filter | Ned Cove", Do("show"));
                Assert.Contains("Salt Spray", list);
                Assert.DoesNotContain("Tide Turner", list);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void StateNarrowsTheRunnersAndTheProcedureFiltersTakeTheirPeople()
        {
            try
            {
                Session.LogIn("vet", "river10");
                // State narrows the runners, not the horse list: VIC keeps Caulfield and drops
                // Rosehill.
                Pick("State", "VIC");
                Assert.Equal("VIC", App.Settings.State);
                var runners = Do("tap Runners");
                Assert.Contains("Caulfield", runners);
                Assert.DoesNotContain("Rosehill", runners);
                Do("back");

                Pick("Carer", "Ben Carter");
                // Practitioner None stores 0, while the carer keeps its ID 156.
                Pick("Practitioner", "None");
                var menu = Do("show");
                Assert.Contains("Carer | Ben Carter", menu);
                Assert.Equal(156, App.Settings.CarerID);
                Assert.Equal(0, App.Settings.PractitionerID);
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
