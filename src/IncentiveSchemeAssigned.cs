using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	/// <summary>
	/// Associates one or more schemes to a given Horse Sale record (i.e. qualifications holder/lot)
	/// </summary>
	[Table("IncentiveScheme_assigned")]
	[DataContract]
	public class IncentiveSchemeAssigned
	{
		/// <summary>
		/// The Guid key lets rows be created on the device without any central ID allocation.
		/// </summary>
		[PrimaryKey]
		[DataMember(EmitDefaultValue = false)]
		public Guid RowGuid { get; set; }

		/// <summary>
		/// Refers to the HorseSaleID of a horse on offer at a sale, _or_ the RacingEntityID of a horse that's in a race bunch
		/// The purpose of this composite relationship is that a single scheme can be assigned to a horse under each of the two situations:
		/// ? earning points at the sale
		/// ? earning points in the lead-up to the Golden Slipper
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int HorseSaleID { get; set; }

		/// <summary>
		/// Refers to the IncentiveScheme.SchemeID
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int SchemeID { get; set; }
	}
}
