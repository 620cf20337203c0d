using System;
using Xamarin.Forms;

namespace AldeTro.UI.Forms
{
	/// <summary>
	/// Stand-in tables for a table view that is still filling, or whose filling failed.
	/// </summary>
	public static class TableViewUtil
	{
		/// <summary>
		/// A table with a single "Loading ..." row.
		/// </summary>
		public static TableRoot CreateLoadingRoot()
		{
			return new TableRoot {
				new TableSection {
					new Xamarin.Forms.TextCell { Text = "Loading ...", TextColor = UIConstants.SlateGrayForms },
				},
			};
		}

		/// <summary>
		/// A table with an "Error" section holding one red row with the exception's message.
		/// </summary>
		public static TableRoot CreateExceptionRoot(Exception ex)
		{
			return new TableRoot {
				new TableSection("Error") {
					new Xamarin.Forms.TextCell { Text = ex.Message, TextColor = Color.Red, Detail = ex.GetType().Name, DetailColor = UIConstants.SlateGrayForms },
				},
			};
		}
	}
}
