/*
 * A text row with a check box. ConfigureView fills the texts through the base, then sets the box
 * from IsChecked; nothing here reads the box back into IsChecked.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AldeTro;

namespace AldeTro.UI.ListTemplate
{
	public class CheckBoxCell : TextCell
	{
		private const int LAYOUT_ID = 2131427379;

		public override int ViewLayoutID {
			get { return LAYOUT_ID; }
		}

		public bool IsChecked { get; set; }

		public CheckBoxCell (string caption = null, string value = null)
			: base(caption, value)
		{
		}

		public override void ConfigureView (View view)
		{
			base.ConfigureView (view);

			var checkBox = view.FindViewById<CheckBox>(2131230727);
			checkBox.Checked = IsChecked;
		}
	}
}
