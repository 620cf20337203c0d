namespace AldeTro.Models.Procedures
{
    /// <summary>
    /// A ProcedureItem together with its Procedure and ProcedureType, as the trackwork and
    /// movement lists show it.
    /// </summary>
    public class ProcedureItemDetail
    {
        public ProcedureItem ProcedureItem { get; }
        public Procedure Procedure { get; }
        public ProcedureType ProcedureType { get; }

        public ProcedureItemDetail(ProcedureItem procedureItem, Procedure procedure, ProcedureType procedureType)
        {
            ProcedureItem = procedureItem;
            Procedure = procedure;
            ProcedureType = procedureType;
        }

        /// <summary>
        /// The procedure's description, used as the item's label.
        /// </summary>
        public override string ToString()
        {
            return Procedure.Description;
        }
    }
}
