/*
 * Changes a seeded horse's owners through the ownership and share screens. The tests cover the
 * rule that shares must total 100%, selling part of a share, folding a second share of one owner
 * into one, and the limits of the sell screen. The first test reads the shares back from the web
 * API, and its finally block makes share 806 current again and closes every other current share,
 * so the seed holds for the next run. The last test calls the static local-database commit
 * directly.
 */
using System;
using System.Linq;
using AldeTro.Tests.Host;
using AldeTro.UI.Activities;
using Xunit;

namespace AldeTro.Tests.Jobs
{
	/// <summary>
	/// A horse's owners are changed by adding and selling shares, and saved to the server.
	/// Kingsford (206) starts with Peter Nguyen holding 75% (share 806) and a quarter unowned.
	/// </summary>
	public class OwnershipTests
	{
		static string Do(string command) => TestDevice.Phone.Execute(command);

		static void OpenKingsfordOwnership()
		{
			Session.LogIn("jane", "grange20");
			Do("tap Horses");
			Do("tap Kingsford");
			// The horse opens with one 75% owner, so each test using this helper starts with
			// shares that fall short of 100%.
			Assert.Contains("#0 Peter Nguyen | 75% / DOP: ", Do("menu Ownership"));
		}

		/// <summary>
		/// Fills the share screen: the buyer and the percentage, then Accept.
		/// </summary>
		static string NewShare(string owner, string percent)
		{
			Do("tap Select");
			Do("choose " + owner);
			Do("tap Share (%)");
			Do("type Share " + percent);
			Do("choose OK");
			return Do("menu Accept");
		}

		[Fact]
		public void AShareIsAddedAndOneSoldAndTheMainTabShowsTheNewOwners()
		{
			try
			{
				OpenKingsfordOwnership();
				// Only 75% is owned, so saving is refused with this toast.
				Assert.Contains("Toast: Shares do not add up to 100%", Do("menu Save"));

				Do("menu Add share");
				Assert.Contains("Mary Collins | 25% / DOP: ", NewShare("Mary Collins", "25"));
				Do("tap Peter Nguyen");
				Assert.Contains("-- Current Owner --", Do("choose Sell Share"));
				// Selling 25% out of the 75% share leaves the seller with 50%, as the next asserts
				// show.
				var sold = NewShare("Grange Stud Pty Ltd", "25");
				Assert.Contains("#0 Peter Nguyen | 50% / DOP: ", sold);
				Assert.Contains("Grange Stud Pty Ltd | 25% / DOP: ", sold);

				var main = Do("menu Save");
				Assert.StartsWith("== HorseTabActivity \"Kingsford\" ==", main);
				Assert.Contains("#6 Peter Nguyen | 50%", main);
				Assert.Contains("Grange Stud Pty Ltd | 25%", main);
				Assert.Contains("Mary Collins | 25%", main);

				var shares = App.Data.WebApi.GetSharesForHorse(App.Data.Config.UserID, App.Data.Config.Password, 206, App.ClientVersion);
				// A share counts as current when its DOS is DateTime.MinValue. After the sale,
				// share 806 carries yesterday's date, and three current rows remain: 0.5 for owner
				// 105 and 0.25 each for 104 and 101. The seller's remaining 50% is therefore a row
				// other than 806.
				Assert.Equal(DateTime.Today.AddDays(-1), shares.Single(s => s.SHID == 806).DOS.Date);
				var current = shares.Where(s => s.DOS == DateTime.MinValue).ToDictionary(s => s.OID, s => s.TheShare);
				Assert.Equal(3, current.Count);
				Assert.Equal(0.5m, current[105]);
				Assert.Equal(0.25m, current[104]);
				Assert.Equal(0.25m, current[101]);
			}
			finally
			{
				// Back to the seeded owners: share 806 current again, the new ones closed.
				if (App.Data.Config != null)
				{
					// This runs only when Config is set, that is, when the login got far enough
					// for the API call to have a user.
					var shares = App.Data.WebApi.GetSharesForHorse(App.Data.Config.UserID, App.Data.Config.Password, 206, App.ClientVersion);
					foreach (var share in shares)
						share.DOS = share.SHID == 806 ? DateTime.MinValue : share.DOS == DateTime.MinValue ? DateTime.Today : share.DOS;
					App.Data.WebApi.InsertOrUpdateShares(App.Data.Config.UserID, App.Data.Config.Password, shares, App.ClientVersion);
				}
				Session.LogOff();
			}
		}

		[Fact]
		public void SharesAreCombinedPerOwnerAndLimitedToWhatTheSellerHolds()
		{
			try
			{
				OpenKingsfordOwnership();

				// A second share of the same owner is folded into one current share.
				Do("menu Add share");
				var combined = NewShare("Peter Nguyen", "25");
				// The existing 75% plus the added 25% for the same owner become one current share
				// of 100%, dated today.
				Assert.Contains("#0 Peter Nguyen | 100% / DOP: " + DateTime.Today.ToShortDateString(), combined);
				Assert.DoesNotContain("75%", combined);

				Do("tap Peter Nguyen");
				Do("choose Sell Share");
				// A sale whose buyer is the seller is refused before the amount is checked.
				Assert.Contains("Cannot sell share to same person.", NewShare("Peter Nguyen", "10"));
				Do("choose OK");
				Do("tap Share (%)");
				Do("type Share 101");
				Do("choose OK");
				// 101 is over the 100 limit, so Accept shows the range message.
				Assert.Contains("less than or equal to 100.", Do("menu Accept"));
				Do("choose OK");
				Do("back");

				var discard = Do("back");
				Assert.Contains("-- Dialog \"Discard Changes\" --", discard);
				// Discard sends nothing to the server, which still holds exactly one current share
				// at 0.75.
				Assert.StartsWith("== HorseTabActivity \"Kingsford\" ==", Do("choose Discard"));
				Assert.Equal(0.75m, App.Data.WebApi.GetSharesForHorse(App.Data.Config.UserID, App.Data.Config.Password, 206, App.ClientVersion)
					.Single(s => s.DOS == DateTime.MinValue).TheShare);
			}
			finally
			{
				Session.LogOff();
			}
		}

		[Fact]
		public void SavedSharesReplaceTheLocalRowsWithTheSameID()
		{
			try
			{
				Session.LogIn("jane", "grange20");
				var shares = App.Data.TalrotoSql.Shares;
				var count = shares.Count();
				var changed = shares.Single(s => s.SHID == 805);
				changed.TheShare = 0.3m;

				// Row 805 is replaced by its SHID and 899 is added, so the row count grows by one,
				// not by two.
				HorseModifySharesActivity.CommitSharesToLocalDB(new[] { changed, new Share { SHID = 899, HID = 203, OID = 105, TheShare = 0.1m } });

				Assert.Equal(count + 1, shares.Count());
				Assert.Equal(0.3m, shares.Single(s => s.SHID == 805).TheShare);
				Assert.Equal(105, shares.Single(s => s.SHID == 899).OID);
			}
			finally
			{
				Session.LogOff();
			}
		}
	}
}
