/*
 * Base profile row for a person. ProfileValue here is object-typed, and each subclass declares a
 * typed property of the same name that hides it.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonDetail
    {
        #region Properties

        public int PersonID { get; set; }

        public int ProfileID { get; set; }

        public string ProfileName { get; set; }

        public bool IsEditable { get; set; }

        public int DataTypeID { get; set; }

        public object ProfileValue { get; set; }

        #endregion
    }
}
