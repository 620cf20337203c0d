/*
 * Builds the three race-fitness toggles for one horse's nomination from the procedure table and a
 * cache of procedure history. ForNomination is the only way in. It finds the fit-to-race
 * procedure, the set of unfit-to-race procedure IDs and the optional check-after-race procedure.
 * The private constructor then turns each of these into a ProcedureItemToggle.
 * IsUnfitToRaceProcedure and IsLamenessProcedure decide membership of the unfit set.
 */
using System;
using System.Collections.Generic;

namespace AldeTro.Models.Vetting
{
	public sealed class VetCheck
	{
		/// <summary>
		/// CheckAfterRaceToggle stays null when no check-after-race procedure exists; the other two
		/// are set whenever construction succeeds.
		/// </summary>
		public ProcedureItemToggle FitToRaceToggle { get; } = null;
		public ProcedureItemToggle UnfitToRaceToggle { get; } = null;
		public ProcedureItemToggle CheckAfterRaceToggle { get; } = null;

		private VetCheck(int horseID, int nominationID, Procedure fitToRaceProcedure, HashSet<int> unfitToRaceProcedureIDs, Procedure checkAfterRaceProcedure, ProcedureHistory[] procedureHistoryCache)
		{
			// A missing fit-to-race procedure makes ForNomination throw. The unfit set from
			// ForNomination is never null but may be empty.
			if (fitToRaceProcedure == null) { throw new ArgumentNullException("fitToRaceProcedure"); }
			if (unfitToRaceProcedureIDs == null) { throw new ArgumentNullException("unfitToRaceProcedureIDs"); }

			this.FitToRaceToggle = ProcedureItemToggle.ForNomination(horseID, fitToRaceProcedure.ProcedureID, nominationID, procedureHistoryCache);
			// A single toggle covers every unfit-to-race procedure ID at once.
			this.UnfitToRaceToggle = ProcedureItemToggle.ForNominationMulti(horseID, unfitToRaceProcedureIDs, nominationID, procedureHistoryCache);
			if (checkAfterRaceProcedure != null)
			{
				this.CheckAfterRaceToggle = ProcedureItemToggle.ForNomination(horseID, checkAfterRaceProcedure.ProcedureID, nominationID, procedureHistoryCache);
			}
		}

		public static VetCheck ForNomination(int horseID, int nominationID, ProcedureHistory[] procedureHistoryCache)
		{
			Procedure fitToRaceProcedure = FindFitToRaceProcedure();
			HashSet<int> unfitToRaceProcedureIDs = FindUnfitToRaceProcedureIDs();
			Procedure checkAfterRaceProcedure = FindCheckAfterRaceProcedure();
			VetCheck vetCheck = new VetCheck(horseID, nominationID, fitToRaceProcedure, unfitToRaceProcedureIDs, checkAfterRaceProcedure, procedureHistoryCache);
			return vetCheck;
		}

		private static Procedure FindFitToRaceProcedure()
		{
			// For the FenteNo service provider the procedure is taken by a fixed key through Find.
			// Other providers use the first procedure described as "Fit To Race", ignoring case
			// and whether that procedure is current.
			if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
			{
				return App.Data.TalrotoSql.Procedures.Find(137);
			}

			var e = App.Data.TalrotoSql.Procedures.GetEnumerator();
			while (e.MoveNext())
			{
				var current = e.Current;
				if (string.Equals(current.InternalProcedureDescription, "Fit To Race", StringComparison.OrdinalIgnoreCase))
				{
					return current;
				}
			}
			return null;
		}

		private static HashSet<int> FindUnfitToRaceProcedureIDs()
		{
			HashSet<int> unfitToRaceProcedureIDs = new HashSet<int>();
			var proceduresEnumerator = App.Data.TalrotoSql.Procedures.GetEnumerator();
			while (proceduresEnumerator.MoveNext())
			{
				var procedure = proceduresEnumerator.Current;
				if (IsUnfitToRaceProcedure(procedure))
				{
					unfitToRaceProcedureIDs.Add(procedure.ProcedureID);
				}
			}
			return unfitToRaceProcedureIDs;
		}

		public static Procedure FindCheckAfterRaceProcedure()
		{
			var procedures = App.Data.TalrotoSql.Procedures.GetEnumerator();
			while (procedures.MoveNext())
			{
				var procedure = procedures.Current;
				if (string.Equals(procedure.InternalProcedureDescription, "Check After Race", StringComparison.OrdinalIgnoreCase))
				{
					return procedure;
				}
			}
			return null;
		}

		public static bool IsUnfitToRaceProcedure(Procedure procedure)
		{
			// Non-current procedures never count. A current one counts if it is on the bleeder or
			// vet list, is a lameness procedure, or is described as "Unfit To Race" in any case.
			if (!procedure.CurrentProcedure) { return false; }
			return procedure.IsBleederList || procedure.IsVetList || VetCheck.IsLamenessProcedure(procedure) ||
				string.Equals(procedure.InternalProcedureDescription, "Unfit To Race", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsLamenessProcedure(Procedure procedure)
		{
			// A current procedure counts as lameness if it is flagged IsLame or described as
			// "Lameness", ignoring case.
			if (!procedure.CurrentProcedure) { return false; }
			return procedure.IsLame || string.Equals(procedure.InternalProcedureDescription, "Lameness", StringComparison.OrdinalIgnoreCase);
		}
	}
}
