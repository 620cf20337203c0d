/*
 * Builds a horse list entry showing the name with age-colour-sex, horse type and stable name as
 * secondary text, without sire or dam.
 */
using Talroto;

namespace AldeTro.UI.HorseList.ListItems
{
    public class HorseListItemNickname : HorseListItemTemplate
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="horse">Horse</param>
        public HorseListItemNickname(Horse horse) : base(horse)
        {
            string secondaryText1 = this.Entity.GetAgeColourSex();
            string secondaryText2 = this.Entity.TypeOfHorse;
            string secondaryText3 = this.Entity.StableName;

            this.PrimaryText = horse.Name;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, secondaryText3);
        }
    }
}
