/*
 * Lists people and firms through the shared view-by base class and opens a person's tabs when one
 * is selected. The options menu can add a person or open people reports. A new person is edited in
 * PersonEditActivity, started for result under request code 9977, and only a Result.Ok reply
 * reloads the list.
 */
using System;
using System.Linq;
using AldeTro.UI.Forms;
using AldeTro.UI.Forms.Pages;
using AldeTro.UI.PersonList;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;


namespace AldeTro.UI.Activities
{
    [Activity(Label = "People and Firms", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PeopleAndFirmsListActivity : ViewByBaseActivity<Person, PersonViewBy, PersonOrderBy, PersonListItemTemplate>
    {
        /// <summary>
        /// The factory is built from the local database when the activity object is created, and
        /// SupportedViewBys reads its All list.
        /// </summary>
        private readonly PersonViewByFactory __viewByFactory = new PersonViewByFactory(App.Data.TalrotoSql);

        #region Activity
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            UIUtil.SetScrollProperties(ListView);
        }

        #endregion
        #region Properties

        public override string RootTitle { get { return ActivityTitle; } }

        public override PersonViewBy[] SupportedViewBys
        {
            get
            {
                // A new array is built on each read.
                return __viewByFactory.All.ToArray();
            }
        }
        #endregion
        #region Base overrides

        //General Stuff
        private const string ActivityTitle = "People and Firms";

        //Main Activity Menu Methods
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.PeopleActivity, menu);

            // The reports item stays only when at least one ad-hoc report has the category
            // "people", compared ignoring case, and the config says ad-hoc reports are supported.
            if (!App.Data.TalrotoSql.AdHocReports.Where(r => string.Equals(r.Category, "people", StringComparison.OrdinalIgnoreCase)).Any() || !App.Data.Config.AdHocReportsSupported())
            {
                menu.RemoveItem(Resource.Id.menu_reports);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_new:
                    var intent = new Intent(this, typeof(PersonEditActivity));
                    // An id of 0 is passed for the new person, and OnActivityResult checks the
                    // same 9977 code.
                    intent.PutExtra(PersonEditActivity.Args.PersonId, 0);
                    StartActivityForResult(intent, 9977);
                    return true;
                case Resource.Id.menu_reports:
                    FormsUtil.StartActivityWithNavigation(new SelectReportPage("people"));
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        //runs a person though the person tabs when they are selected in the ListView
        protected override void OnEntitySelected(Person person)
        {
            PersonTabActivity.Start(this, person.PersonID);
        }

        #endregion

        #region Search support

        public override bool OnSearchRequested()
        {
            PeopleAndFirmsSearchActivity.Start(this);

            // The custom search screen has already been started, so returning false keeps the
            // platform search UI from opening as well.
            return false; // don't use built-in search
        }
        #endregion
        #region New Person
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only a successful edit under this code reloads the list, so cancelling leaves it
            // unchanged.
            if (requestCode == 9977)
            {
                if (resultCode == Result.Ok)
                {
                    LoadItemsAsync();
                }
            }
        }
        #endregion

    }
}
