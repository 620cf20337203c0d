/*
 * Flat result row with three display strings, race and race entry codes, a horse ID, a nomination
 * ID and a FieldsTitle string. The ints read 0 when unset.
 */
namespace AldeTro.Composites
{
    public class MobileRunnersResult
    {
        #region Properties

        public string PrimaryText { get; set; }

        public string SecondaryText { get; set; }

        public string GroupText { get; set; }

        public int RaceCode { get; set; }

        public int RaceEntryCode { get; set; }

        public int HorseID { get; set; }

        public int NominationID { get; set; }

        public string FieldsTitle { get; set; }

        #endregion
    }
}
