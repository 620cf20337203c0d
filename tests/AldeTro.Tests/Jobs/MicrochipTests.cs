/*
 * Drives the microchip look-up and the scanner on the test Phone through text commands, each of
 * which returns the screen shown after it, and asserts on that text. Run and LookUp wrap the
 * Phone's command runner, and LookUp opens the search from the open screen's menu, so the horse
 * list has to be showing first. Each test logs in at its start and logs off in finally. The first
 * test also puts the renamed horse's old name back on the Server in finally, so the Server holds
 * that name again whether the test passes or fails.
 */
using System;
using System.Globalization;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The microchip jobs: the typed look-up from the horse list and the Bluetooth scanner,
    /// whose reads open the horse or go to the screen that takes them.
    /// </summary>
    public class MicrochipTests
    {
        static string Run(string command) => TestDevice.Phone.Execute(command);

        /// <summary>
        /// Opens the microchip search from the current screen's menu, types the number into the
        /// dialog and confirms with OK. The text returned is whatever the confirm leads to: a
        /// horse's tabs, a question dialog, or the list left as it was.
        /// </summary>
        static string LookUp(string chip)
        {
            Run("menu Microchip search");
            Run("type 985100010 " + chip);
            return Run("choose OK");
        }

        [Fact]
        public void MicrochipLookUpOpensTheHorseChecksTheStudbookOrAssignsTheChip()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                Run("tap Horses");
                // A chip that is already on a horse opens that horse's tabs directly, with no
                // question asked first.
                var screen = LookUp("985100010000206");
                Assert.Contains("HorseTabActivity \"Kingsford\"", screen);
                Run("back");

                // The studbook holds Bella Notte's chip under a longer name: No opens her as she
                // is, Yes renames her on the Server.
                screen = LookUp("985100010000203");
                Assert.Contains("Do you wish to update this horse's name to: Bella Notte (AUS)", screen);
                Assert.Contains("HorseTabActivity \"Bella Notte\"", Run("choose No"));
                Run("back");
                // After No, the same chip brings up the same rename question again, so the Yes
                // below answers the dialog that this look-up leaves open.
                LookUp("985100010000203");
                Assert.Contains("HorseTabActivity \"Bella Notte (AUS)\"", Run("choose Yes"));
                // Logging in again before the horse list is opened means the assertion below
                // checks the name in the list shown after that log-in, not only the tab that was
                // just open.
                Session.LogIn("jane", "grange20");
                Assert.Contains("Bella Notte (AUS) |", Run("tap Horses"));

                // This chip is on no horse here, so the app asks whether to search the studbook.
                // Yes then opens Add Horse with the studbook's name and the chip already filled
                // in.
                screen = LookUp("985100010099002");
                Assert.Contains("Would you like to search Studbook for the horse?", screen);
                screen = Run("choose Yes");
                Assert.Contains("AddHorseActivity \"Add Horse\"", screen);
                Assert.Contains("Name | Thunder Road", screen);
                Assert.Contains("Microchip | 985100010099002", screen);
                Run("back");

                // Fewer than 14 digits: the look-up does nothing.
                screen = LookUp("9851000100");
                Assert.StartsWith("== HorsesListActivity", screen);
                Assert.DoesNotContain("-- Dialog", screen);
                Run("back");

                // A UK login skips the studbook and offers to assign the chip instead.
                Session.LogIn("harry", "yard20");
                Run("tap Horses");
                screen = LookUp("985100010044401");
                Assert.Contains("-- Dialog \"Select horse?\" --", screen);
                screen = Run("choose Yes");
                Assert.Contains("ProceduresAddSelectHorse \"Select Horse\"", screen);
                screen = Run("tap Rosie");
                Assert.Contains("HorseTabActivity \"Rosie\"", screen);
                Assert.Contains("985100010044401 | Microchip", screen);
                Run("back");
                Run("back");

                // Horse Search finding the horse by the chip just assigned shows that the
                // assignment was kept, and was not only shown on the tab.
                Run("tap Horse Search");
                Run("type query 985100010044401");
                screen = Run("tap searchbutton");
                Assert.Contains("#0 Rosie | Midnight Express / Autumn Rose", screen);
            }
            finally
            {
                // Reads the horse back from the Server and saves it under the old name again. This
                // undoes the Yes rename above even when an assertion failed before this point.
                var bella = App.Data.WebApi.GetHorseById("jane", "grange20", 203, App.ClientVersion);
                bella.Name = "Bella Notte";
                App.Data.WebApi.UpdateHorse("jane", "grange20", bella, App.ClientVersion);
                Session.LogOff();
            }
        }

        [Fact]
        public void ScannerConnectsOnceAndHandsReadsToTheOpenScreen()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                // One tap must leave the menu offering Disconnect and show only the connect toast.
                // A disconnect toast in the same output would mean the tap connected and then
                // dropped the scanner.
                var screen = Run("tap Connect Microchip Scanner");
                Assert.Contains("Disconnect Microchip Scanner", screen);
                Assert.Contains("Toast: Scanner connected", screen);
                Assert.DoesNotContain("Toast: Scanner disconnected", screen);

                screen = Run("scan 985100010000206");
                Assert.Contains("HorseTabActivity \"Kingsford\"", screen);
                Run("back");
                Run("tap Entry");
                // With the Entry screen open, the read is handed to that screen, which opens
                // procedure entry on the scanned horse instead of the horse's tabs.
                screen = Run("scan 985100010000201");
                Assert.Contains("ProcedureAddActivity", screen);
                Assert.Contains("#1 Silver Comet", screen);
                Run("back");

                screen = Run("tap Disconnect Microchip Scanner");
                Assert.Contains("Toast: Scanner disconnected", screen);
                Assert.Contains("Connect Microchip Scanner", screen);
                // Once disconnected, scan gets a message back instead of a screen. Trim lets the
                // comparison ignore whitespace around the command's output.
                Assert.Equal("The microchip scanner is not connected.", Run("scan 985100010000206").Trim());

                // Granting the two location permissions that the tap asks for connects it.
                var location = new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                var granted = new[] { Android.Content.PM.Permission.Granted, Android.Content.PM.Permission.Granted };
                // Hands the grant straight to the top-level activity on the main thread, where the
                // platform would deliver the user's answer, so no permission dialog has to be
                // driven.
                AndroidHost.MainThread.Invoke(() => AldeTroApplication.TopLevelActivity.OnRequestPermissionsResult(1, location, granted));
                // show only reads back the current screen, so the Disconnect item seen here comes
                // from the grant and not from another tap.
                Assert.Contains("Disconnect Microchip Scanner", Run("show"));
                Run("tap Disconnect Microchip Scanner");

                // At a meeting the read opens the runner's trackwork, and a read there moves on to
                // the next runner.
                Session.LogIn("vet", "river10");
                Run("tap Connect Microchip Scanner");
                Run("tap Meetings");
                Run("tap #0");
                screen = Run("scan 985100010000251");
                Assert.Contains("TrackworkEntryPage \"River Star\"", screen);
                screen = Run("scan 985100010000253");
                Assert.Contains("TrackworkEntryPage \"Deep Water\"", screen);
                Assert.DoesNotContain("crashed", screen);
                // Back from the race field the page shows again; once it is closed, it takes no
                // more reads.
                Run("tap #0 " + DateTime.Today.AddDays(3).ToString("ddd d MMM yyyy", CultureInfo.InvariantCulture) + " Rosehill");
                Run("back");
                screen = Run("back");
                Assert.Contains("MeetingEntriesDetailPage", screen);
                Run("back");
                Run("back");
                // With the trackwork page closed, the read falls back to opening the horse's tabs.
                Assert.Contains("HorseTabActivity \"River Star\"", Run("scan 985100010000251"));
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
