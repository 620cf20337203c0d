/*
 * Maps the ProfilePerson SQLite table, linking optional PersonID, SaleID and ProfileID values to a
 * set of nullable typed value columns; ProfilePersonID and Expired are its only non-nullable
 * members.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("ProfilePerson")]
    public class ProfilePerson
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int ProfilePersonID { get; set; }
        /// <summary>
        /// Because these members are nullable, EmitDefaultValue = false omits only null; a stored
        /// 0, false or empty string is still serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? PersonID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? SaleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? ProfileID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool? pBit { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? PInt { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PVarChar { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal? PMoney { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? PFloat { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime? pDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
