/*
 * Opens race fields in three ways, from the Runners list, a horse's Entries and its Results, and
 * checks that the horse the list came from is shown in red. The vet test first sees runners from
 * every state, then narrows them with the Trainer Filter and State choices before opening a field
 * and going from a runner to its horse page.
 */
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
	/// <summary>
	/// Runners from the main menu, a horse's entries and results from its tabs' menu, and a
	/// race's field with the horse's entry in red.
	/// </summary>
	public class RacingTests
	{
		static string Do(string command) => TestDevice.Phone.Execute(command);

		[Fact]
		public void RunnersEntriesAndResultsOpenTheFieldWithTheHorseMarked()
		{
			try
			{
				Session.LogIn("jane", "grange20");
				var runners = Do("tap Runners");
				Assert.StartsWith("== RunnersActivity \"Runners\" ==", runners);
				Assert.Contains("Randwick --", runners);
				Assert.Contains("#0 Silver Comet | R5 Highway Handicap 1400m / No. 4, 14:35", runners);
				Do("back");

				Do("tap Horses");
				Do("tap Silver Comet");
				var entries = Do("menu Entries");
				Assert.StartsWith("== HorseEntriesActivity \"Fields\" ==", entries);
				Assert.Contains("#0 Silver Comet | R5 Highway Handicap 1400m / No. 4, 14:35", entries);
				var field = Do("tap #0");
				Assert.Contains("FieldsDetailsTitle TextView \"R5 Highway Handicap - Randwick", field);
				Assert.Contains("FieldsDetailsPrizeMoney TextView \"$150,000\"", field);
				Assert.Contains("#0 4. Silver Comet | Trainer: Tom Baxter / Snitzel x Comet Tail / Grey Gelding (in red)", field);
				// Two backs leave the field and the entries list and return to the horse's tabs,
				// which hold the Results menu item.
				Do("back");
				Do("back");

				var results = Do("menu Results");
				Assert.StartsWith("== HorseResultsActivity \"Results\" ==", results);
				Assert.Contains("#0 1st Silver Comet | R3 Maiden Plate 1200m / No. 2, 13:10", results);
				field = Do("tap #0");
				Assert.Contains("#0 2. Silver Comet | Finished 1st / Trainer: Tom Baxter / Snitzel x Comet Tail / Grey Gelding (in red)", field);
				// A second horse of the same user in the same field is marked disabled, not red;
				// only the horse whose results were opened is red.
				Assert.Contains("#1 7. Kingsford | Finished 5th / Trainer: Tom Baxter / Written Tycoon x Kings Lady / Chestnut Gelding (disabled)", field);
			}
			finally
			{
				Session.LogOff();
			}
		}

		[Fact]
		public void AVetSeesTheRunnersOfTheTrainerAndStateChosen()
		{
			try
			{
				Session.LogIn("vet", "river10");
				var all = Do("tap Runners");
				Assert.Contains("Quiet Achiever | R6 Fillies and Mares Maiden 1100m", all);
				Assert.Contains("Caulfield --", all);
				Do("back");

				Do("tap Trainer Filter");
				Do("choose Kate Morgan");
				Do("tap State");
				Do("choose NSW");
				var chosen = Do("tap Runners");
				Assert.Contains("#0 River Star | R4 Benchmark 78 Handicap 1500m / No. 3, 13:40", chosen);
				Assert.Contains("#1 Deep Water | R4 Benchmark 78 Handicap 1500m / No. 7, 13:40", chosen);
				// With both filters set, runners of other trainers and other states are gone,
				// including the Caulfield meeting listed before.
				Assert.DoesNotContain("Quiet Achiever", chosen);
				Assert.DoesNotContain("Caulfield", chosen);

				var field = Do("tap Deep Water");
				Assert.Contains("#0 3. River Star | Trainer: Kate Morgan / Pierro x Star River / Bay Gelding (disabled)", field);
				Assert.Contains("#1 7. Deep Water | Trainer: Kate Morgan / Extreme Choice x Still Waters / Brown Colt (in red)", field);
				// Tapping a runner in the field opens that horse's tabs page.
				Assert.StartsWith("== HorseTabActivity \"Deep Water\" ==", Do("tap #1"));
			}
			finally
			{
				Session.LogOff();
			}
		}
	}
}
