/*
 * Maps the Role SQLite table, pairing a RoleID key with its RoleDescription text for
 * serialization.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("Role")]
    public class Role
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int RoleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string RoleDescription { get; set; }
    }
}
