/*
 * Row type for the AdHocReportView table, holding a view name for an AdHocReportID along with its
 * display flags.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("AdHocReportView"), DataContract]
	public class AdHocReportView
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int AdHocReportViewID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public int AdHocReportID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String ViewName { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Boolean ParametersVisible { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Boolean SuggestedView { get; set; }

		/// <summary>
		/// Nullable, so a null position is left out when serialized while a position of 0 is still
		/// written, unlike the int members above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int? VisiblePosition { get; set; }
	}
}
