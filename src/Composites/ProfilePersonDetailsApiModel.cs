/*
 * Response shape holding an array of ProfilePersonDetail values and an Error string.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonDetailsApiModel
    {
        #region Properties

        public ProfilePersonDetail[] Values { get; set; }

        public string Error { get; set; }

        #endregion
    }
}
