using System.Linq;

namespace AldeTro.Util
{
	public static class ProcedureSequence
	{
		/// <summary>
		/// Checks if there is another <see cref="ProcedurePending"/> that has the procedureDate
		/// set as the day after the target <see cref="ProcedurePending"/> and ProcedureSequence
		/// is set to 1 and has the same Horse ID and Procedure ID.
		/// </summary>
		public static bool CheckSequenceExist(ProcedurePending procedurePending)
		{
			// Sequenced items are treated as already part of a sequence.
			if (procedurePending.ProcedureSequence > 0)//this only applies to pending procedures with 0 sequence
			{
				return true;
			}

			// Dates are matched exactly, so ProcedureDate must carry the same time of day, usually
			// midnight, on both rows.
			return
				App.Data.TalrotoSql.ProceduresPending
				.Any(pp => pp.HorseID == procedurePending.HorseID && pp.ProcedureID == procedurePending.ProcedureID &&
					 pp.ProcedureDate == procedurePending.ProcedureDate.AddDays(1) && pp.ProcedureSequence == 1);
		}
	}
}
