/*
 * Sealed holder for summary text, the count of starts, first, second and third placings, and Money
 * kept as a string.
 */
namespace AldeTro.Composites
{
    public sealed class CareerStatsSummary
    {
        public string SummaryText { get; set; }

        public int Starts { get; set; }

        public int First { get; set; }

        public int Second { get; set; }

        public int Third { get; set; }

        public string Money { get; set; }
    }
}
