/*
 * Describes a recorded voice note, linked to a horse, nomination and media item, as both a SQLite
 * table row and a data contract. EmitDefaultValue false leaves zero, false and default-date
 * members out of serialized output.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    public class VoiceNote
    {
        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [DataMember(EmitDefaultValue = false)]
        public int VoiceUploadID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string FileName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime MediaDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UI.Activities.NoteSubType VoiceNoteType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int HorseID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int NominationID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int MediaID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
