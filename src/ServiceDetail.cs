/*
 * Records a mare's service by a stallion for a season in the ServiceDetails SQLite table, along
 * with scan dates and results, due date, outcome and foaling details. All members are plain
 * data-contract values that skip defaults when serialized.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("ServiceDetails")]
    public class ServiceDetail
    {
        [DataMember(EmitDefaultValue = false)] [PrimaryKey]
        public int ServiceDetailsID { get; set; }
        [DataMember(EmitDefaultValue = false)] 
        public int Season { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int MareID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int StallionID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string StallionName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ServiceDate { get; set; }
        /// <summary>
        /// Each scan date is non-nullable, so an unrecorded scan reads as DateTime.MinValue and its
        /// paired bool result reads false; both defaults are dropped from serialized output, making
        /// a missing result look the same as a false one.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime EarlyScanDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime MidScanDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime Day45ScanDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime Day60ScanDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool EarlyScanResult { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool MidScanResult { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Day45ScanResult { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Day60ScanResult { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DueDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ResultDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Result { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int FoalCode { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime FoalDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool MostRecent { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
