/*
 * Models pop-up dialog buttons as text with an optional click action, and an ordered list that
 * holds them.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace AldeTro.UI
{
    public class PopUpDialogButton
    {
        /// <summary>
        /// A plain OK button with no click handler.
        /// </summary>
        public static PopUpDialogButton OK => new PopUpDialogButton("OK");

        public string Text { get; set; }

        public event System.Action Clicked;

        public PopUpDialogButton()
        {
        }

        public PopUpDialogButton(string text)
        {
            this.Text = text;
        }

        public PopUpDialogButton(string text, System.Action clicked)
        {
            this.Text = text;
            this.Clicked = clicked;
        }

        /// <summary>
        /// Does nothing if no handler is attached.
        /// </summary>
        internal void DoClicked()
        {
            this.Clicked?.Invoke();
        }

        /// <summary>
        /// Lets a plain string stand wherever a button is expected, producing a button with no
        /// click handler.
        /// </summary>
        public static implicit operator PopUpDialogButton(string text)
        {
            return new PopUpDialogButton(text);
        }
    }

    public class PopUpDialogButtonList : IEnumerable<PopUpDialogButton>
    {
        readonly List<PopUpDialogButton> Buttons = new List<PopUpDialogButton>();

        /// <summary>
        /// Indexes in insertion order; an index that is out of range throws
        /// ArgumentOutOfRangeException from the underlying list.
        /// </summary>
        public PopUpDialogButton this[int index]
        {
            get { return this.Buttons[index]; }
        }

        /// <summary>
        /// Each Add overload returns the stored button, so a caller can attach more Clicked
        /// handlers afterwards.
        /// </summary>
        public PopUpDialogButton Add(string text)
        {
            return this.Add(new PopUpDialogButton(text));
        }

        public PopUpDialogButton Add(string text, System.Action clicked)
        {
            return this.Add(new PopUpDialogButton(text, clicked));
        }

        public PopUpDialogButton Add(PopUpDialogButton button)
        {
            this.Buttons.Add(button);
            return button;
        }

        public IEnumerator<PopUpDialogButton> GetEnumerator()
        {
            return this.Buttons.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
