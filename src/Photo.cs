using System;
using System.Runtime.Serialization;

namespace AldeTro
{
    /// <summary>
    /// Photo, video or document stored on the server against an entity; not stored locally.
    /// FileType tells the kinds apart ("Image", "Video", ...). Default values are left out when
    /// serialized.
    /// </summary>
    [DataContract]
    public class Photo
    {
        [DataMember(EmitDefaultValue = false)]
        public int PhotoID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int EntityID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime Created { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DateAdded { get; set; }
        /// <summary>
        /// File extension, with which cloud storage names the stored file.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ImageExtn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string FileType { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Title { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
    }
}
