using Talroto;
using AldeTro.Data.DataContext;
using AldeTro.Util;

namespace AldeTro.UI.HorseList.ListItems
{
    /// <summary>
    /// Describes a horse that has a catalogue lot number in a specific sale.
    /// </summary>
    public class HorseListItemLot : HorseListItemTemplate, IHaveHorseSale
    {
        #region Descendants

        /// <summary>Gets a <see cref="HorseSale"/> object for this item.</summary>
        public HorseSale HorseSale { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="horse">Horse</param>
        /// <param name="horseSale">Horse Sale</param>
        public HorseListItemLot(Horse horse, HorseSale horseSale) : base(horse)
        {
            this.HorseSale = horseSale;

            string secondaryText1 = Talroto.StringExtensions.IfEmpty(this.Entity.Sire, "-") + " / " + Talroto.StringExtensions.IfEmpty(this.Entity.Dam, "-");

            string primaryText = horse.Name;
            string secondaryText0 = secondaryText1;
            string secondaryText1a = this.Entity.GetAgeColourSex();

            // The lot takes the main line, and the horse name moves into the secondary text.
            this.PrimaryText = $"Lot {this.GetHorseSaleLot()}";
            this.SecondaryText = JoinNonEmpty(primaryText, secondaryText0, secondaryText1a);

            #endregion
        }
    }
}
