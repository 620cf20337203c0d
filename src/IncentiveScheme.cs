using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System.Runtime.Serialization;

namespace AldeTro
{
	[Table("IncentiveScheme")]
	[DataContract]
	public class IncentiveScheme
	{
		/// <summary>
		/// Zero-valued members are omitted when serialized, so a scheme with ID 0 goes out with no
		/// ID.
		/// </summary>
		[PrimaryKey]
		[DataMember(EmitDefaultValue = false)]
		public int SchemeID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string SchemeName { get; set; }

		/// <summary>
		/// Talroto limits the scheme abbreviations to 10 characters by restraining the Abbrev column width (e.g. "SI 2k12")
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string AbbrevSchemeName { get; set; }
	}
}
