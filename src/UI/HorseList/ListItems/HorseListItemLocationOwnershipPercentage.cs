using System;
using System.Linq;

using AldeTro.Data.DataContext;
using AldeTro.UI.HorseList.ViewBys;

namespace AldeTro.UI.HorseList.ListItems
{
    /// <summary>
    /// Describes a horse with its current location and its ownership shares.
    /// </summary>
    public class HorseListItemLocationOwnershipPercentage : HorseListItemLocation
    {
        #region Descendants

        /// <summary>Gets the ownership shares of this horse.</summary>
        public ShareStub[] ShareStubs { get; private set; }

        public HorseListItemLocationOwnershipPercentage(
            Horse horse,
            Location location,
            LocationStatus locationStatus,
            Person property,
            ShareStub[] shareStubs
        ) : base(horse, location, locationStatus, property)
        {
            this.ShareStubs = shareStubs;
            // Each share is a fraction shown as a percentage with at most two decimals, so 0.125
            // shows "12.5% - Name"; shareholders go on separate lines after the location text.
            this.SecondaryText = JoinNonEmpty(this.SecondaryText, string.Join(Environment.NewLine, shareStubs.Select(s => $"{s.TheShare * 100:0.##}% - {s.DisplayName}")));
        }

        #endregion
    }
}
