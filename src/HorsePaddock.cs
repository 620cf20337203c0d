/*
 * Row type pairing a horse with a PaddockID. HorseID is the primary key, so each horse has at most
 * one row.
 */
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("HorsePaddock"), DataContract]
	public class HorsePaddock
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int HorseID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int PaddockID { get; set; }
	}
}
