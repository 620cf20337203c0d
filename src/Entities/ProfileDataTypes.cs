/*
 * sqlite-net row mapped to table ProfileDataType, whose name differs from the class name.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro.Entities
{
    /// <summary>
    /// With [DataContract], only DataMember members serialize, and EmitDefaultValue false omits a
    /// zero ID or null strings.
    /// </summary>
    [Table("ProfileDataType")]
    [DataContract]
    public class ProfileDataTypes
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int ProfileDataTypeID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDescription { get; set; }
    }
}
