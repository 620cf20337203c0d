using System;

namespace AldeTro.Models.Procedures
{
    /// <summary>
    /// ProcedureItem over a ProcedurePending row.
    /// </summary>
    public class ProcedurePendingItem : ProcedureItem
    {
        public ProcedurePending ProcedurePending { get; }

        public ProcedurePendingItem(ProcedurePending procedurePending)
        {
            ProcedurePending = procedurePending;
        }

        public override int HorseID => ProcedurePending.HorseID;
        public override int ProcedureID => ProcedurePending.ProcedureID;
        public override int NominationID => ProcedurePending.NominationID;
        public override DateTime ProcedureDate => ProcedurePending.ProcedureDate;

        public override int GetProcedurePendingID()
        {
            return ProcedurePending.ProcedurePendingID;
        }

        /// <summary>
        /// A copy of the row, so the stored and cached object is left as it is.
        /// </summary>
        public override ProcedurePending ToProcedurePending()
        {
            return Talroto.TypeMapping.Clone(ProcedurePending);
        }
    }
}
