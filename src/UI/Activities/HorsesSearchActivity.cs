/*
 * Handles search intents by listing horses from the local Horses table whose name or far-side
 * brand starts with the query, ignoring case, sorted by name. Because the activity is SingleTop,
 * repeated searches arrive through OnNewIntent and rebuild the list in place. Tapping a row opens
 * HorseTabActivity for that horse.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Database;
using AldeTro.UI;
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Horse Search",
              ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
              LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
              Exported = true)]
    [IntentFilter(new string[] { Intent.ActionSearch })]
    [MetaData("android.app.searchable",
        Resource = "@xml/searchable")]
    public class HorsesSearchActivity : AldeTroListActivity
    {

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            HandleIntent(this.Intent);
            SetContentView(Resource.Layout.AldeTroList);
        }

        protected override void OnNewIntent(Intent intent)
        {
            HandleIntent(intent);
        }

        void HandleIntent(Intent intent)
        {
            // Intents other than search leave the list unchanged.
            if (Intent.ActionSearch == intent.Action)
            {
                var query = intent.GetStringExtra(SearchManager.Query);
               
                var horses = App.Data.TalrotoSql.Horses.Where(h => this.DoesHorseMatch(h, query)).OrderBy(h => h.Name);

                var section = new TableSection("");

                foreach (var horse in horses)
                {
                    var horseItem = new TextCell(null, null) { Caption = horse.Name };

                    horseItem.Tapped += () =>
                        {

                            HorseTabActivity.Start(this, horse.HorseID, false);
                        };                    

                    section.Add(horseItem);
                }
                this.ListAdapter = section;
                section.NotifyDataSetChanged();

            }
        }

        // The name is checked first and the brand only if the name does not match; a query of
        // "sta" matches a horse named "Starlight" or one whose brand starts with "STA". A null
        // name or brand fails its check.
        bool DoesHorseMatch(Horse horse, string query)
        { 
            if (horse.Name != null && horse.Name.StartsWith(query, StringComparison.InvariantCultureIgnoreCase))
            { 
                return true;
            }

            return horse.FarSideBrands?.StartsWith(query, StringComparison.InvariantCultureIgnoreCase) ?? false;
        }
    }
}
