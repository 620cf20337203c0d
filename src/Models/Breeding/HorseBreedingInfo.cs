/*
 * Builds breeding summaries for one mare from a data context. GetBreedingDescription and
 * GetBreedingInfo share the same steps. Each picks a season and takes the MostRecent, served,
 * non-expired service record for that season and the season before. Each then takes the first
 * live, non-cancelled booking, resolves its stallion and looks up the employee who booked it in
 * App.Data. The description hands these to HorseListItemOnFarm.GetBreedingStatus, while
 * GetBreedingInfo returns them raw. GetBookedToDetails builds a single line from the booking, the
 * service result and the scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talroto.Text;
using AldeTro.Data.DataContext;
using AldeTro.UI.HorseList.ListItems;
using AldeTro.Util;

namespace AldeTro.Models.Breeding;

public static class HorseBreedingInfo
{
	/// <summary>
	/// Passing season 0 derives the season from Parm rows. The method returns null when no positive
	/// season exists.
	/// </summary>
	public static string GetBreedingDescription(Horse horse, TalrotoSqlEntityContext talrotoSql, bool includeBookedBy = true, int season = 0)
	{
		int currentSeason = 0;
		if (season == 0)
		{
			// This keeps the last Parm with a positive Season, not the highest. Parm rows with
			// seasons 12 then 11 give 11.
			foreach (Parm parm in talrotoSql.Parms)
			{
				if (parm.Season > 0)
				{
					currentSeason = parm.Season;
				}//if
			}//foreach
		}
		else
		{
			currentSeason = season;
		}
		if (currentSeason == 0) { return null; }

		ServiceDetail currentSeasonServiceDetail = null;
		ServiceDetail priorSeasonServiceDetail = null;
		Horse stallion = null;

		// Records with ServiceDate MinValue are skipped as never served. If several rows match one
		// season, the last one enumerated wins.
		foreach (ServiceDetail d in talrotoSql.ServiceDetails.DbQuery().Where(d => d.MareID == horse.HorseID))
		{
			if (d.MostRecent && d.ServiceDate != DateTime.MinValue && !d.Expired)
			{
				if (d.Season == currentSeason)
				{
					currentSeasonServiceDetail = d;
				}
				if (d.Season == currentSeason - 1)
				{
					priorSeasonServiceDetail = d;
				}
			}
		}
		StallionBooking booking = null;
		Person bookedBy = null;
		// Only the first live booking is used, because the loop breaks after it either way. A null
		// or non-positive EmployeeID leaves bookedBy null.
		foreach (StallionBooking sb in talrotoSql.StallionBookings.Where(sb => sb.MareID == horse.HorseID))
		{
			if (sb.Season == currentSeason && !sb.Expired && !string.Equals(sb.BookingStatus, "Cancelled", StringComparison.InvariantCultureIgnoreCase))
			{
				booking = sb;
				if (sb.EmployeeID == null || sb.EmployeeID <= 0)
				{
					break;
				}
				// People are read from App.Data, not from the talrotoSql passed in.
				bookedBy = App.Data.TalrotoSql.People.DbQuery().Where(p => p.PersonID == sb.EmployeeID).FirstOrDefault();
				break;
			}
		}

		if (booking != null)
		{
			// TryFind leaves stallion null when the booked stallion is not found.
			talrotoSql.Horses.TryFind(booking.StallionID, out stallion);
		}

		// When includeBookedBy is false, null is passed in place of the person.
		string[] breedingStatus = HorseListItemOnFarm.GetBreedingStatus(horse, currentSeasonServiceDetail, priorSeasonServiceDetail, stallion, currentSeason, includeBookedBy ? bookedBy : null);
		string breedingDescription = TextUtil.JoinNonEmpty(Environment.NewLine, breedingStatus);

		return breedingDescription;
	}
	
	/// <summary>
	/// Returns the same pieces as the description does, but takes the highest Parm season. With no
	/// positive season, every item but the zero season is null.
	/// </summary>
	public static (int currentSeason, ServiceDetail currentSeasonServiceDetail, ServiceDetail priorSeasonServiceDetail, Horse stallion, StallionBooking booking, Person bookedBy) GetBreedingInfo(Horse horse, TalrotoSqlEntityContext talrotoSql)
	{
		int currentSeason = 0;
		foreach (Parm parm in talrotoSql.Parms)
		{
			if (parm.Season > currentSeason)
			{
				currentSeason = parm.Season;
			}
		}
		if (currentSeason == 0) return (currentSeason, null, null, null, null, null);

		ServiceDetail currentSeasonServiceDetail = null;
		ServiceDetail priorSeasonServiceDetail = null;
		Horse stallion = null;

		foreach (ServiceDetail d in ((IEnumerable<ServiceDetail>)talrotoSql.ServiceDetails).Where(d => d.MareID == horse.HorseID))
		{
			if (d.MostRecent && d.ServiceDate != DateTime.MinValue && !d.Expired)
			{
				if (d.Season == currentSeason)
				{
					currentSeasonServiceDetail = d;
				}
				if (d.Season == currentSeason - 1)
				{
					priorSeasonServiceDetail = d;
				}
			}
		}
		StallionBooking booking = null;
		Person bookedBy = null;
		foreach (StallionBooking sb in talrotoSql.StallionBookings.Where(sb => sb.MareID == horse.HorseID))
		{
			if (sb.Season == currentSeason && !sb.Expired && !string.Equals(sb.BookingStatus, "Cancelled", StringComparison.InvariantCultureIgnoreCase))
			{
				booking = sb;
				if (sb.EmployeeID == null || sb.EmployeeID <= 0)
				{
					break;
				}
				// SingleOrDefault throws if two people share this PersonID.
				bookedBy = ((IEnumerable<Person>)App.Data.TalrotoSql.People).SingleOrDefault(p => p.PersonID == sb.EmployeeID);
				break;
			}
		}

		if (booking != null)
		{
			talrotoSql.Horses.TryFind(booking.StallionID, out stallion);
		}

		return (currentSeason, currentSeasonServiceDetail, priorSeasonServiceDetail, stallion, booking, bookedBy);
	}

	/// <summary>
	/// Returns an empty string when no season exists. It returns the fixed no-booking text when
	/// there is no live booking or its stallion is not found. Otherwise it describes the service
	/// state against that booking.
	/// </summary>
	public static string GetBookedToDetails(Horse horse, TalrotoSqlEntityContext talrotoSql)
	{
		int currentSeason = 0;
		foreach (Parm parm in talrotoSql.Parms)
		{
			if (parm.Season > currentSeason)
			{
				currentSeason = parm.Season;
			}
		}
		if (currentSeason == 0) return string.Empty;

		StallionBooking booking = null;
		// There is no break here, so the last matching booking wins, unlike the first-match loops
		// above.
		foreach (StallionBooking sb in talrotoSql.StallionBookings.Where(sb => sb.MareID == horse.HorseID))
		{
			if (sb.Season == currentSeason && !sb.Expired && !string.Equals(sb.BookingStatus, "Cancelled", StringComparison.InvariantCultureIgnoreCase))
			{
				booking = sb;
			}
		}

		Horse stallion = null;
		if (booking != null)
		{
			talrotoSql.Horses.TryFind(booking.StallionID, out stallion);
		}

		if (stallion != null)
		{
			ServiceDetail currentSeasonServiceDetail = null;
			foreach (ServiceDetail d in ((IEnumerable<ServiceDetail>)talrotoSql.ServiceDetails).Where(d => d.MareID == horse.HorseID))
			{
				if (d.MostRecent && d.ServiceDate != DateTime.MinValue && !d.Expired)
				{
					if (d.Season == currentSeason)
					{
						currentSeasonServiceDetail = d;
					}
				}
			}

			DateTime serviceDate = DateTime.MinValue;
			DateTime dueDate = DateTime.MinValue;
			string result = string.Empty;
			// lastServedBy comes from the service record while this comes from the booking, so the
			// two names differ when the mare was re-booked.
			string nowBookedTo = stallion.Name;	// the mare might have been re-booked to another stallion... this would be the current booking
			if (currentSeasonServiceDetail != null)
			{
				// note:  there was a bug where the Booked To would show the last booking info if the mare had been re-booked -
				//		- this was because the BookedTo details were a descendant of this service detail rather than the stallion
				//		- but it is correct to show the DETAILS (SERVICE detail) from the LAST STALLION used
				//			- i.e. the horse could have been re-booked to use ANOTHER STALLION
				//					- if that HAS happened, then the details of the PRIOR stallion MUST be shown (at service detail level)
				//						- i.e. 'Midnight's Lantern' (from a booking which has become expired) must be shown, along AS WELL as the booked to info

				// side-effect: for horses on the farm this will NOT show the booking at a different stallion, which is perhaps NOT correct, e.g, filly

				serviceDate = currentSeasonServiceDetail.ServiceDate;
				dueDate = currentSeasonServiceDetail.DueDate;
				result = currentSeasonServiceDetail.Result;
			}

			// A Slipped result is only reported when a service date exists; the date shown is the
			// last service date.
			if (string.Equals(result, "Slipped", StringComparison.OrdinalIgnoreCase) && serviceDate != DateTime.MinValue)
			{
				return "Slipped to " + nowBookedTo + " - LSD was " + serviceDate.ToShortDateString();
			}

			if (serviceDate != DateTime.MinValue)
			{
				string lastServedBy = string.Empty;
				DateTime earlyScanDate = DateTime.MinValue;
				DateTime midScanDate = DateTime.MinValue;
				DateTime day45ScanDate = DateTime.MinValue;
				DateTime day60ScanDate = DateTime.MinValue;
				bool earlyScanResult = false;
				bool midScanResult = false;
				bool day45ScanResult = false;
				bool day60ScanResult = false;
				if (currentSeasonServiceDetail != null)
				{ 
					lastServedBy = currentSeasonServiceDetail.StallionName;
					serviceDate = currentSeasonServiceDetail.ServiceDate;
					earlyScanDate = currentSeasonServiceDetail.EarlyScanDate;
					midScanDate = currentSeasonServiceDetail.MidScanDate;
					day45ScanDate = currentSeasonServiceDetail.Day45ScanDate;
					day60ScanDate = currentSeasonServiceDetail.Day60ScanDate;
					earlyScanResult = currentSeasonServiceDetail.EarlyScanResult;
					midScanResult = currentSeasonServiceDetail.MidScanResult;
					day45ScanResult = currentSeasonServiceDetail.Day45ScanResult;
					day60ScanResult = currentSeasonServiceDetail.Day60ScanResult;
				}

				// count days
				int daysSinceLastMated = 0;
				if (serviceDate != DateTime.MinValue)
				{
					// Counts whole days between midnights. A mare served 10 days before today
					// shows "10 days ago".
					daysSinceLastMated = DateTime.Today.Subtract(serviceDate.Date).Days;
				}

				StringBuilder sb = new StringBuilder("Last " + Translator.Served + " by " + lastServedBy + " on " + serviceDate.ToShortDateString() + " (" + daysSinceLastMated.ToString() + " days ago)");
				// Precedence runs from a due date, to Flushed, Missed and Barren, and finally to
				// the scan status. A recorded due date hides every result text.
				if (dueDate != DateTime.MinValue)
				{
					sb.Append(" - foal due on ").Append(dueDate.ToShortDateString());
				}
				else if (string.Equals(result, "Flushed", StringComparison.OrdinalIgnoreCase))
				{
					sb.Append(" - **  SINCE FLUSHED **");
				}
				else if (string.Equals(result, "Missed", StringComparison.OrdinalIgnoreCase))
				{
					sb.Insert(0, "** Missed ** ");

					// The new stallion is named only when the two names differ, ignoring case.
					if (!string.Equals(nowBookedTo, lastServedBy, StringComparison.OrdinalIgnoreCase))
					{
						sb.Append(" ** Mare now booked to ").Append(nowBookedTo).Append(" **");
					}
				}
				else if (string.Equals(result, "Barren", StringComparison.OrdinalIgnoreCase))
				{
					sb.Insert(0, "** Barren ** ");
				}
				else
				{
					string scannedStatus = string.Empty;
					// Any recorded scan with a false result wins over positive ones. A negative
					// early scan with a positive day-45 scan shows "scanned negative".
					if ((earlyScanResult == false && earlyScanDate != DateTime.MinValue) ||
						(midScanResult == false && midScanDate != DateTime.MinValue) ||
						(day45ScanResult == false && day45ScanDate != DateTime.MinValue) ||
						(day60ScanResult == false && day60ScanDate != DateTime.MinValue))
					{
						scannedStatus = "scanned negative";
					}
					else if ((earlyScanResult == true && earlyScanDate != DateTime.MinValue) ||
						(midScanResult == true && midScanDate != DateTime.MinValue) ||
						(day45ScanResult == true && day45ScanDate != DateTime.MinValue) ||
						(day60ScanResult == true && day60ScanDate != DateTime.MinValue))
					{
						scannedStatus = "scanned positive";
					}
					// The date shown is from the latest recorded stage, checked from day 60 down
					// to early. Because any recorded date also has a result, the status text is
					// never empty when a date is appended.
					DateTime scanDate = DateTime.MinValue;
					if (day60ScanDate != DateTime.MinValue)
					{
						scanDate = day60ScanDate;
					}
					else if (day45ScanDate != DateTime.MinValue)
					{
						scanDate = day45ScanDate;
					}
					else if (midScanDate != DateTime.MinValue)
					{
						scanDate = midScanDate;
					}
					else if (earlyScanDate != DateTime.MinValue)
					{
						scanDate = earlyScanDate;
					}
					if (scanDate != DateTime.MinValue)
					{
						scannedStatus += " on " + scanDate.ToShortDateString() + " (" + DateTime.Today.Subtract(scanDate.Date).Days.ToString() + " days ago)";
					}
					if (!string.IsNullOrEmpty(scannedStatus))
					{
						sb.Append(" - ").Append(scannedStatus);
					}
				}
				return sb.ToString();
			}
			else
			{
				// The booking exists but no service date is recorded for this season.
				return "Booked to " + nowBookedTo + " (not yet " + Translator.Served.ToLower() + ")";
			}
		}

		return "No booking for the current season";
	}
}
