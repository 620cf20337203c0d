/*
 * Shared Xamarin.Forms values: two colours built from RGB components and a keyboard that
 * capitalises the start of sentences.
 */
using Xamarin.Forms;

namespace AldeTro.UI
{
    public static class UIConstants
    {
        public static Color TalrotoBlueForms { get; } = Color.FromRgb(191, 47, 56);

        public static Color SlateGrayForms { get; } = Color.FromRgb(112, 128, 144);

        public static Xamarin.Forms.Keyboard SentenceKeyboard = Xamarin.Forms.Keyboard.Create(KeyboardFlags.CapitalizeSentence);
    }
}
