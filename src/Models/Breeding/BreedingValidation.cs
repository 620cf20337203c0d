/*
 * Decides whether a mare may be recorded as served in the current season. It returns false and may
 * set a message when she cannot be. The season comes from the business's Parm row, or from the
 * first Parm row if that is missing. The latest live service record must show neither a foal nor a
 * due date. A live stallion booking must also exist for that season.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data;
using AldeTro.Data.DataContext;
using AldeTro.Settings;

namespace AldeTro.Models.Breeding;

public static class BreedingValidation
{
	// Mares scanned in the current year might have a booking for the next season
	public static bool ValidateBeforeMareServed(AldeTroData data, AldeTroSettings settings, int mareID, out string message)
	{
		message = null;
		Parm parm = data.TalrotoSql.Parms.Find(settings.BusinessID) ?? data.TalrotoSql.Parms.FirstOrDefault();
		// A missing Parm row or a missing horse returns false with the message left null.
		if (parm == null)
		{
			return false;
		}
		int currentSeason = parm.Season;

		Horse horse = data.TalrotoSql.Horses.Find(mareID);
		if (horse == null)
		{
			return false;
		}

		// For service provider 468, mares whose name contains "NHT" (any case) are checked against
		// the next season, so season 10 is checked as 11.
		if (data.Config.ServiceProviderID == 468 && horse.Name.IndexOf("NHT", System.StringComparison.OrdinalIgnoreCase) != -1)
		{
			currentSeason++;
		}

		// This takes the latest non-expired service by ServiceDate. DateTime.MinValue marks an
		// unrecorded date, so any recorded FoalDate or DueDate blocks the service.
		ServiceDetail serviceDetail = ((IEnumerable<ServiceDetail>)data.TalrotoSql.ServiceDetails)
			.Where(sd => sd.MareID == mareID && sd.Season == currentSeason && !sd.Expired)
			.LastOrDefaultWithMax(sd => sd.ServiceDate);
		if (serviceDetail != null)
		{
			if (serviceDetail.FoalDate != System.DateTime.MinValue)
			{
				message = $"This Mare ({horse.Name}) is already recorded as having foaled for season {parm.Season}.";
				return false;
			}
			if (serviceDetail.DueDate != System.DateTime.MinValue)
			{
				message = $"This Mare ({horse.Name}) is already recorded as being pregnant for season {parm.Season}.";
				return false;
			}
		}

		// The mare needs at least one live booking in the season.
		if (data.TalrotoSql.StallionBookings.Where(b => b.MareID == mareID && b.Season == currentSeason && !b.Expired).FirstOrDefault() == null)
		{
			message = $"This Mare ({horse.Name}) has not been booked to a stallion for season {currentSeason}.";
			return false;
		}

		return true;
	}
}
