/*
 * UI tests that drive the app through the shared phone driver with text commands, log in as a
 * seeded user and open a horse from the horse list, then assert on the screen text each command
 * returns. The first test reads the Main and Notes tabs, follows a note's file link over HTTP, and
 * inserts a service row into the local data to check another mare's breeding line. The second
 * copies, edits and deletes a pending procedure, and after each step checks both the screen and
 * the server's copy through the web API. Each test logs off in a finally block so that the next
 * test starts from a logged-out app even when an assert fails.
 */
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using AldeTro.Tests.Host;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
	/// <summary>
	/// A horse's tabs, Main, Notes and Procedures, as a user opens them from the horse list.
	/// </summary>
	public class HorseTabsTests
	{
		/// <summary>
		/// Sends one command to the device and returns the screen text that follows it.
		/// </summary>
		static string Do(string command) => TestDevice.Phone.Execute(command);

		[Fact]
		public void MainAndNotesShowTheHorseItsOwnersBrandBreedingAndNoteLinks()
		{
			try
			{
				Session.LogIn("jane", "grange20");
				Do("tap Horses");
				var main = Do("tap Autumn Rose");
				Assert.StartsWith("== HorseTabActivity \"Autumn Rose\" ==", main);
				Assert.Contains("Tabs: [Main] | Notes | Procedures", main);
				Assert.Contains("Grange Stud Pty Ltd | 100%", main);
				Assert.Contains("Status | On farm", main);
				Assert.Contains("Property | Grange Stud Pty Ltd", main);
				Assert.Contains("Paddock | Front Paddock", main);
				Assert.Contains("G | Near side brands (image)", main);
				Assert.Contains("-- Breeding Summary --", main);
				Assert.Contains("Last Served by Midnight Express", main);

				var menu = Do("menu");
				foreach (var item in new[] { "Add procedure", "Write note", "Voice note", "Documents", "Entries", "Results", "Ownership", "SMS interested parties" })
					Assert.Contains("* " + item, menu);

				var notes = Do("tap Notes");
				Assert.Contains("Scan | In foal to Midnight Express. (ic_note_photo)", notes);
				var browser = Do("tap #0");
				// Group 1 is the quoted https address that carries fileid=7003; when nothing
				// matches, the value is empty, which the next assert rejects.
				var url = Regex.Match(browser, "\"(https://[^\"]*StreamFileOrRedirect[^\"]*fileid=7003[^\"]*)\"").Groups[1].Value;
				Assert.NotEqual("", url);
				// Fetching the link checks that it reaches the stored file's contents, not only
				// that the screen shows it.
				using (var http = new HttpClient())
					Assert.StartsWith("Vet certificate for Autumn Rose", http.GetStringAsync(url).Result);

				// A serve this season that slipped is shown with its service date.
				var served = System.DateTime.Today.AddDays(-50);
				var slipped = new ServiceDetail { ServiceDetailsID = 699, Season = 2025, MareID = 203, StallionID = 204, StallionName = "Midnight Express", Result = "Slipped", ServiceDate = served, MostRecent = true };
				// The row goes in on the main thread; the inner finally deletes it again so that
				// later tests see only the seeded data.
				MainThread.Invoke(() => App.Data.TalrotoSql.ServiceDetails.Insert(slipped));
				try
				{
					Do("back");
					Do("back");
					// The expected date uses ToShortDateString, so it follows the test machine's
					// culture just as the screen does.
					Assert.Contains("Slipped to Midnight Express - LSD was " + served.ToShortDateString(), Do("tap Bella Notte"));
				}
				finally
				{
					MainThread.Invoke(() => App.Data.TalrotoSql.ServiceDetails.Delete(slipped));
				}
			}
			finally
			{
				Session.LogOff();
			}
		}

		[Fact]
		public void APendingProcedureIsCopiedEditedAndDeleted()
		{
			try
			{
				Session.LogIn("jane", "grange20");
				Do("tap Horses");
				Do("tap Autumn Rose");
				var procedures = Do("tap Procedures");
				Assert.Contains("Pregnancy test | 28-day scan (in red)", procedures);
				Assert.Contains("Pregnancy test | In foal 15 days (disabled)", procedures);

				// The copy gets its own date, so the seeded item stays as it was for other tests.
				Do("hold 28-day scan");
				Do("choose Copy");
				Do("tap Date");
				Do("type datePicker " + System.DateTime.Today.AddDays(40).ToString("yyyy-MM-dd"));
				Do("choose OK");
				Assert.Contains("Toast: Saved!", Do("menu Save"));
				var copied = Do("back");
				Assert.Contains("-- " + System.DateTime.Today.AddDays(40).ToShortDateString() + " --", copied);
				// Two matches show that the copy was added beside the seeded item rather than
				// replacing it.
				Assert.Equal(2, Regex.Matches(copied, "Pregnancy test \\| 28-day scan \\(in red\\)").Count);

				Do("hold #0");
				Do("choose Edit");
				Do("tap Comments");
				Do("type Comments 40-day scan");
				Do("choose OK");
				var edited = Do("menu Save");
				// After the edit, #0 is the copy, and the seeded 28-day item is still listed
				// unchanged.
				Assert.Contains("#0 Pregnancy test | 40-day scan (in red)", edited);
				Assert.Contains("Pregnancy test | 28-day scan (in red)", edited);
				var stored = App.Data.WebApi.GetProceduresPending(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion, 0, false)
					.Single(p => p.Comments == "40-day scan");
				Assert.Equal(202, stored.HorseID);
				Assert.False(stored.Expired);

				Do("hold 40-day scan");
				var deleted = Do("choose Delete");
				Assert.DoesNotContain("40-day scan", deleted);
				Assert.Contains("Pregnancy test | 28-day scan (in red)", deleted);
				// Delete leaves the server row in place with Expired set, so it is still found by
				// its ID.
				Assert.True(App.Data.WebApi.GetProceduresPending(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion, 0, false)
					.Single(p => p.ProcedurePendingID == stored.ProcedurePendingID).Expired);
			}
			finally
			{
				Session.LogOff();
			}
		}
	}
}
