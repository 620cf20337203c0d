/*
 * A section with an empty caption holding one right-image row, captioned "Error", with the given
 * text as its value.
 */
namespace AldeTro.UI.ListTemplate
{
	public class ErrorSection : TableSection
	{
		public ImageTextCell ListItem { get; private set; }

		public ErrorSection(string exception)
			: base ("")
		{
			ListItem = new RightImageTextCell("Error", exception) {
				ImageResourceID = 2131165527
			};

			Add(ListItem);
		}
	}
}
