/*
 * Row type for the FloatTrainer table. Most members are nullable, so an unset value is null rather
 * than zero.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("FloatTrainer"), DataContract]
	public class FloatTrainer
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int FloatTrainerID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String TrainerName { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public int? PersonID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String StateHome { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public int? RisaTrainerCode { get; set; }

		/// <summary>
		/// Three-state flag: null is omitted when serialized, but false is written, because it is
		/// not the default for Boolean?.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public Boolean? Expired { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public int? ServiceProviderID { get; set; }
	}
}
