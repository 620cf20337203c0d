/*
 * Searches the locally stored people by display-name prefix and lists the matches; tapping a row
 * opens that person's tab. There are two ways in: editing the query box or pressing the search
 * button runs DoLocalSearch, and a system search intent reaching the existing instance goes
 * through OnNewIntent to handleIntent. Each search builds a new TableSection and swaps it in as
 * the list adapter rather than editing the old one.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AldeTro.UI.ListTemplate;
using Android.Graphics;
using Android;
using Android.Text;

namespace AldeTro.UI.Activities {
	/// <summary>
	/// With SingleInstance launch mode, later search intents reach this instance through
	/// OnNewIntent instead of creating a new activity; the filter and metadata register it as a
	/// searchable target configured by the xml resource.
	/// </summary>
	[Activity(Label = "People and Firms Search", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Exported = true)]
	[IntentFilter(new[] { Intent.ActionSearch })]
	[MetaData(("android.app.searchable"), Resource = "@xml/searchable")]
	public class PeopleAndFirmsSearchActivity : AldeTroListActivity {
		
		// Opens the screen without a query, so the list stays empty until the user types.
		public static void Start(Context context) {

			var intent = new Android.Content.Intent(context, typeof(PeopleAndFirmsSearchActivity));
			context.StartActivity(intent);
			
		}
		
		protected override void OnCreate(Bundle savedInstanceState) {

            base.OnCreate(savedInstanceState);

            // An empty section is attached before the layout is set, so the list has an adapter
            // from the start.
            var section = new TableSection("");
			ListAdapter = section;

            SetContentView(Resource.Layout.PeopleAndFirmsSearchLayout);
                        
            var queryField = FindViewById<EditText>(Resource.Id.QueryTextBox);
            queryField.SetBackgroundColor(Color.White);
            
            // The search reruns after every edit, so the list follows each keystroke; the button
            // repeats the same search on demand.
            queryField.AfterTextChanged += (s, e) => { DoLocalSearch(queryField.Text); };

            var queryimageButton = FindViewById<ImageButton>(Resource.Id.SearchImageButton);
            
            queryimageButton.Click += (s, e) => { DoLocalSearch(queryField.Text); };


        }

		// Builds a new section of people whose display name starts with the query, ignoring case,
		// and keeps them in store order without sorting. For example, "jo" matches "John Smith"
		// and "JOAN" but not "Mary Jones".
		private void DoLocalSearch(string query) {
			var section = new TableSection("");
			// An empty query clears the list; without this check, StartsWith("") would match every
			// person with a name.
			if (query != "") {
                var result = App.Data.TalrotoSql.People.Where(p => (p.DisplayName != null) && p.DisplayName.StartsWith(query, StringComparison.OrdinalIgnoreCase));
				
				foreach (var person in result) {

					var cell = new TextCell() {
						
						Caption = person.DisplayName,
						Value = "",
						
					};
					cell.Tapped += () => {
						
						// The person's ID is handed to PersonTabActivity.Start.
						PersonTabActivity.Start(this, person.PersonID);

					};
					section.Add(cell);

				}

			}

			// The new section replaces the old adapter, and the notify call makes the list redraw
			// its rows.
			ListAdapter = section;
			section.NotifyDataSetChanged();

		}

		protected override void OnNewIntent(Intent intent)
		{

            handleIntent(intent);
                        
            } // end OnNewIntent
        
                // Acts only on ACTION_SEARCH intents and leaves the list unchanged for any other
                // action. The query comes from the SearchManager.Query extra, and matches are
                // sorted by display name. A tap starts PersonTabActivity directly with a
                // "personID" extra instead of calling the Start helper.
                private void handleIntent(Intent intent)
        {
            
                        
            if(Intent.ActionSearch == intent.Action)
            {
                var query = intent.GetStringExtra(SearchManager.Query);
                
                var result = App.Data.TalrotoSql.People.Where((p) => doesPersonMatch(p, query)).OrderBy((p) => p.DisplayName);

                var section = new TableSection("");

                foreach (var person in result)
                {
                    var personCopy = person; // Do this for closure.
                    var cell = new TextCell()
                    {
                        Caption = person.DisplayName,
                    };

                    cell.Tapped += () => {
                        var newIntent = new Android.Content.Intent(this, typeof(PersonTabActivity));
                        newIntent.PutExtra("personID", personCopy.PersonID);
                        StartActivity(newIntent);
                    };

                    section.Add(cell);
                }

                ListAdapter = section;
                section.NotifyDataSetChanged();

            }
        
        } // end handleIntent

        // Uses the same prefix rule as DoLocalSearch; people with a null display name never match.
        private Boolean doesPersonMatch(Person person, String query)
        {
            return person.DisplayName != null && person.DisplayName.StartsWith(query, StringComparison.OrdinalIgnoreCase);
        }


    }

}
