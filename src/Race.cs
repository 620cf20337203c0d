/*
 * Holds a row of the Race SQLite table, serialized as a data contract that skips default values.
 * Its members are plain values with no behaviour of their own.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("Race")]
    public class Race
    {
        [DataMember(EmitDefaultValue = false)]
        public int RaceID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int MeetingID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int RaceNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string GroupType { get; set; }
        /// <summary>
        /// RaceTime and RaceTimeUTC are stored independently; nothing here converts between them,
        /// so setting one does not update the other.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime RaceTime { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime RaceTimeUTC { get; set; }
        /// <summary>
        /// Distance and TotalPrize are integers, with their units and currency held in separate
        /// strings, so no fractional amounts are stored.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Distance { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string DistanceUnits { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int TotalPrize { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string TotalPrizeCurrency { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Stage { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Strapper { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string TrackCondition { get; set; }
    }
}
