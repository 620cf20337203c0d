/*
 * A plain view object combining name, microchip, procedure and practitioner text with nullable
 * dates; it has no table or serialization attributes, so unset dates are simply null.
 */
using System;

namespace AldeTro
{
	public class Treatment
	{
		public string Provider { get; set; }
		public string Name { get; set; }
		public string Microchip { get; set; }
		public DateTime? ProcedureDate { get; set; }
		public DateTime? DateClear { get; set; }
		public DateTime? FromDate { get; set; }
		public DateTime? ToDate { get; set; }
		public string WorksheetMessage { get; set; }
		public string Comments { get; set; }
		public string ProcedureDescription { get; set; }
		public string ProcedureTypeName { get; set; }
		public string Practitioner { get; set; }
	}
}
