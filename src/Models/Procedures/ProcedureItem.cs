using System;

namespace AldeTro.Models.Procedures
{
    /// <summary>
    /// A recorded (history) or pending procedure seen through the members both have, so the
    /// trackwork, movement and toggle lists can mix the two.
    /// </summary>
    public abstract class ProcedureItem
    {
        public abstract int HorseID { get; }
        public abstract int ProcedureID { get; }
        public abstract int NominationID { get; }
        public abstract DateTime ProcedureDate { get; }

        /// <summary>
        /// The procedure looked up by ProcedureID, or null when it is not in the Procedures table.
        /// </summary>
        public Procedure Procedure
        {
            get { return App.Data.TalrotoSql.Procedures.Find(ProcedureID); }
        }

        /// <summary>
        /// The pending row's ID, which a history record also carries for the pending row it
        /// completed; the lists sort by it.
        /// </summary>
        public abstract int GetProcedurePendingID();

        /// <summary>
        /// A new ProcedurePending object with this item's values, which the caller may change
        /// without touching the stored row.
        /// </summary>
        public abstract ProcedurePending ToProcedurePending();
    }
}
