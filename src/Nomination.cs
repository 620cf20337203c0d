using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Entry of a horse in a race, stored in the Noms table that MeetingModel joins by name.
    /// Default values are left out when serialized.
    /// </summary>
    [DataContract]
    [Table("Noms")]
    public class Nomination
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int NominationID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int RaceID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int HorseID { get; set; }
        /// <summary>
        /// Number of the runner in the race; 0 means there is none.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int TabNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
