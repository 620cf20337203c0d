/*
 * Extends Note with tracking data (who created, modified and completed it, follow-up and
 * completion dates, a linked horse) plus an array of photo attachments, and gathers every photo ID
 * the note refers to.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AldeTro
{
    [DataContract]
    public class NoteRegistryNote : Note
    {
        [DataMember(EmitDefaultValue = false)]
        public int KeyIdentifier { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime LastUpdated { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string NotesCreatedBy { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string NotesModifiedBy { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int LinkHorseID { get; set; }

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

        public HashSet<int> GetAllAttachedPhotoIDs()
        {
            // Collects the note's own PhotoID and each non-expired attachment's PhotoID, skipping
            // zeros; the set removes duplicates. With PhotoID 5 and attachments 5, 7 (expired), 0
            // and 9, the result is {5, 9}.
            var idList = new HashSet<int>();

            if (PhotoID != 0)
                idList.Add(PhotoID);

            // A null Attachments array is treated as no attachments, leaving only the note's own
            // photo.
            if (Attachments != null)
                foreach (var a in Attachments)
                    if (!a.Expired)
                        if (a.PhotoID != 0)
                            idList.Add(a.PhotoID);

            return idList;
        }
    }
}
