/*
 * Key/value pair whose ToString returns Value rather than Key, or null when Value is unset.
 */
namespace AldeTro.Composites
{
    public class AdHocValueListValue
    {
        #region Properties

        public string Key { get; set; }

        public string Value { get; set; }

        #endregion

        public override string ToString()
        {
            return this.Value;
        }
    }
}
