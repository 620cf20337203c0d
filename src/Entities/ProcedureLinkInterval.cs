/*
 * sqlite-net row in table ProcedureLinkInterval that names an interval made up of separate Days
 * and Months counts.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro.Entities
{
    [Table("ProcedureLinkInterval")]
    public class ProcedureLinkInterval
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int ProcedureLinkIntervalId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Days and Months are independent ints, and nothing here combines them or limits their
        /// range.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Days { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Months { get; set; }
    }
}
