namespace AldeTro.UI.Forms.Trackwork
{
    /// <summary>
    /// A cell with a text, a grey detail (left out when empty) and a button view below them.
    /// </summary>
    public class ButtonViewStringElement : AutoWrapViewStringElement
    {
        public ButtonView ButtonView => (ButtonView)AutoWrapView;

        public ButtonViewStringElement(string text, string detail)
            : base(text, detail, new ButtonView())
        {
        }
    }
}
