using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AldeTro
{
    [DataContract]
    public class NoteRegistryNote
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
        public int KeyIdentifier { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int SignatureID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime LastUpdated { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int FromID { get; set; }

        // NOTE that this PhotoID will likely be phased out in the future - user is moving towards a variable number of _n_ nary photo-attachments

        [DataMember(EmitDefaultValue = false)]
        public int PhotoID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int NominationID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool CreatedByRisaImport { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string NotesCreatedBy { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string NotesModifiedBy { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int LinkHorseID { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so "no follow-up" can only be held as DateTime.MinValue, which
        /// is also omitted when serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime FollowUpDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CompletedBy { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime CompletedDate { get; set; }

        /// <summary>
        /// Specialised query-obtained attachments from the PhotoAttachment table, referenced using the NotesID key
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public PhotoAttachment[] Attachments { get; set; }

        /// <summary>
        /// Collects the legacy single PhotoID together with the attachment photo IDs, with
        /// duplicates removed by the set.
        /// </summary>
        public HashSet<int> GetAllAttachedPhotoIDs()
        {
            var idList = new HashSet<int>();

            // A zero ID means no photo and is skipped.
            if (PhotoID != 0)
                idList.Add(PhotoID);

            // Null Attachments yields only the legacy ID; expired attachments and those with a
            // zero PhotoID are skipped.
            if (Attachments != null)
                foreach (var a in Attachments)
                    if (!a.Expired)
                        if (a.PhotoID != 0)
                            idList.Add(a.PhotoID);

            return idList;
        }
    }
}
