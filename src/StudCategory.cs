/*
 * Maps the StudCategories SQLite table keyed by CategoryID, holding integer codes, descriptive
 * text and flags for each category. As with the other contracts, zero codes and false flags such
 * as SystemCategory and Expired are left out when serialized.
 */
using SQLite;
using System.Runtime.Serialization;

namespace AldeTro
{
	[DataContract]
	[Table("StudCategories")]
	public class StudCategory
	{
		[DataMember(EmitDefaultValue = false)]
		[PrimaryKey]
		public int CategoryID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int HorseType { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Description { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int WorksheetSequence { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int AgistmentType { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string InternalDescription { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public bool SystemCategory { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public bool Expired { get; set; }
	}
}
