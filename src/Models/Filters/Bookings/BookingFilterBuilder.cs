/*
 * Turns the booking filter choices in settings into one combined filter over stallion bookings.
 * FromSettings copies the settings into properties. Build then combines one stage per set
 * criterion with MustSatisfyAll, so a booking must pass every stage. When no season is chosen, the
 * current season from Parm is used instead, and expired bookings are always excluded. The two
 * static counters read App.Settings, not the settings given to FromSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data;
using AldeTro.Settings;

namespace AldeTro.Models.Filters.Bookings;

public sealed class BookingFilterBuilder(AldeTroData data) : EntityFilterBuilder<StallionBooking>(data)
{

	#region static
	public static BookingFilterBuilder FromSettings(AldeTroData data, AldeTroSettings settings)
	{
		return new BookingFilterBuilder(data)
		{
			AccountManager = settings.AccountManager,
			AgentID = settings.AgentID,
			BookedByID = settings.BookedByID,
			ContractPrinted = settings.ContractPrintedFilter,
			OwnerID = settings.OwnerID,
			StallionID = settings.StallionID,
			SeasonFilter = settings.SeasonFilter
		};
	}

	/// <summary>
	/// This agrees with NumberOfActiveFilters() &gt; 0, since both test the same seven settings.
	/// </summary>
	public static bool HasActiveFilter()
	{
		AldeTroSettings settings = App.Settings;
		return !string.IsNullOrEmpty(settings.AccountManager) ||
			settings.AgentID > 0 ||
			settings.BookedByID > 0 ||
			settings.ContractPrintedFilter > 0 ||
			settings.OwnerID > 0 ||
			settings.StallionID > 0 ||
			settings.SeasonFilter > 0;
	}

	/// <summary>
	/// Each set criterion counts once; AgentID 5 plus SeasonFilter 12 gives 2. The default season
	/// and expiry stages are not counted.
	/// </summary>
	public static int NumberOfActiveFilters()
	{
		AldeTroSettings settings = App.Settings;
		int numberOfActiveFilters = 0;
		if (!string.IsNullOrEmpty(settings.AccountManager)) { numberOfActiveFilters++; }
		if (settings.AgentID > 0) { numberOfActiveFilters++; }
		if (settings.BookedByID > 0) { numberOfActiveFilters++; }
		if (settings.ContractPrintedFilter > 0) { numberOfActiveFilters++; }
		if (settings.OwnerID > 0) { numberOfActiveFilters++; }
		if (settings.StallionID > 0) { numberOfActiveFilters++; }
		if (settings.SeasonFilter > 0) { numberOfActiveFilters++; }
		return numberOfActiveFilters;
	}
	#endregion static

	#region properties
	public string AccountManager { get; set; }
	public int AgentID { get; set; }
	public int BookedByID { get; set; }
	public int ContractPrinted { get; set; }
	public int OwnerID { get; set; }
	public int StallionID { get; set; }
	public int SeasonFilter { get; set; }
	#endregion properties

	public override ICollectionFilter<StallionBooking> Build()
		=> CollectionFilter.MustSatisfyAll(EnumerateFilterStages().ToArray());

	/// <summary>
	/// The stages are produced lazily and created only when Build enumerates them with ToArray.
	/// </summary>
	private IEnumerable<ICollectionFilter<StallionBooking>> EnumerateFilterStages()
	{
		if (!string.IsNullOrEmpty(AccountManager))
		{
			yield return new AccountManagerFilter(Data.TalrotoSql, AccountManager);
		}
		if (AgentID > 0)
		{
			yield return new AgentFilter(Data.TalrotoSql, AgentID);
		}
		if (BookedByID > 0)
		{
			yield return new BookedByFilter(Data.TalrotoSql, BookedByID);
		}
		if (ContractPrinted > 0)
		{
			yield return new ContractPrintedFilter(Data.TalrotoSql, ContractPrinted);
		}
		if (OwnerID > 0)
		{
			yield return new OwnerFilter(Data.TalrotoSql, OwnerID);
		}
		if (StallionID > 0)
		{
			yield return new StallionFilter(Data.TalrotoSql, StallionID);
		}
		if (SeasonFilter > 0)
		{
			yield return new SeasonFilter(Data.TalrotoSql, SeasonFilter);
		}
		else
		{
			// At least one Parm row must exist here, because parm is read without a null check.
			Parm parm = Data.TalrotoSql.Parms.Find(App.Settings.BusinessID)
				?? Data.TalrotoSql.Parms.FirstOrDefault();

			int currentSeason = parm.Season;

			// currentSeason is captured when the stage is created, so later Parm changes do not
			// affect this filter.
			yield return CollectionFilter.FromPredicate<StallionBooking>(sb => sb.Season == currentSeason);
		}

		// This stage is always added last, so expired bookings never pass whatever the settings.
		yield return CollectionFilter.FromPredicate<StallionBooking>(sb => !sb.Expired);
	}
}
