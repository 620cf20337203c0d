/*
 * Stores in SQLite one filter for a work profile, linked through WorkProfileID, with its type and
 * values held as plain strings. The primary key must be supplied, not generated.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [Table ("WorkProfileFilter")]
    [DataContract]
    public class WorkProfileFilter
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int WorkProfileFilterID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int WorkProfileID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string FilterType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string FilterValues { get; set; }
    }
}
