using SQLite;
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
    /// <summary>
    /// Text note on an entity (horse or person), exchanged with the server and not stored
    /// locally. NoteRegistryNote extends it with the note registry's members, under the same
    /// member names on the wire.
    /// </summary>
    [DataContract]
    public class Note
    {
        /// <summary>
        /// Members at their default (0, false, null, DateTime.MinValue) are left out when
        /// serialized.
        /// </summary>
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int NotesID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int EntityID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string EntityType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime NotesDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string NotesSubject { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Notes { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SubType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int SignatureID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int FromID { get; set; }

        // NOTE that this PhotoID will likely be phased out in the future - user is moving towards a variable number of _n_ nary photo-attachments

        [DataMember(EmitDefaultValue = false)]
        public int PhotoID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int NominationID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool CreatedByRisaImport { get; set; }
    }
}
