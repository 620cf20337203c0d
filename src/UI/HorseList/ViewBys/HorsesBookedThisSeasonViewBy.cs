/*
 * Lists brood mares that hold a live booking for the current season. Each row also carries the
 * mare's stud category, her most recent matings from this season and the previous one, and the
 * booked stallion. TestEntity narrows the shared filter to mare types. CreateScrollListItem
 * returns null for mares without a qualifying booking, and the base enumeration drops those.
 */
using System.Linq;
using AldeTro.UI.HorseList.ListItems;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace AldeTro.UI.HorseList.ViewBys
{

    public class HorsesBookedThisSeasonViewBy : HorseViewBy
    {
        /// <summary>
        /// This constant lets other code refer to this view's alias without needing an instance.
        /// </summary>
        public const string CONSTANT_ALIAS = "HorsesBookedThisSeason";

        public HorsesBookedThisSeasonViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => CONSTANT_ALIAS;

        public override string Title => "This season's bookings";

        public override HorseOrderBy[] OrderByOptions => new []
        {
            HorseOrderBy.Name,
            HorseOrderBy.CurrentStatus,
            HorseOrderBy.CurrentStatusDate,
            HorseOrderBy.StudCategory,
            HorseOrderBy.TypeOfHorse,
            HorseOrderBy.Age,
            HorseOrderBy.Stallion
        };

        public override bool TestEntity(Horse horse)
        {
            if (!base.TestEntity(horse))
            {
                return false;
            }

            // Both spellings, with or without the space, are accepted, and case is ignored.
            return string.Equals(horse.TypeOfHorse, "Brood Mare"  , System.StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(horse.TypeOfHorse, "Broodmare"   , System.StringComparison.InvariantCultureIgnoreCase);
        }

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            // The season comes from the first Parms record with a nonzero season. If no record has
            // one, season stays 0 and only bookings recorded for season 0 can match.
            var season = 0;
            foreach (var parm in Context.Parms)
            {
                if (parm.Season != 0)
                {
                    season = parm.Season;
                    break;
                }
            }

            StallionBooking booking = null;
            foreach (var b in Context.StallionBookings.Where(sb => sb.MareID == horse.HorseID))
            {
                // A booking qualifies only if it is for that season, not expired and not
                // cancelled, with case ignored on the status. The first qualifying booking found
                // is used.
                if (b.Season == season &&
                    !b.Expired     &&
                    !string.Equals(b.BookingStatus, "Cancelled", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    booking = b;
                    break;
                }
            }

            if (booking == null)
            {
                return null;
            }

            StudCategory studCategory = null;
            foreach (var sc in Context.StudCategories)
            {
                if (sc.CategoryID == horse.StudCategoryID)
                {
                    studCategory = sc;
                    break;
                }
            }

            ServiceDetail lastMating = null;
            ServiceDetail previousMating = null;

            Horse stallion = null;

            // Only services flagged most recent, with a real date and not expired, are considered.
            // For example, with season 10, a season-10 service becomes the last mating and a
            // season-9 service the previous mating. There is no break, so if several match, the
            // last one enumerated wins.
            foreach (var service in Context.ServiceDetails.Where(d => d.MareID == horse.HorseID))
            {
                if (service.MostRecent && 
                    service.ServiceDate != System.DateTime.MinValue &&
                    !service.Expired)
                {
                    if (service.Season == season)
                    {
                        lastMating = service;
                    }
                    else if (service.Season == season - 1)
                    {
                        previousMating = service;
                    }
                }
            }

            // The stallion stays null if the booked stallion ID matches none of the context's
            // horses, but the row is still built.
            foreach (var h in Context.Horses)
            {
                if (h.HorseID == booking.StallionID)
                {
                    stallion = h;
                    break;
                }
            }

            return new HorseListItemOnFarm(horse,
                                           null,
                                           studCategory,
                                           lastMating,
                                           previousMating,
                                           stallion,
                                           season);
        }
    }
}
