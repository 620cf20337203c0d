using Xamarin.Forms;

namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// Buttons laid out left to right, wrapping onto a new line when the width runs out.
    /// </summary>
    public class ButtonView : WrapLayout
    {
        public ButtonView()
        {
            Orientation = StackOrientation.Horizontal;
        }

        /// <summary>
        /// Adds a button with the text on the given background colour and returns it.
        /// </summary>
        public TrackworkButton AddButton(string text, Color colour)
        {
            var button = new TrackworkButton
            {
                Text = text,
                BackgroundColor = colour,
            };
            Children.Add(button);
            return button;
        }
    }
}
