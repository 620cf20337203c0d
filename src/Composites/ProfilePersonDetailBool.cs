/*
 * Adds a nullable bool ProfileValue that hides the object-typed one in the base class.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonDetailBool : ProfilePersonDetail
    {
        #region Properties

        /// <summary>
        /// This is a separate property, so a value set here is not visible through a
        /// ProfilePersonDetail reference.
        /// </summary>
        public bool? ProfileValue { get; set; }

        #endregion
    }
}
