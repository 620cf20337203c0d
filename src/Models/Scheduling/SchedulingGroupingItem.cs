namespace AldeTro.Models.Scheduling
{
	/// <summary>
	/// Ties a horse and paddock to a procedure and its reminder for scheduling.
	/// </summary>
	public class SchedulingGroupingItem
	{
		/// <summary>
		/// ProcedurePending record, if the proc is actually pending somewhere that day, else NULL
		/// </summary>
		public ProcedurePending ProcedurePending { get; set; }

		public AldeTro.Horse Horse { get; set; }
		public AldeTro.Paddock Paddock { get; set; }
		public AldeTro.Procedure Procedure { get; set; }
		public WorkProfileItemsReminder Reminder { get; set; }
	}
}
