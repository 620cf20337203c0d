/*
 * Carries one audit record: when, who, which table and key, and the action taken. It has neither a
 * Table attribute nor a DataContract attribute.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	public class TalrotoAudit
	{
		[DataMember(EmitDefaultValue = false)]
		public DateTime? AuditWhen { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DateTime AuditWhen2 { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String AuditWho { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String AuditTableName { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String AuditAction { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int TableKey { get; set; }
	}
}
