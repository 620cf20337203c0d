using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Link of a person to a Role. DateExpired equal to DateTime.MinValue means the link is still
    /// in force; the role queries compare against that value.
    /// </summary>
    [DataContract]
    [Table("PersonRole")]
    public class PersonRole
    {
        /// <summary>
        /// Local key only: the server sends no key for these rows, so SQLite assigns one on
        /// insert and a person may hold several roles. It is not exchanged with the server.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int PersonRoleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PersonID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int RoleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DateEffective { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DateExpired { get; set; }
    }
}
