/*
 * Holds per-lot sale settings for a horse: its lot number, race series options and which of the
 * blood test, insurance, scoping and export options are enabled.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// No [Table] attribute is given, so sqlite-net maps it to a table named HorseSaleDefault.
    /// </summary>
    public class HorseSaleDefault
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = true)]
        public int HorseSaleID { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public int HorseID { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public int LotNumber { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string RaceSeriesOptions { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool BloodTestEnabled { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool InsuranceEnabled { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool ScopingEnabled { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool ExportEnabled { get; set; }
    }
}
