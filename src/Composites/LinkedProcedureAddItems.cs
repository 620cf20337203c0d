/*
 * Pairs a ProcedurePending entity with a ProcedureLinkHistory entity in one object.
 */
using AldeTro.Entities;

namespace AldeTro.Composites
{
    public class LinkedProcedureAddItems
    {
        public ProcedurePending ProcedurePending { get; set; }

        public ProcedureLinkHistory ProcedureLinkHistory { get; set; }
    }
}
