/*
 * Row type for the HorseInterest table, linking a HorseID and a PersonID with a description and a
 * Notify flag.
 */
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("HorseInterest"), DataContract]
	public class HorseInterest
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int HorseInterestID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int HorseID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int PersonID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Description { get; set; }
		/// <summary>
		/// A false Notify is omitted when serialized.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public bool Notify { get; set; }
	}
}
