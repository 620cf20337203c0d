/*
 * Keeps only bookings whose StallionID equals the given ID. BookingFilterBuilder adds this filter
 * as one stage only when that ID is positive.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.Bookings;

public sealed class StallionFilter(TalrotoSqlEntityContext talrotoSql, int stallionID) : ICollectionFilter<StallionBooking>
{
	public TalrotoSqlEntityContext TalrotoSql { get; } = talrotoSql;
	public int StallionID { get; } = stallionID;

	public IEnumerable<StallionBooking> Filter(IEnumerable<StallionBooking> entities)
		=> entities.Where(sb => sb.StallionID == StallionID);
}
