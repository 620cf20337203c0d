/*
 * Builds a horse list entry showing sire/dam, age-colour-sex and the managing owner's name.
 */
using Talroto;

using AldeTro.Data.DataContext;
using AldeTro.Util;

namespace AldeTro.UI.HorseList.ListItems
{
    public class HorseListItemOwner : HorseListItemTemplate, IHaveManagingOwner
    {
        public Person ManagingOwner { get; }

        public HorseListItemOwner(Horse horse, Person managingOwner) : base(horse)
        {
            this.ManagingOwner = managingOwner;

            string secondaryText1 = Talroto.StringExtensions.IfEmpty(this.Entity.Sire, "-") + " / " + Talroto.StringExtensions.IfEmpty(this.Entity.Dam, "-");
            string secondaryText2 = this.Entity.GetAgeColourSex();
            string secondaryText3 = this.GetManagingOwnerName();
            // When no managing owner name comes back, the horse's own owner-details text is shown
            // instead, and that text may itself be empty.
            if (string.IsNullOrEmpty(secondaryText3))
                secondaryText3 = horse.OwnersDetailsStableReturn;

            this.PrimaryText = horse.Name;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, secondaryText3);
        }
    }
}
