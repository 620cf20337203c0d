/*
 * Shows every horse that passes the shared filter alongside its managing owner. The title depends
 * on the breed setting and on whether a trainer is selected.
 */
using System;
using AldeTro.UI.HorseList.ListItems;

namespace AldeTro.UI.HorseList.ViewBys
{
    class HorsesAndManagingOwnersViewBy : HorseViewBy
    {
        public HorsesAndManagingOwnersViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => "AllHorsesOwners";

        public override string Title
        {
            get
            {
                // A breed set in settings takes priority over the configured animal type. For
                // example, breed "Pony" gives "All ponies, owners", or "Trainer's ponies, owners"
                // when a trainer ID is set.
                var breed = App.Settings.Breed;
                var animalTypePlural = string.IsNullOrEmpty(breed)
                ?
                App.Data.Config.AnimalTypePlural().ToLower()
                :
                breed.ToLower().Pluralise();
                if (App.Settings.TrainerID != 0)
                {
                    return "Trainer's " + animalTypePlural + ", owners";
                }
                else
                {
                    return "All " + animalTypePlural + ", owners";
                }
            }
        }

        public override HorseOrderBy[] OrderByOptions => new[]
        {
                HorseOrderBy.Name,
                HorseOrderBy.Sire,
                HorseOrderBy.Dam,
                HorseOrderBy.ManagingOwner,
                HorseOrderBy.Age
            };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            // The owner is looked up by ID for each row, and the lookup result goes to the row
            // without a null check.
            var mo = Context.People.Find(horse.ManagingOwnerID);
            return new HorseListItemOwner(horse, mo);
        }
    }
}
