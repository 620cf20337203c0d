using Xamarin.Forms;

namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// A cell with a text, a grey detail (left out when empty) and below them a wrapping layout
    /// that the caller fills with views.
    /// </summary>
    public class AutoWrapViewStringElement : ViewCell
    {
        public Layout<View> AutoWrapView { get; }

        public AutoWrapViewStringElement(string text, string detail)
            : this(text, detail, new WrapLayout { Orientation = StackOrientation.Horizontal })
        {
        }

        protected AutoWrapViewStringElement(string text, string detail, Layout<View> autoWrapView)
        {
            AutoWrapView = autoWrapView;
            View = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Children =
                {
                    new Label { Text = text, TextColor = Color.Black },
                    new Label { Text = detail, TextColor = UIConstants.SlateGrayForms, FontSize = 12, IsVisible = !string.IsNullOrEmpty(detail) },
                    AutoWrapView,
                },
            };
        }
    }
}
