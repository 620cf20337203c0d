/*
 * A section with an empty caption holding one LoadingItem, exposed through ListItem.
 */
namespace AldeTro.UI.ListTemplate
{
	public class LoadingSection : TableSection
	{
		public TextCell ListItem { get; private set; }

		public LoadingSection() 
			: base ("")
		{
			ListItem = new LoadingItem("Loading") {
				ImageResourceID = 2131165527
			};

			Add(ListItem);
		}
	}
}
