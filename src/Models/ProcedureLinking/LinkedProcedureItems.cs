/*
 * Bundles a ProcedureLinks entity with two Procedure entities, Procedure and LinkedProcedure, as
 * one holder.
 */
using AldeTro.Entities;
namespace AldeTro.Models.ProcedureLinking
{
    public class LinkedProcedureItems
    {
        public ProcedureLinks ProcedureLinks { get; set; }
        public Procedure Procedure { get; set; }
        public Procedure LinkedProcedure { get; set; }
    }
}
