/*
 * Row type for the AdHocValueList table, holding a command text plus a display member name and a
 * value member name, with no behavior.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("AdHocValueList"), DataContract]
	public class AdHocValueList
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int AdHocValueListID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String CommandText { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String DisplayMember { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String ValueMember { get; set; }
	}
}
