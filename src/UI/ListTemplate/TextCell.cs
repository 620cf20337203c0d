/*
 * The base row: a caption and an optional value line, each colored from a pair of normal and
 * highlighted colors. The constructor turns Enabled on, so the cell becomes Selectable as soon as
 * a Tapped or LongClick handler is attached. ConfigureView finds the two text views by Android's
 * Text1 and Text2 IDs and resets them from the cell's properties.
 */
using System;
using Android.Views;
using Android.Widget;
using System.Collections.Concurrent;
using Android.Graphics;

using AldeTro.UI.ListTemplate;
using Android.App;
using Android.Content.Res;

namespace AldeTro.UI.ListTemplate
{
	public class TextCell : Cell
	{
		private const int LAYOUT_ID = 2131427380;

		public string Caption { get; set; }
		public Color CaptionColor { get; set; }
		public Color CaptionColorSelected { get; set; }

		public string Value { get; set; }
		public Color ValueColor { get; set; }
		public Color ValueColorSelected { get; set; }

		public override int ViewLayoutID
		{
			get { return LAYOUT_ID; }
		}

		public TextCell(string caption = null, string value = null)
			: base()
		{
			Caption = caption;
			Value = value;
			this.Enabled = true;

			CaptionColor = Color.Black;
			CaptionColorSelected = Color.White;
			ValueColor = Color.SlateGray;
			ValueColorSelected = Color.Orange;
		}

		public override void ConfigureView (View view)
		{
			if (view == null) {
				throw new ArgumentNullException("View");
			}

			var caption = view.FindViewById<TextView>(Android.Resource.Id.Text1);
			var value = view.FindViewById<TextView>(Android.Resource.Id.Text2);

			caption.Text = this.Caption;
			caption.Visibility = ViewStates.Visible;

			// Selectable is read when the view is configured, so a handler attached later takes
			// effect only on the next GetView. The state sets are matched in order and the first
			// match wins. The empty last set matches every state, so focused, pressed or selected
			// text uses CaptionColorSelected, and all other text uses CaptionColor.
			if (Selectable) {
				caption.SetTextColor(new ColorStateList(
					new int[][] {
						new int[] { Android.Resource.Attribute.StateFocused },
						new int[] { Android.Resource.Attribute.StatePressed },
						new int[] { Android.Resource.Attribute.StateSelected },
						new int[] { }
					},
					new int[] { CaptionColorSelected, CaptionColorSelected, CaptionColorSelected, CaptionColor }
				));
			} else {
				caption.SetTextColor (CaptionColor);
			}

			// A null or empty Value hides the second line entirely; otherwise it gets the same
			// color logic as the caption.
			if (string.IsNullOrEmpty (this.Value)) {
				value.Visibility = ViewStates.Gone;
			} else {
				value.Text = this.Value;
				value.Visibility = ViewStates.Visible;

				if (Selectable) {
					value.SetTextColor(new ColorStateList(
						new int[][] {
							new int[] { Android.Resource.Attribute.StateFocused },
							new int[] { Android.Resource.Attribute.StatePressed },
							new int[] { Android.Resource.Attribute.StateSelected },
							new int[] { }
						},
						new int[] { ValueColorSelected, ValueColorSelected, ValueColorSelected, ValueColor }
					));
				} else {
					value.SetTextColor (ValueColor);
				}
			}
		}
	}
}
