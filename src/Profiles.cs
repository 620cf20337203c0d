/*
 * Maps the Profiles SQLite table: each row has a description, an optional ProfileGroupID and an
 * Expired flag, and a null group id is omitted when serialized.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("Profiles")]
    public class Profiles
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int ProfileID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? ProfileGroupID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
