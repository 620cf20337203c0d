/*
 * Stores one set of buyer values (name, contact details, settlement, option flags, race series,
 * transporter and location) tagged with a PersonID and a SaleID, as a SQLite row keyed by
 * BuyerDefaultID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System.Runtime.Serialization;

namespace AldeTro
{
    [Table("BuyerDefault")]
    [DataContract]
    public class BuyerDefault
    {
        /// <summary>
        /// Unlike AdHocReport and Address, every member here uses EmitDefaultValue = true, so zero
        /// IDs, false flags and null strings are written out explicitly rather than omitted.
        /// </summary>
        [PrimaryKey]
        [DataMember(EmitDefaultValue = true)]
        public int BuyerDefaultID { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public int PersonID { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public int SaleID { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string BuyerName { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string StateCountry { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string MobileNumber { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string Email { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string Settlement { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool Insurance { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool Scoping { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool BloodTest { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool Export { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string RaceSeries { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public int TransporterID { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string Location { get; set; }
    }
}
