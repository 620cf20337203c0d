using System;
using System.Linq;

using AldeTro.UI.HorseList.ListItems;

namespace AldeTro.UI.HorseList.ViewBys
{
    public partial class HorsesOnFarmViewBy
    {
        /// <summary>
        /// Builds the list item of a horse on farm with its paddock, stud category, this and last
        /// season's services and this season's booked stallion. A season of -1 and null property
        /// IDs are looked up here. When onOurProperty is false the horse is checked first and
        /// gives null unless its current location is on one of our properties; a selected
        /// property (App.Settings.PropertyID) also gives null for a horse located elsewhere. The
        /// paddock is shown only when it lies on one of our properties.
        /// </summary>
        HorseListItemTemplate GetListItem(Horse horse, int season, int[] ourPropertyIDs, bool onOurProperty)
        {
            if (season == -1)
            {
                season = Context.Parms.FirstOrDefault(p => p.Season != 0)?.Season ?? 0;
            }

            if (ourPropertyIDs == null)
            {
                ourPropertyIDs = GetOurPropertyIDs();
            }

            var location = horse.CurrentLocationID == 0 ? null : Context.Locations.FirstOrDefault(l => l.LocationID == horse.CurrentLocationID);

            if (!onOurProperty && (location == null || !ourPropertyIDs.Contains(location.PersonID)))
            {
                return null;
            }

            if (App.Settings.PropertyID != 0 && (location == null || location.PersonID != App.Settings.PropertyID))
            {
                return null;
            }

            Paddock paddock = null;
            var horsePaddock = Context.HorsePaddocks.FirstOrDefault(hp => hp.HorseID == horse.HorseID);
            if (horsePaddock != null && Context.Paddocks.TryFind(horsePaddock.PaddockID, out var p) && ourPropertyIDs.Contains(p.LocationID))
            {
                paddock = p;
            }

            var studCategory = Context.StudCategories.FirstOrDefault(sc => sc.CategoryID == horse.StudCategoryID);

            // As for this season's bookings: only the most recent, dated and unexpired services
            // count, and the last one enumerated for a season wins.
            ServiceDetail thisSeason = null;
            ServiceDetail lastSeason = null;
            foreach (var service in Context.ServiceDetails.Where(d => d.MareID == horse.HorseID))
            {
                if (service.MostRecent && service.ServiceDate != DateTime.MinValue && !service.Expired)
                {
                    if (service.Season == season)
                    {
                        thisSeason = service;
                    }
                    else if (service.Season == season - 1)
                    {
                        lastSeason = service;
                    }
                }
            }

            Horse stallion = null;
            var booking = Context.StallionBookings.Where(sb => sb.MareID == horse.HorseID)
                .FirstOrDefault(b => b.Season == season && !b.Expired && !string.Equals(b.BookingStatus, "Cancelled", StringComparison.InvariantCultureIgnoreCase));
            if (booking != null)
            {
                Context.Horses.TryFind(booking.StallionID, out stallion);
            }

            return new HorseListItemOnFarm(horse, paddock, studCategory, thisSeason, lastSeason, stallion, season);
        }
    }
}
