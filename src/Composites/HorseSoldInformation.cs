/*
 * Sale details for a horse: a name, a lot number, a decimal price and a separate currency string.
 */
namespace AldeTro.Composites
{
    public class HorseSoldInformation
    {
        public string SoldName { get; set; }

        public int SoldLotNumber { get; set; }

        public decimal SoldPrice { get; set; }

        public string SoldPriceCurrency { get; set; }
    }
}
