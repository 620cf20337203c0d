/*
 * Links a HorseID to a scheme's ID, short name and long name, all as settable properties.
 */
namespace AldeTro.Composites
{
    public class Scheme
    {
        #region Properties

        public int HorseID { get; set; }
        public int SchemeID { get; set; }
        public string SchemeName { get; set; }
        public string SchemeLongName { get; set; }

        #endregion
    }
}
