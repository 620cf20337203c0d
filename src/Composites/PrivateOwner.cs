/*
 * Pairs a category ID with a person ID as settable ints.
 */
namespace AldeTro.Composites
{
    public class PrivateOwner
    {
        #region Properties

            public int CategoryID { get; set; }
            public int PersonID { get; set; }
            
        #endregion
    }
}
