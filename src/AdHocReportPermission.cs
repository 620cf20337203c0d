/*
 * Row type for AdHocReportPermissions that pairs a PersonID with an AdHocReportID and an IsAllowed
 * flag.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("AdHocReportPermissions"), DataContract]
	public class AdHocReportPermission
	{
		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int AdHocReportPermissionID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PersonID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int AdHocReportID { get; set; }
        /// <summary>
        /// False is the default, so a row with IsAllowed false serializes without the IsAllowed
        /// member at all.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Boolean IsAllowed { get; set; }
	}
}
