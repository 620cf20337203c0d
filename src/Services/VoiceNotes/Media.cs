using System;

namespace AldeTro.Services.VoiceNotes
{
    /// <summary>
    /// Deserialised from the voice note upload response. Property names must match the server's
    /// JSON.
    /// </summary>
    public class Media
    {
        /// <summary>
        /// This is the primary key of the entity and must uniquely identify it.
        /// </summary>
        public int MediaID { get; set; }

        public int HorseID { get; set; }

        public string FileName { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Path { get; set; }

        public string MediaType { get; set; }

        public DateTime MediaDate { get; set; }

        public bool Expired { get; set; }
    }
}
