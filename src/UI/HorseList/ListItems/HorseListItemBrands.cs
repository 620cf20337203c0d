/*
 * Builds a horse list entry showing the name, then sire/dam with "-" for a missing parent, the
 * age-colour-sex text, near-side brands and the reformatted far-side brand.
 */
using Talroto;

namespace AldeTro.UI.HorseList.ListItems
{
    public class HorseListItemBrands : HorseListItemTemplate
    {
        public HorseListItemBrands(Horse horse) : base(horse)
        {
            string secondaryText1 = Talroto.StringExtensions.IfEmpty(this.Entity.Sire, "-") + " / " + Talroto.StringExtensions.IfEmpty(this.Entity.Dam, "-");
            string secondaryText2 = this.Entity.GetAgeColourSex();
            string faceSideBrand = string.Empty;
            // The far-side brand is lowercased, "over" becomes "/" and spaces are removed, so "AB
            // over 3" becomes "ab/3".
            if (!string.IsNullOrEmpty(this.Entity.FarSideBrands))
                faceSideBrand = this.Entity.FarSideBrands.ToLowerInvariant().Replace("over", "/").Replace(" ", string.Empty);
            this.PrimaryText = horse.Name;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, this.Entity.NearSideBrands, faceSideBrand);
        }
    }
}
