/*
 * Lists horses whose current location has a status whose Property is "training", optionally
 * limited to the property chosen in settings. Rows come from the base enumeration, so each horse
 * must first pass the shared filter. CreateScrollListItem then returns null for any horse with no
 * location, located outside the chosen property, or not in training. Subclasses can change the
 * status rule by overriding TestLocationStatus.
 */
using System;
using System.Linq;
using AldeTro.UI.HorseList.ListItems;
using Xamarin.Forms;

namespace AldeTro.UI.HorseList.ViewBys
{



    public class HorsesInWorkViewBy : HorseViewBy
    {
        public HorsesInWorkViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => "HorsesInWork";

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
                // Two switches give four titles. With trainer ID 0 and property ID 0 the title is
                // "All horses in work"; with both set it is "Trainer's horses in work (selected
                // property)". PropertyID is 0 unless the service provider ID is 56, so the
                // "(selected property)" suffix only appears in that case.
                if (App.Settings.TrainerID == 0 && PropertyID == 0)
                {
                    return "All " + animalTypePlural + " in work";
                }
                else if (App.Settings.TrainerID == 0)
                {
                    return animalTypePlural.CapitaliseFirstLetter() + " in work (selected property)";
                }
                else if (PropertyID == 0)
                {
                    return "Trainer's " + animalTypePlural + " in work";
                }
                else
                {
                    return "Trainer's " + animalTypePlural + " in work (selected property)";
                }
            }
        }

        public override HorseOrderBy[] OrderByOptions => new[]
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
            if (location == null)
            {
                return null;
            }

            // This check reads App.Settings.PropertyID directly rather than the base PropertyID,
            // so the property limit applies whatever the service provider ID is.
            if (App.Settings.PropertyID != 0)
            {
                if (location.PersonID != App.Settings.PropertyID)
                {
                    return null;
                }
            }

            LocationStatus locationStatus = null;

            // A status ID of 0 means there is no status, so locationStatus stays null and
            // TestLocationStatus rejects the horse.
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
            
            Person property = null;
            // When the owner ID is 0 or matches no person, property stays null and does not by
            // itself stop the row.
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

            if (TestLocationStatus(locationStatus))
            {
                var listItem = new HorseListItemLocation(horse,
                                                         location,
                                                         locationStatus,
                                                         property);


                return listItem;
            }

            return null;
        }

        /// <summary>
        /// The Property value is matched against "training" with case ignored, and a null status
        /// never passes. Property is read without a null check, so a status whose Property is null
        /// throws NullReferenceException.
        /// </summary>
        protected virtual bool TestLocationStatus(LocationStatus locationStatus)
        {
            if (locationStatus != null &&
                locationStatus.Property.Equals("training", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
