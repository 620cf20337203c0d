using System;
using System.Collections.Generic;
using System.Linq;
using AldeTro.Models.Procedures;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// Colours and buttons shared by the trackwork pages.
    /// </summary>
    public static class TrackworkUI
    {
        /// <summary>
        /// Pending work whose procedure type is one of the page's types.
        /// </summary>
        public static Color GreenColour { get; } = Color.FromRgb(76, 175, 80);

        /// <summary>
        /// Pending work of any other procedure type.
        /// </summary>
        public static Color GrayColour { get; } = Color.FromRgb(158, 158, 158);

        /// <summary>
        /// Adds one button per work item, in the order given: done work (history) black, pending
        /// work green or gray as its procedure type is in procedureTypeIDs or not. Tapping a
        /// pending item asks, on the page on top of the navigation stack, whether to delete it;
        /// deleting expires the pending procedure and then calls refresh.
        /// </summary>
        public static void DrawButtons(ButtonView buttonView, string horseName, IEnumerable<ProcedureItemDetail> work, HashSet<int> procedureTypeIDs, INavigation navigation, Action refresh)
        {
            foreach (var detail in work)
            {
                var pendingItem = detail.ProcedureItem as ProcedurePendingItem;

                var colour = pendingItem == null
                    ? Color.Black
                    : procedureTypeIDs.Contains(detail.Procedure.ProcedureTypeID) ? GreenColour : GrayColour;

                var button = buttonView.AddButton(detail.ToString(), colour);

                if (pendingItem == null)
                    continue;

                button.Clicked += async (s, e) =>
                {
                    var page = navigation.NavigationStack.Last();
                    var choice = await page.DisplayActionSheet(horseName + ": " + detail, "Cancel", "Delete");
                    if (choice != "Delete")
                        return;

                    App.Data.ProcedurePendingManager.Update(pendingItem.ProcedurePending, pp => pp.Expired = true);
                    refresh();
                };
            }
        }
    }
}
