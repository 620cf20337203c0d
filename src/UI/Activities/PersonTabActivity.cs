/*
 * Shows one person as a tabbed screen: the person is found by the ID carried in the launching
 * intent, and each tab is its own activity whose intent carries that ID. The tabs and title are
 * built from scratch on creation and again whenever the edit or note-entry screen returns Ok, so
 * changes show up without restarting. Configuration flags decide whether the notes tab and the
 * add-note menu item appear.
 */
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AldeTro.UI.Activities
{
  [Activity(Label = "Person", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
  public class PersonTabActivity : AldeTroTabActivity
  {
    public static class Args
    {
      public const string PersonID = "personID";
    }

    private int PersonID;


    /// <summary>
    /// Stores the ID under Args.PersonID, the key OnCreate reads back, so callers should launch
    /// through this method.
    /// </summary>
    public static void Start(Context context, int personID)
    {
      Intent intent = new Intent(context, typeof(PersonTabActivity));
      intent.PutExtra(Args.PersonID, personID);
      context.StartActivity(intent);
    }

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
      SetContentView(Resource.Layout.m_person_tab_layout);

      // Bundle.GetInt returns 0 when the key is absent, so an intent not built by Start reads as
      // ID 0.
      PersonID = Intent.Extras.GetInt(Args.PersonID);

      BuildTable();
    }

    private void BuildTable()
    {
      // FirstOrDefault returns the first person whose ID matches, or null if none does.
      Person person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == PersonID);
      Title = person.DisplayName;

      // Removing the old tabs first lets the edit and note results call BuildTable again without
      // adding duplicate tabs.
      TabHost.ClearAllTabs();

      TabHost.SetBackgroundColor(Color.White);

      TabHost.TabSpec mainTab = TabHost.NewTabSpec("main");
      mainTab.SetIndicator("Main");
      Intent mainOrganizationIntent = new Intent(this, typeof(PersonMainTab))
        .AddFlags(ActivityFlags.ClearTop);
      mainOrganizationIntent.PutExtra(Args.PersonID, PersonID);
      mainTab.SetContent(mainOrganizationIntent);

      TabHost.AddTab(mainTab);

      TabHost.TabSpec horsesTab = TabHost.NewTabSpec("horses");
      horsesTab.SetIndicator("Horses");
      Intent horsesIntent = new Intent(this, typeof(PersonHorsesActivity));
      // The horses and notes tabs receive the ID under the keys "PersonId" and "PersonID", not
      // Args.PersonID ("personID"), so each child activity must read the spelling it is sent.
      horsesIntent.PutExtra("PersonId", PersonID);
      horsesTab.SetContent(horsesIntent);

      TabHost.AddTab(horsesTab);

      if (App.Data.Config.PersonScreenShowNotes)
      {
        TabHost.TabSpec notesTab = TabHost.NewTabSpec("notes");
        notesTab.SetIndicator("Notes");
        Intent notesIntent = new Intent(this, typeof(PersonNotesActivity));
        notesIntent.PutExtra("PersonID", PersonID);
        notesTab.SetContent(notesIntent);

        TabHost.AddTab(notesTab);
      }
    }


    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      this.MenuInflater.Inflate(Resource.Menu.menu_person_activity, menu);

      // Remove the notes menu item if notes are not shown or note entry is not allowed
      if (!App.Data.Config.PersonScreenShowNotes || App.Data.Config.NoteEntryAllowed == false)
      {
        menu.RemoveItem(Resource.Id.m_note_add_btn);
      }

      return true;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      switch (item.ItemId)
      {
        case Resource.Id.m_edit_btn:
          Intent personEditActivity = new Intent(this, typeof(PersonEditActivity));
          personEditActivity.PutExtra("PersonId", PersonID);
          // Request code 9977 marks this result as coming from the edit screen in
          // OnActivityResult.
          StartActivityForResult(personEditActivity, 9977);
          return true;

        case Resource.Id.m_note_add_btn:
          Intent noteEntryActivity = new Intent(this, typeof(PersonNoteEntryActivity));
          noteEntryActivity.PutExtra(PersonNoteEntryActivity.Args.PersonID, this.PersonID);
          StartActivityForResult(noteEntryActivity, 9978);

          return true;
      }

      return base.OnOptionsItemSelected(item);
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);

      // Ok from either screen rebuilds the tabs; any other result or request code leaves the
      // screen as it is.
      switch (requestCode)
      {
        case (9977):     // Person Edit Activity
          if (resultCode == Result.Ok)
          {
            BuildTable();
          }
          break;

        case (9978):     // Note Entry Activity
          if (resultCode == Result.Ok)
          {
            BuildTable();
          }
          break;
      }
    }
  }
}
