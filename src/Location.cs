/*
 * Row type for the Location table, recording a HorseID, a DateOfArrival and a StatusID with an
 * optional special rate and reason.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
	[SQLite.Table("Location"), DataContract]
	public class Location
	{
		[SQLite.PrimaryKey, DataMember (EmitDefaultValue = false)]	public int		LocationID			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		HorseID				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public DateTime	DateOfArrival		{ get; set; }
		/// <summary>
		/// Indexed so that SQLite lookups of rows by StatusID can use an index.
		/// </summary>
		[SQLite.Indexed, DataMember (EmitDefaultValue = false)]	public int		StatusID			{ get; set; }
		/// <summary>
		/// A SpecialRate of 0 and a false Special flag are both default values and are omitted when
		/// serialized.
		/// </summary>
		[DataMember (EmitDefaultValue = false)]	public decimal	SpecialRate			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Reason				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		PersonID			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean	Special				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		FromID				{ get; set; }
	}
}
