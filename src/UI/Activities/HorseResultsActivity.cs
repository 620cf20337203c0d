/*
 * Shows one horse's race results in the shared runners list. The horse ID comes from the launching
 * intent, and the rows come from a web API call made with the stored credentials.
 */
using Android.App;

using AldeTro.Composites;

namespace AldeTro.UI.Activities
{
	[Activity(Label = "Results", ScreenOrientation =Android.Content.PM.ScreenOrientation.Landscape)]
	public class HorseResultsActivity : RunnersListActivityBase
    {
		
		public HorseResultsActivity()
		{
			this.Title = "Results";
		}

        protected override MobileRunnersResult[] GetRunners()
        {
            // A missing "HorseID" extra gives 0, and that value is still sent to the web API.
            var horseId = Intent.GetIntExtra("HorseID", 0);

            var runners = App.Data.WebApi.GetMobileRaceResults(App.Data.Config.UserID, App.Data.Config.Password, horseId, App.ClientVersion);
            return runners;

        }
    }
}
