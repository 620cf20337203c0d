/*
 * Keeps only bookings whose EmployeeID equals BookedByID, so bookings with a null EmployeeID never
 * pass. BookingFilterBuilder adds this filter only for a positive ID.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.Bookings;

public sealed class BookedByFilter(TalrotoSqlEntityContext talrotoSql, int bookedByID) : ICollectionFilter<StallionBooking>
{
	public TalrotoSqlEntityContext TalrotoSql { get; } = talrotoSql;
	public int BookedByID { get; } = bookedByID;

	public IEnumerable<StallionBooking> Filter(IEnumerable<StallionBooking> entities)
		=> entities.Where(sb => sb.EmployeeID == BookedByID);
}
