/*
 * Maps the SaleDay SQLite table, keyed by SessionID rather than SaleID, so one SaleID can appear
 * on several rows, each with its own date and LotStart and LotEnd integers.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("SaleDay")]
    public class SaleDay	
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int SessionID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int SaleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime SaleDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int LotStart { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int LotEnd { get; set; }
    }
}
