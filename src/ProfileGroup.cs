/*
 * Maps the ProfileGroup SQLite table: a named group keyed by ProfileGroupID with an Expired flag,
 * serialized without default-valued members.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("ProfileGroup")]
    public class ProfileGroup
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int ProfileGroupID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ProfileGroupName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
