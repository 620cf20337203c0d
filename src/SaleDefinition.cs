/*
 * Maps the SaleDefinition SQLite table keyed by SaleID. CurrentSale and Expired are stored as
 * ints, not bools, so code reading them compares numbers, and a 0 is omitted when serialized.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("SaleDefinition")]
    public class SaleDefinition
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int SaleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string AnnualSaleName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string SaleNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int CurrentSale { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Expired { get; set; }
    }
}
