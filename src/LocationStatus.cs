/*
 * Row type for LocationStatus, keyed by StatusID and holding a description, a rate and flags for
 * one status entry.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("LocationStatus"), DataContract]
	public class LocationStatus
	{
		[SQLite.PrimaryKey, DataMember (EmitDefaultValue = false)]	public int		StatusID			{ get; set; }
		[DataMember(EmitDefaultValue=false)]    public String   Description         { get; set; }
		[DataMember (EmitDefaultValue = false)]	public decimal	Rate				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Property			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean	Include				{ get; set; }	// whether show on list of statuses
		[DataMember(EmitDefaultValue=false)]    public String DefaultForType { get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		FromID				{ get; set; }
		/// <summary>
		/// An OverridingServiceID of 0, the int default, is omitted when serialized, as is a false
		/// Include.
		/// </summary>
		[DataMember (EmitDefaultValue = false)]	public int		OverridingServiceID	{ get; set; }
	}
}
