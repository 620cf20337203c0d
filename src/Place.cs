using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Race track; Meeting.TrackID refers to PlaceID. Only tracks flagged RisaImport are offered
    /// for meetings. Default values are left out when serialized.
    /// </summary>
    [DataContract]
    [Table("Place")]
    public class Place
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int PlaceID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PlaceName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool RisaImport { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
