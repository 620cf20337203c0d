using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Race meeting, stored in the Meet table that MeetingModel queries by name. Its races are
    /// Race rows with the same MeetingID, and TrackID is the PlaceID of the track.
    /// </summary>
    [DataContract]
    [Table("Meet")]
    public class Meeting
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int MeetingID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime MeetingDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int TrackID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MeetingLocation { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MeetingType { get; set; }
        /// <summary>
        /// RISA stage name of the meeting, read with RisaStage.Parse.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string State { get; set; }
    }
}
