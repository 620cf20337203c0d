/*
 * List row with primary, secondary and group text, plus named integer IDs held in a dictionary
 * that stays null until set.
 */
using System.Collections.Generic;

namespace AldeTro.Composites
{
    public class MobileListItem
    {
        #region Properties

            public Dictionary<string,int> IDs { get; set; }

            public string PrimaryText { get; set; }

            public string SecondaryText { get; set; }

            public string GroupText { get; set; }

        #endregion
    }
}
