/*
 * Row type for the Lameness table, tied to a ProcedureHistoryID. It takes part in syncing through
 * ISyncEntity.
 */
using System;
using System.Runtime.Serialization;

using AldeTro.Sync;

namespace AldeTro
{
	[SQLite.Table("Lameness"), DataContract]
	public class Lameness : ISyncEntity
	{
		[SQLite.PrimaryKey, DataMember (EmitDefaultValue = false)]	public int		LamenessID					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		ProcedureHistoryID			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public string	Joint						{ get; set; }
		/// <summary>
		/// Nullable decimals let an unrecorded score stay null, which is omitted when serialized,
		/// while a score of 0 is still written.
		/// </summary>
		[DataMember (EmitDefaultValue = false)]	public decimal? Grade						{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public decimal? Flexion						{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public decimal? Effusion					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public string Comment						{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean Expired						{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Guid     EntityGuid              	{ get; set; }

		/// <summary>
		/// Explicit implementation, so ISyncEntity.PrimaryKey reads and writes LamenessID. Being
		/// non-public, it is not mapped as a separate column.
		/// </summary>
		int ISyncEntity.PrimaryKey                                                        	{ get { return LamenessID; } set { LamenessID = value; }	}
	}
}
