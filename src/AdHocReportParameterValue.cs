/*
 * Row type for the AdHocReportParameterValue table. It links a view ID and a parameter ID to a
 * stored Value string and Command string, and carries data only.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("AdHocReportParameterValue"), DataContract]
	public class AdHocReportParameterValue
	{
		/// <summary>
		/// Like every member here, a zero key is omitted when serialized.
		/// </summary>
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int AdHocReportParameterValueID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int AdHocReportViewID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int AdHocReportParameterID { get; set; }
		[DataMember(EmitDefaultValue = false)]
        public String Value { get; set; }
		[DataMember(EmitDefaultValue = false)]
        public String Command { get; set; }
	}
}
