/*
 * Keeps only bookings for the given season. BookingFilterBuilder uses it only for a positive
 * SeasonFilter and otherwise filters to the current Parm season.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.Bookings;

public sealed class SeasonFilter(TalrotoSqlEntityContext talrotoSql, int season) : ICollectionFilter<StallionBooking>
{
	public TalrotoSqlEntityContext TalrotoSql { get; } = talrotoSql;
	public int Season { get; } = season;

	public IEnumerable<StallionBooking> Filter(IEnumerable<StallionBooking> entities)
		=> entities.Where(sb => sb.Season == Season);
}
