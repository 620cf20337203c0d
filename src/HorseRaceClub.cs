/*
 * Row type holding per-horse race club flags and a next eligible date, keyed by HorseID so each
 * horse has at most one row.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("HorseRaceClub"), DataContract]
	public class HorseRaceClub
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int HorseID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Boolean NeedsBarrierTrial { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Boolean OnBleederList { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Boolean OnVetList { get; set; }
		/// <summary>
		/// An unset date stays DateTime.MinValue and is omitted when serialized.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public DateTime NextEligibleDate { get; set; }
	}
}
