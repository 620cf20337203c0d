using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Parameters of one business (ledger), keyed by the business's PersonID, so there is one row
    /// per business. Default values are left out when serialized.
    /// </summary>
    [DataContract]
    [Table("Parm")]
    public class Parm
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int PersonID { get; set; }
        /// <summary>
        /// The business's current breeding season; 0 when none is set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Season { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool SouthernHemisphere { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool UnnamedDamFirst { get; set; }
        /// <summary>
        /// Server version string that feature checks compare against.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string AppVersion { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
