using Xamarin.Forms;

namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// A small button with white text; its background colour tells what it stands for.
    /// </summary>
    public class TrackworkButton : Button
    {
        public TrackworkButton()
        {
            TextColor = Color.White;
            FontSize = 12;
        }
    }
}
