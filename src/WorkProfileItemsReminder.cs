/*
 * Stores in SQLite a reminder linking a horse to a work profile. It holds entered, created and
 * scheduled dates, a comment, a ReminderStatus value and an Expired flag. Its primary key is
 * supplied rather than generated by SQLite.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [Table ("WorkProfileItemsReminder")]
    public class WorkProfileItemsReminder
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int WorkProfileItemsReminderID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int WorkProfileID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int HorseID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime EnteredDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime CreatedOn { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime ScheduledDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Comment { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ReminderStatus ReminderStatus { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
