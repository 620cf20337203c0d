/*
 * Builds a row for one report view: its name on the left and a 45-by-45 "+" button pushed to the
 * right end. The cell attaches no handler to the button itself. Callers reach the button through
 * MoreButton and identify the row through the ReportView it was built from.
 */
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// The cell showing a report view with a more button
    /// </summary>
    public class ReportViewCell : ViewCell
    {
        public Label Label;
        public Button MoreButton;

        public Layout Layout;

        /// <summary>
        /// Kept so that a button handler can tell which report view its row stands for.
        /// </summary>
        public AdHocReportView ReportView;

        public ReportViewCell(AdHocReportView reportView)
        {
            ReportView = reportView;

            Label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = reportView.ViewName,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            MoreButton = new Button
            {
                BackgroundColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = "+",
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 45
            };

            // The vertical padding is 2, smaller than the 10 used by the other cells, so the
            // 45-high button sets most of the row height.
            Layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 2),
                Children = { Label, MoreButton }
            };

            View = Layout;
        }
    }
}
