/*
 * Keeps bookings whose ContractPrinted date is set and falls on or before today minus the given
 * number of days. The cutoff is fixed once at construction. With 30, only contracts printed at
 * least 30 days ago pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.Bookings;

public sealed class ContractPrintedFilter(TalrotoSqlEntityContext talrotoSql, int contractPrinted) : ICollectionFilter<StallionBooking>
{
	public TalrotoSqlEntityContext TalrotoSql { get; } = talrotoSql;
	public DateTime ContractPrintedEarlierThan { get; } = DateTime.Today.AddDays(-contractPrinted);
	public int ContractPrinted { get; }

	public IEnumerable<StallionBooking> Filter(IEnumerable<StallionBooking> entities)
		=> entities.Where(sb => sb.ContractPrinted != default && sb.ContractPrinted <= ContractPrintedEarlierThan);
}
