/*
 * Adds a string ProfileValue that hides the object-typed one in the base class.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonDetailString : ProfilePersonDetail
    {
        #region Properties

        public string ProfileValue { get; set; }

        #endregion
    }
}
