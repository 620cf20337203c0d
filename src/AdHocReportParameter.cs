/*
 * Stores one ad hoc report parameter row through sqlite-net and exchanges it through
 * DataContractSerializer. It holds data only and has no behavior of its own.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("AdHocReportParameters"), DataContract]
	public class AdHocReportParameter
	{
		/// <summary>
		/// Every member uses EmitDefaultValue = false. A zero ID, a false flag or a null string is
		/// therefore left out of the serialized form rather than written.
		/// </summary>
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int AdHocReportParameterID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public int AdHocReportID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String ParameterName { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String Prompt { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String DataType { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Boolean Nullable { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String InputMask { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public int AdHocValueListID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String DefaultValue { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Boolean Visible { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public String ReflectedApplicationVariable { get; set; }
	}
}
