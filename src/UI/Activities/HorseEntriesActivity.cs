/*
 * Supplies two runner lists to the shared RunnersListActivityBase, each by overriding GetRunners
 * with a different web API call: one list holds the current user's runners, the other the race
 * entries of one horse whose ID arrives in the intent.
 */
#nullable disable
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AldeTro.Composites;

namespace AldeTro.UI.Activities
{
    [Android.App.Activity(ScreenOrientation = (ScreenOrientation)ScreenOrientation.Portrait, Label = "Runners")]
    public class RunnersActivity : RunnersListActivityBase
    {
        public RunnersActivity()
        {
            Title = "Runners";
        }

        protected override MobileRunnersResult[] GetRunners()
        {
            // When IsVet is true, the farrier variant is called instead, which also sends the
            // saved TrainerID and State; a null State is sent as an empty string.
            if (App.Data.Config.IsVet == false)
            {
                return App.Data.WebApi.GetMobileRunners(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion);
            }
            else
            {
                var runners = App.Data.WebApi.GetMobileRunnersFarrier(App.Data.Config.UserID, App.Data.Config.Password, App.Settings.TrainerID, App.Settings.State ?? "", App.ClientVersion);
                return runners;
            }
        }
    }

    /// <summary>
    /// Report showing the race entries of a horse
    /// </summary>
    [Android.App.Activity(ScreenOrientation = (ScreenOrientation)ScreenOrientation.Portrait, Label = "Fields")]
    public class HorseEntriesActivity : RunnersListActivityBase
    {
        public HorseEntriesActivity()
        {
            Title = "Fields";
        }

        protected override MobileRunnersResult[] GetRunners()
        {
            // A missing HorseID extra yields 0, which is passed to the web call unchanged.
            int horseID = Intent.GetIntExtra("HorseID", 0);
            var runners = App.Data.WebApi.GetMobileRaceEntries(App.Data.Config.UserID, App.Data.Config.Password, horseID, App.ClientVersion);
            return runners;
        }
    }
}
