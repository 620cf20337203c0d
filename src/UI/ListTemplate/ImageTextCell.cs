/*
 * A text row with an image view. ConfigureView fills the image from Bitmap, otherwise from
 * ImageResourceID, otherwise hides it. Scaling defaults to CenterInside.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AldeTro;

namespace AldeTro.UI.ListTemplate
{
	public class ImageTextCell : TextCell
	{
		public override int ViewLayoutID {
			get { return 2131427378; }
		}

		public int ImageResourceID { get; set; }
		public Bitmap Bitmap { get; set; }
		public ImageView.ScaleType ImageScaleType { get; set; }

		public ImageTextCell(string caption = null, string value = null)
			: base(caption, value)
		{
			ImageScaleType = ImageView.ScaleType.CenterInside;
		}

		public override void ConfigureView (View view)
		{
			base.ConfigureView (view);

			var image = view.FindViewById<ImageView>(2131230723);

			// Bitmap wins when both are set. An ImageResourceID of 0 counts as none; the image is
			// then set to Gone, so it takes no space in the row.
			if (Bitmap != null) {
				image.Visibility = ViewStates.Visible;

				image.SetScaleType(ImageScaleType);
				image.SetImageBitmap(Bitmap);
			} else if (ImageResourceID != 0) {
				image.Visibility = ViewStates.Visible;

				image.SetScaleType(ImageScaleType);
				image.SetImageResource(ImageResourceID);
			} else {
				image.Visibility = ViewStates.Gone;
			}
		}
	}
}
