using System;

namespace AldeTro.Models.Procedures
{
    /// <summary>
    /// ProcedureItem over a ProcedureHistory record, that is work already done.
    /// </summary>
    public class ProcedureHistoryItem : ProcedureItem
    {
        public ProcedureHistory ProcedureHistory { get; }

        public ProcedureHistoryItem(ProcedureHistory procedureHistory)
        {
            ProcedureHistory = procedureHistory;
        }

        public override int HorseID => ProcedureHistory.HorseID;
        public override int ProcedureID => ProcedureHistory.ProcedureID;
        public override int NominationID => ProcedureHistory.NominationID;
        public override DateTime ProcedureDate => ProcedureHistory.ProcedureDate;

        public override int GetProcedurePendingID()
        {
            return ProcedureHistory.ProcedurePendingID;
        }

        /// <summary>
        /// A Completed pending row for the same horse, procedure, date, nomination, sale and
        /// person, carrying the record's quantity, weight and comments. ProcedureHistory.Weight is
        /// a double, so it is converted to the pending row's decimal.
        /// </summary>
        public override ProcedurePending ToProcedurePending()
        {
            return new ProcedurePending
            {
                HorseID = ProcedureHistory.HorseID,
                ProcedureID = ProcedureHistory.ProcedureID,
                ProcedureDate = ProcedureHistory.ProcedureDate,
                NominationID = ProcedureHistory.NominationID,
                SaleID = ProcedureHistory.SaleID,
                PersonID = ProcedureHistory.PersonID,
                Qty = ProcedureHistory.Quantity,
                Weight = (decimal)ProcedureHistory.Weight,
                Comments = ProcedureHistory.Comments,
                PendingStatus = ProcedurePendingStatus.Completed
            };
        }
    }
}
