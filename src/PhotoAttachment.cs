using System.Runtime.Serialization;

namespace AldeTro
{
    /// <summary>
    /// One photo attached to a NoteRegistryNote. An expired attachment is no longer part of the
    /// note. Default values are left out when serialized.
    /// </summary>
    [DataContract]
    public class PhotoAttachment
    {
        [DataMember(EmitDefaultValue = false)]
        public int PhotoID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
