/*
 * Builds a horse list entry whose text depends on the horse type. Foals, weanlings and yearlings,
 * matched ignoring case, show the type with the birth date and their colour and sex in sentence
 * case. Other types show the type and the age-colour-sex text. The reformatted far-side brand
 * follows.
 */
using System;

using Talroto;

namespace AldeTro.UI.HorseList.ListItems
{
    public class HorseListItemNonCurrent : HorseListItemTemplate
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="horse">Horse</param>
        public HorseListItemNonCurrent(Horse horse)
            : base(horse)
        {

            bool isYoung;
            isYoung = string.Equals(this.Entity.TypeOfHorse, "Foal", StringComparison.InvariantCultureIgnoreCase)
                   || string.Equals(this.Entity.TypeOfHorse, "Weanling", StringComparison.InvariantCultureIgnoreCase)
                   || string.Equals(this.Entity.TypeOfHorse, "Yearling", StringComparison.InvariantCultureIgnoreCase);

            var secondaryText1 = this.Entity.TypeOfHorse ?? string.Empty;
            // DateTime.MinValue marks an unknown birth date, which leaves just the type; with no
            // type the line starts directly with "born".
            if (isYoung && this.Entity.DOB != DateTime.MinValue)
            {
                if (!string.IsNullOrEmpty(secondaryText1))
                    secondaryText1 += " - ";
                secondaryText1 += $"born {this.Entity.DOB.ToShortDateString()}";
            }

            var secondaryText2 = string.Empty;
            if (isYoung)
            {
                string colour = (this.Entity.Colour ?? string.Empty).Trim();
                string sex = (this.Entity.Sex ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(colour))
                    secondaryText2 = colour;
                if (!string.IsNullOrEmpty(sex))
                {
                    if (!string.IsNullOrEmpty(secondaryText2))
                        secondaryText2 += " ";
                    secondaryText2 += sex;
                }
				// Only the first character is upper-cased and the rest lower-cased, so colour
				// "BAY" and sex "COLT" become "Bay colt".
				var ca = secondaryText2.ToCharArray();
				for (var i = 0; i < ca.Length; ++i)
				{
					if (i == 0)
						ca[i] = Char.ToUpper(ca[i]);
					else
						ca[i] = char.ToLowerInvariant(ca[i]);
				}
				secondaryText2 = new string(ca);

			}
            else
            {
                secondaryText2 = this.Entity.GetAgeColourSex();
            }

            string faceSideBrand = string.Empty;
            // Lowercases the brand, maps "over" to "/" and drops spaces, so "AB over 3" becomes
            // "ab/3".
            if (!string.IsNullOrEmpty(this.Entity.FarSideBrands))
                faceSideBrand = this.Entity.FarSideBrands.ToLowerInvariant().Replace("over", "/").Replace(" ", string.Empty);

            this.PrimaryText = horse.Name ?? string.Empty;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, faceSideBrand);
        }
    }
}
