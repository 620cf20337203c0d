/*
 * Builds a list cell that shows one medium-size black label, centred horizontally in a padded
 * horizontal stack. Label and Layout are public so a caller can change the text or styling after
 * construction.
 */
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// A cell with just a Label
    /// </summary>
    public class LabelCell : ViewCell
    {
        public Label Label;
        public Layout Layout;

        public LabelCell(string text)
        {
            Label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = text,
                TextColor = Color.Black,
            };

            Layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                Children = { Label }
            };

            // The stack becomes the cell's content, so changes made later through Layout or Label
            // show in the cell.
            View = Layout;
        }
    }
}
