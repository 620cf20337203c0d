using Xamarin.Forms;

namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// A cell with a text, a grey detail (left out when empty) and a button view below them.
    /// </summary>
    public class ButtonViewStringElement : ViewCell
    {
        public ButtonView ButtonView { get; }

        public ButtonViewStringElement(string text, string detail)
        {
            ButtonView = new ButtonView();
            View = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Children =
                {
                    new Label { Text = text, TextColor = Color.Black },
                    new Label { Text = detail, TextColor = UIConstants.SlateGrayForms, FontSize = 12, IsVisible = !string.IsNullOrEmpty(detail) },
                    ButtonView,
                },
            };
        }
    }
}
