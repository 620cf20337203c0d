/*
 * Lists every horse that passes the shared filter with its current location, that location's
 * status and the person who owns it. When a property is chosen in settings, only horses located on
 * that property are kept. Otherwise, horses without a location still get a row with empty location
 * details.
 */
using System.Linq;
using AldeTro.Models;
using AldeTro.UI.HorseList.ListItems;

namespace AldeTro.UI.HorseList.ViewBys
{
    public class HorsesLocationsViewBy : HorseViewBy
    {
        public HorsesLocationsViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => "AllHorsesByLocation";

        public override string Title
        {
            get
            {
                var breed = App.Settings.Breed;
                var animalTypePlural = string.IsNullOrEmpty(breed)                
                ?
                App.Data.Config.AnimalTypePlural().ToLower()
                :
                breed.ToLower().Pluralise();
                // Two switches give four titles. For example, with an empty breed, animal type
                // "Horses", a trainer set and property ID 0, the title is "Trainer's horses,
                // locations".
                if (App.Settings.TrainerID == 0 && PropertyID == 0)
                {
                    return "All " + animalTypePlural + ", locations";
                }
                else if (App.Settings.TrainerID == 0)
                {
                    return animalTypePlural.CapitaliseFirstLetter() + ", locations (selected property)";
                }
                else if (PropertyID == 0)
                {
                    return "Trainer's " + animalTypePlural + ", locations";
                }
                else
                {
                    return "Trainer's " + animalTypePlural + " (selected property)";
                }
            }
        }

        public override HorseOrderBy[] OrderByOptions => new []
        {
            HorseOrderBy.Name,
            HorseOrderBy.Sire,
            HorseOrderBy.Dam,
            HorseOrderBy.Location,
            HorseOrderBy.PropertyName,
            HorseOrderBy.Age
        };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            var location = Context.Locations.FirstOrDefault(l => l.LocationID == horse.CurrentLocationID);

            // There are three cases. No location and no chosen property give a bare row. A chosen
            // property drops horses located elsewhere or without a location. In every remaining
            // case the location is non-null, and the lookups below rely on that.
            if (location == null && App.Settings.PropertyID == 0)
            {
                return new HorseListItemLocation(horse, null, null, null);
            }
            else if ( App.Settings.PropertyID != 0 )
            {
                if ( location == null || location.PersonID != App.Settings.PropertyID )
                {
                    return null;
                }
            }
            
            LocationStatus locationStatus = null;
            Person property = null;

            // The status and owner stay null when their ID is 0 or no record matches. Unlike the
            // in-work view, this view builds the row regardless.
            if (location.StatusID != 0)
            {
                foreach (var ls in Context.LocationStatuses)
                {
                    if (ls.StatusID == location.StatusID)
                    {
                        locationStatus = ls;
                        break;
                    }
                }
            }

            if (location.PersonID != 0)
            {
                foreach (var p in Context.People)
                {
                    if (p.PersonID == location.PersonID)
                    {
                        property = p;
                        break;
                    }
                }
            }

            var listItem = new HorseListItemLocation(horse, 
                                                     location,
                                                     locationStatus, 
                                                     property);

            return listItem;
        }
    }
}
