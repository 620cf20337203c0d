/*
 * Shows the field of one race as a header with the race name and prize money, followed by one row
 * per runner. Start packs the race, race entry, horse and title into intent extras. OnCreate reads
 * them, shows a loading row and fetches a DataSet from RacingDataService on a background task. The
 * UI-thread continuation fills the header from the first table and the rows from the second,
 * highlighting the row for the given race entry.
 */
#nullable disable
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Environment = System.Environment;
using Android.Views;
using Android.Widget;
using AldeTro.Models.Filters.Horses;
using AldeTro.UI.ListTemplate;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// Get the field of a race
    /// </summary>
    [Activity(ScreenOrientation = (ScreenOrientation)ScreenOrientation.Portrait, Label = "Fields")]
    public class RunnersFieldsListActivity : AldeTroListActivity
    {
        /// <summary>
        /// Built anew on each load and used directly as the list adapter.
        /// </summary>
        private TableSection TListAdapter;

        /// <summary>
        /// raceCode must be nonzero because OnCreate throws on 0; horseId is used only when the
        /// highlighted row is tapped.
        /// </summary>
        public static void Start(Context ctxt, int raceCode, int raceEntryCode, int horseId, string title)
        {
            var intent = new Intent(ctxt, typeof(RunnersFieldsListActivity));
            intent.PutExtra(Args.RaceId, raceCode);
            intent.PutExtra(Args.RaceEntryId, raceEntryCode);
            intent.PutExtra(Args.HorseId, horseId);
            intent.PutExtra(Args.Title, title);
            ctxt.StartActivity(intent);
        }

        public static class Args
        {
            public const string RaceId = "RaceId";
            public const string RaceEntryId = "RaceEntryId";
            public const string HorseId = "HorseId";
            public const string Title = "Title";
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            int raceID = Intent.GetIntExtra(Args.RaceId, 0);
            int raceEntryID = Intent.GetIntExtra(Args.RaceEntryId, 0);
            int horseID = Intent.GetIntExtra(Args.HorseId, 0);
            string title = Intent.GetStringExtra(Args.Title);

            if (!string.IsNullOrEmpty(title))
                Title = title;

            // Checked after the title is applied but before the layout is loaded.
            if (raceID == 0) { throw new Exception("No raceID passed in"); }

            SetContentView(Resource.Layout.FieldsDetailsLayout);

            TextView txtRaceName = FindViewById<TextView>(Resource.Id.FieldsDetailsTitle);

            TextView txtPrizeMoney = FindViewById<TextView>(Resource.Id.FieldsDetailsPrizeMoney);

            ListAdapter = new LoadingSection();

            // The web call runs off the UI thread. If the call throws, the UI callback shows a
            // message instead of reading t.Result.
            Task.Factory.StartNew(() =>
            {
                using (var webservices = new Services.RacingData.RacingDataService())
                {
                    return webservices.GetMobileFieldsDS(raceID, App.Data.Config.ServiceProviderID);
                }
            }).ContinueWith(t =>
            {
                RunOnUiThread(() =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        Toast.MakeText(this, "Unable to load the field.", ToastLength.Long).Show();
                        return;
                    }

                    var ds = t.Result;

                    // Table 0 must have at least one row whose first two columns are strings: the
                    // race name, then the prize money.
                    DataRow dr = ds.Tables[0].Rows[0];

                    txtRaceName.Text = (string)dr[0];
                    txtPrizeMoney.Text = (string)dr[1];

                    // An empty prize money string hides its view, so the header shows only the
                    // race name.
                    if (txtPrizeMoney.Text == "")
                        txtPrizeMoney.Visibility = ViewStates.Gone;

                    TListAdapter = new TableSection("");

                    foreach (DataRow dri in ds.Tables[1].Rows)
                    {
                        string caption = (string)dri[0];
                        string text = (string)dri[1];
                        // Text is split on carriage returns and leftover line feeds are removed,
                        // so "a\r\nb" becomes "a" and "b", which are joined again with the
                        // platform newline.
                        string[] astrfields = text.Split('\r').Select(l => l.Replace("\n", string.Empty)).ToArray();

                        text = string.Join(Environment.NewLine, astrfields);

                        var tc = new TextCell
                        {
                            Caption = (string)dri[0],
                            Value = text,
                        };

                        // Column 2 holds the race entry ID; only the row matching raceEntryID
                        // turns red and becomes tappable, opening the horse passed to Start.
                        if ((int)dri[2] == raceEntryID)
                        {
                            tc.CaptionColor = Color.Red;
                            tc.ValueColor = Color.Red;
                            tc.Tapped += () =>
                            {
                                HorseTabActivity.Start(this, horseID, false);
                            };
                        }

                        TListAdapter.Add(tc);
                    }
                    // The section replaces the loading placeholder as the adapter.
                    ListAdapter = TListAdapter;
                    TListAdapter.NotifyDataSetChanged();
                });
            });
        }
    }
}
