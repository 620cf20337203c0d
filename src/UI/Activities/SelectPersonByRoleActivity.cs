/*
 * Lets the user pick one person holding a given role, or all of them, and returns the choice as a
 * PersonID extra on the result intent, where 0 means all. The role and the current person arrive
 * as intent extras. A loading list is shown while people are queried on a background thread. It is
 * then replaced by alphabetical sections with a tick beside the current choice.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using AldeTro.UI.Forms.Pages;
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Select Person By Role", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class SelectPersonByRoleActivity : AldeTroListActivity
	{
		private int RoleID;
		private int PersonID; //optionally pass the current person so we can show a tick

		public static class Args
        {
			public const string RoleID = "RoleID";
			public const string PersonID = "PersonID";
        }

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			// A missing extra reads as 0, so with no PersonID passed, the All row gets the tick.
			RoleID = Intent.GetIntExtra(Args.RoleID, 0);
			PersonID = Intent.GetIntExtra(Args.PersonID, 0);

			SetContentView(Resource.Layout.ScrollMenu);

            this.ListAdapter = new LoadingSection();

            FillListAsync();
        }

        private async void FillListAsync()
        {
            var root = new TableRoot();

            // Only links whose DateExpired equals DateTime.MinValue are kept.
            string query = @"SELECT Person.*
                    FROM Person
                    JOIN PersonRole ON Person.PersonID = PersonRole.PersonID
                   WHERE PersonRole.RoleID = ?
                     AND PersonRole.DateExpired = ?
                ORDER BY Person.DisplayName ASC";

            // Groups use the first character of the display name, or "-" for an empty one, and
            // keep the query's name order. For example, "Adam", "Alice" and "Bob" give section A
            // and then section B.
            IGrouping<string, Person>[] groups = await Task.Run(() =>
                (from p in App.Data.TalrotoSql.Query<Person>(query, this.RoleID, DateTime.MinValue)
                 group p by (string.IsNullOrEmpty(p.DisplayName) ? "-" : p.DisplayName[0].ToString())).ToArray());

            var allSection = new TableSection(" ");

            var allCell = new RightImageTextCell("All trainers");
            if (this.PersonID == 0)
                allCell.ImageResourceID = Resource.Drawable.tick;
            allCell.Tapped += () =>
            {
                var mainMenuIntent = new Intent(this, typeof(MainMenuActivity));
                mainMenuIntent.PutExtra(Args.PersonID, 0);
                // The result intent is not started and only carries the PersonID extra back to the
                // caller.
                this.SetResult(Result.Ok, mainMenuIntent);
                this.Finish();
            };
            allSection.Add(allCell);

            root.Add(allSection);

            //create one section per person grouping
            foreach (IGrouping<string, Person> group in groups)
            {
                var personsSection = new TableSection(group.Key);
                foreach (Person person in group)
                {
                    var personCopy = person;
                    var personCell = new RightImageTextCell(person.DisplayName);
                    if (person.PersonID == this.PersonID)
                        personCell.ImageResourceID = Resource.Drawable.tick;
                    personCell.Tapped += () =>
                    {
                        var mainMenuIntent = new Intent(this, typeof(MainMenuActivity));
                        mainMenuIntent.PutExtra(Args.PersonID, personCopy.PersonID);
                        this.SetResult(Result.Ok, mainMenuIntent);
                        this.Finish();
                    };
                    personsSection.Add(personCell);
                }

                root.Add(personsSection);
            }

            // This runs after the await resumes on the UI thread, and it replaces the loading
            // section.
            this.ListAdapter = root;
        }
	}
}
