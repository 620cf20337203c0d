/*
 * Holds two lines of summary text for one mare, identified by MareID.
 */
namespace AldeTro.Composites
{
    public class BreedingSummary 
    {
        #region Properties

            public int MareID { get; set; }

            public string SummaryLine1 { get; set; }

            public string SummaryLine2 { get; set; }

        #endregion
    }
}
