/*
 * Shows a web view that loads the given URL, under the given title, on a white page.
 */
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    public class VideoWebViewPage : ContentPage
    {
        public VideoWebViewPage(string url, string title)
        {
            BackgroundColor = Color.White;
            Title = title;
            Content = new WebView
            {
                Source = url
            };
        }
    }
}
