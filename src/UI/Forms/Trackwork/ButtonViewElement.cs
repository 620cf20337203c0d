using Xamarin.Forms;

namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// A cell holding only a button view.
    /// </summary>
    public class ButtonViewElement : ViewCell
    {
        public ButtonView ButtonView { get; }

        public ButtonViewElement()
        {
            ButtonView = new ButtonView();
            View = new ContentView
            {
                Padding = new Thickness(10, 5),
                Content = ButtonView,
            };
        }
    }
}
