/*
 * Maps the Share SQLite table, keyed by SHID, holding a decimal TheShare amount with two dates, a
 * GST flag and an optional Discount.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("Share")]
    public class Share
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int SHID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int HID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int OID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal TheShare { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DOP { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public DateTime DOS { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool GstRegistered { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int T1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? Discount { get; set; }
    }
}
