/*
 * Sealed pair of a text string and a colour string.
 */
namespace AldeTro.Composites
{
    public sealed class TextResponse
    {
        #region Properties

            public string Text { get; set; }

            public string Colour { get; set; }

        #endregion
    }
}
