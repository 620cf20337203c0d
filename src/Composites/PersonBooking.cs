/*
 * Booking row with mare and stallion names, type, season, fees, share, agent and two status
 * strings.
 */
namespace AldeTro.Composites
{
    public class PersonBooking
    {
        public int BookingID { get; set; }

        public string MareName { get; set; }

        public string StallionName { get; set; }

        public string BookingType { get; set; }

        public int Season { get; set; }

        /// <summary>
        /// ServiceFeeInc and ServiceFeeIncShare are nullable, so null is distinct from zero,
        /// whereas TheShare always holds a number.
        /// </summary>
        public decimal? ServiceFeeInc { get; set; }

        public decimal? ServiceFeeIncShare { get; set; }

        public decimal TheShare { get; set; }

        public int MareID { get; set; }

        public string Agent { get; set; }

        public string BookingStatus { get; set; }

        public string CurrentStatus { get; set; }
    }
}
