/*
 * Adds a nullable int ProfileValue that hides the object-typed one in the base class.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonDetailInt : ProfilePersonDetail
    {
        #region Properties

        public int? ProfileValue { get; set; }

        #endregion
    }
}
