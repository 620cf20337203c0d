using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace AldeTro
{
	/// <summary>
	/// A mobile app structure to hold a record of a single weigh-in done with scales connectected to the Talroto device (SR27645: since horse weighing is not intended
	/// to be the sole means of transferring weights from a scales device, we deliberately don't have an Talroto-side copy of the HorseWeighIn multi-target receiver table).
	/// </summary>
	[Table("HorseWeight")]
    [DataContract]
    public class HorseWeight
    {
        /// <summary>
        /// With EmitDefaultValue false, members at their default are left out of the serialized
        /// form, so an empty Guid or a zero HorseID is not sent.
        /// </summary>
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public Guid RowGuid { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int HorseID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime WeighDate { get; set; }

        /// <summary>
        /// Nullable, so a weigh-in with no reading is stored as null rather than 0.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? Weight { get; set; }
    }
}
