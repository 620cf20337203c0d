using System;
using System.Linq;
using AldeTro.Composites;
using AldeTro.Models.Vetting;

namespace AldeTro.UI.Forms.Pages
{
	public partial class LamenessPage
	{
		/// <summary>
		/// The Save command. A changed scoring that the list would show as incomplete (not every
		/// limb covered, or a reading without a score) is saved only after the user confirms;
		/// anything else goes straight to SaveScoring, which also reports an unchanged scoring.
		/// </summary>
		private async void PreSaveScoring()
		{
			var model = Model;

			if (model.IsDirty) {
				var description = LamenessModel.BuildDescription(new LamenessPackaged {
					ProcedureHistory = model.ProcedureHistory,
					Lamenesses = model.Lamenesses.ToArray(),
				});

				if (description.IndexOf("incomplete", StringComparison.OrdinalIgnoreCase) != -1) {
					var save = await DisplayAlert(null, "This lameness check is incomplete. Do you wish to save it anyway?", "Yes", "No");
					if (!save) return;
				}
			}

			SaveScoring();
		}
	}
}
