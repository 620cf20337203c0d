/*
 * Lists every horse that passes the shared filter together with its sale lot, and the lot is
 * offered as the first sort option.
 */
using System.Linq;
using AldeTro.UI.HorseList.ListItems;

namespace AldeTro.UI.HorseList.ViewBys
{
    class HorsesByLotViewBy : HorseViewBy
    {
        public HorsesByLotViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => "HorsesByLot";

        public override string Title => "All horses by lot";

        public override HorseOrderBy[] OrderByOptions => new[]
        {
                HorseOrderBy.Lot,
                HorseOrderBy.Name,
                HorseOrderBy.Sire,
                HorseOrderBy.Dam,
                HorseOrderBy.ManagingOwner,
                HorseOrderBy.Age
            };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            // Only a sale with a positive lot number is attached. A horse without such a sale
            // still gets a row, with a null sale.
            var hsEntity = Context.HorseSales.FirstOrDefault(
                (HorseSale hs) => hs.HorseID == horse.HorseID &&
                                           hs.LotNumber > 0);

            return new HorseListItemLot(horse, hsEntity);
        }
    }
}
