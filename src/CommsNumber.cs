/*
 * Row type for the CommsNumbers table: one number per row, keyed by CommsID and tied to a
 * PersonID.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("CommsNumbers"), DataContract]
	public class CommsNumber
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int CommsID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int PersonID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String Description { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String TheNumber { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String Type { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Boolean Preferred { get; set; }
		/// <summary>
		/// A LastModified left at DateTime.MinValue is the default value and so is omitted when
		/// serialized.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public DateTime LastModified { get; set; }
	}
}
