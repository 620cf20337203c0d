/*
 * Adds a nullable decimal ProfileValue that hides the object-typed one in the base class.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonDetailDec : ProfilePersonDetail
    {
        #region Properties

        public decimal? ProfileValue { get; set; }

        #endregion
    }
}
