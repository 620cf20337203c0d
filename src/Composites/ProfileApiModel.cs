/*
 * Response shape holding an Error string and an array of ProfilePersonGrid rows.
 */
namespace AldeTro.Composites
{
    public class ProfileApiModel
    {

        #region Properties

        public string Error { get; set; }

        public ProfilePersonGrid[] Value { get; set; }

        #endregion
    }
}
