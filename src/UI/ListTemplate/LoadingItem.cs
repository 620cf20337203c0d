/*
 * A loading row with its own layout. Unlike its base, it only sets the caption text. The default
 * caption is "Loading...".
 */
using Android.Views;
using Android.Widget;

namespace AldeTro.UI.ListTemplate
{
	public class LoadingItem : ImageTextCell
	{
		private const int LAYOUT_ID = 2131427383;

		public override int ViewLayoutID {
			get { return LAYOUT_ID; }
		}

		public LoadingItem(string caption = "Loading...")
			: base(caption, null)
		{

		}

		public override void ConfigureView(View view)
		{
			var caption = view.FindViewById<TextView>(Android.Resource.Id.Text1);
			caption.Text = Caption;
		}
	}
}
