
/*
 * Bundles one ProcedureHistory with an array of Lameness records in a single object.
 */
namespace AldeTro.Composites
{
    public class LamenessPackaged 
    {
        #region Properties

            public ProcedureHistory ProcedureHistory { get; set; }

            public Lameness[] Lamenesses { get; set; }
           
        #endregion
    }
}
