/*
 * An image row that behaves like ImageTextCell except for its layout. Its own class also gives it
 * a separate view type for recycling.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AldeTro;

namespace AldeTro.UI.ListTemplate
{
	public class RightImageTextCell : ImageTextCell
	{
		private const int LAYOUT_ID = 2131427381;

		public override int ViewLayoutID {
			get { return LAYOUT_ID; }
		}

		public RightImageTextCell (string caption = null, string value = null)
			: base(caption, value)
		{
		}
	}
}
