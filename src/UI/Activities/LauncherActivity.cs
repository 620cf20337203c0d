/*
 * Entry activity that starts Xamarin.Forms, hosts a Forms application whose first page is the
 * login page, and then starts App Center analytics and crash reporting.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "AldeTro", MainLauncher = true, Icon = "@drawable/icon")]
    public class LauncherActivity : FormsApplicationActivity
    {
        private sealed class AppImpl : Xamarin.Forms.Application
        {
            public AppImpl()
            {
                this.MainPage = new AldeTro.UI.Forms.Pages.LoginPage();
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms must be initialised before LoadApplication builds the pages.
            Xamarin.Forms.Forms.Init(this, bundle);

            this.LoadApplication(new AppImpl());

            AppCenter.Start("<app-center-secret>", typeof(Analytics), typeof(Crashes));
        }
    }
}
