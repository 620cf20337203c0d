/*
 * A TableView whose ScrollTo only forwards to the ScrollRequested delegate; with none attached,
 * the call does nothing.
 */
using Xamarin.Forms;

namespace AldeTro.UI.Forms
{
	public class ScrollableTableView : TableView
	{
		public bool AndroidFastScrollEnabled { get; set; }
		public ScrollRequestedDelegate ScrollRequested;

		public void ScrollTo(Cell cell, bool animated)
		{
			ScrollRequested?.Invoke(cell, animated);
		}

		public delegate void ScrollRequestedDelegate(Cell cell, bool animated);
	}
}
