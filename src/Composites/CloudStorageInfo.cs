/*
 * Data contract with a single member, so only Enabled is serialized.
 */
using System.Runtime.Serialization;

namespace AldeTro.Composites
{
    [DataContract]
    public class CloudStorageInfo
    {
        [DataMember]
        public bool Enabled { get; set; }
    }
}
