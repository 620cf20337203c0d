/*
 * Shows one person's notes as a tappable list, downloaded off the UI thread from the web API in
 * one of two note formats chosen by a config flag. OnCreate reads the person id from the intent,
 * shows a loading placeholder and starts FillListAsync. That method builds a table section in
 * which each cell carries an Options menu: edit, delete, completion toggles (registry notes only)
 * and links. Delete and completion changes alter the note object, send it back through an update
 * call and then rebuild the whole list by calling FillListAsync again.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Net;
using Android.Content;
using Android.Content.PM;
using Newtonsoft.Json;
using System.Threading.Tasks;
using AldeTro.UI.ListTemplate;
using AldeTro.UI;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AldeTro.UI.Activities
{
	[Activity (Label = "Person", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class PersonNotesActivity : AldeTroListActivity
	{
		/// <summary>
		/// Intent extra keys that callers use to say which person to show.
		/// </summary>
		public static class Args
		{
			public const string PersonID = "PersonID"; 
		}


		/// <summary>
		/// Set in OnCreate from the intent; defaults to 0 when the extra is absent.
		/// </summary>
		private int PersonID;
		/// <summary>
		/// Read once in OnCreate, so every later refresh uses the same note format.
		/// </summary>
		private bool NoteRegistrySupported;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.ListScreenFromSection);

			PersonID = Intent.GetIntExtra (Args.PersonID, 0);

			this.NoteRegistrySupported = App.Data.Config.NoteRegistrySupported;
			// Falls back to an empty title when the person is not found in the local store.
			Title = App.Data.TalrotoSql.People.Find (PersonID)?.DisplayName ?? "";

			// Placeholder adapter that stays until a fill method assigns the real section.
			ListAdapter = new LoadingSection ();
			FillListAsync ();
		}

		/// <summary>
		/// Async void so OnCreate and the action handlers can start it as a refresh without
		/// awaiting it. Exceptions from either fill method must be caught here, because an async
		/// void method has no caller to receive them; on failure the list becomes an error section.
		/// </summary>
		private async void FillListAsync()
		{
			try {
				if (NoteRegistrySupported)
					await FillListWithNoteRegistryNotesAsync ();
				else
					await FillListWithNormalNotesAsync ();
			} catch (Exception ex) {
				MessageBox.Show ("Unable to download notes. Please check your Internet connection.");
				Console.WriteLine ("Horse notes download failed: {0}", ex);
				ListAdapter = new ErrorSection (ex.ToString ());
			}
		}

		private async Task FillListWithNoteRegistryNotesAsync()
		{
			var root = new TableSection ("");
			// The web call, newest-first sort and billing filter run on a thread-pool thread; the
			// cell building below runs after the await.
			var notes = await Task.Run(() =>
				{
					// download
                    var all = App.Data.WebApi.GetNoteRegistryNotesForEntity(App.Data.Config.UserID, App.Data.Config.Password, PersonID, "Person", App.ClientVersion)
                        .OrderByDescending(n => n.NotesDate)
                        .ToArray();

                    // Billing notes are hidden unless the config allows them; the match ignores
                    // case, so "billing" is dropped too.
                    if (!App.Data.Config.PersonScreenShowBillingNotes)
                        all = all.Where(n => !string.Equals(n.SubType, "Billing", StringComparison.InvariantCultureIgnoreCase)).ToArray();

                    return all;
				});

			for (int i = 0; i < notes.Length; i++) {
				var note = notes [i];
					
				var stb = new StringBuilder (note.Notes);
				// The horse line is added only for a nonzero id that also exists locally;
				// otherwise it is silently omitted.
				if (note.LinkHorseID != 0) {
					var linkHorse = App.Data.TalrotoSql.Horses.Find (note.LinkHorseID);
					if (linkHorse != null) {
						stb.AppendLine ();
						stb.AppendLine ("Linked horse: ").AppendLine (linkHorse.Name);
					}
				}

				// default(DateTime) means "no date" throughout; set dates are shown as
				// day/month/year.
				if (note.FollowUpDate != default (DateTime)) {
					stb.AppendLine ();
					stb.Append ("Follow up date: ").Append (note.FollowUpDate.ToString ("dd/MM/yyyy"));
				}

				if (note.CompletedDate != default (DateTime)) {
					stb.AppendLine ();
					stb.Append ("Completed on: ").Append (note.CompletedDate.ToString ("dd/MM/yyyy"));

					if (!string.IsNullOrEmpty (note.CompletedBy))
						stb.Append (" by ").Append (note.CompletedBy);
				}

				// Trim strips the newline that AppendLine leaves after a linked horse name when
				// nothing follows it.
				var cell = new RightImageTextCell(null, null)
					{
						Caption = note.NotesDate.ToShortDateString() + ": " + note.NotesSubject,
						Value = stb.ToString ().Trim(),
					};

				// Titles and actions are kept as pairs because the tap handler maps the selected
				// index straight back into this list.
				var popUpActions = new List<(string title, Action action)> ();
				popUpActions.Add (("Edit note", () => {
						var editNoteIntent = new Intent (this, typeof(PersonNoteEntryActivity));
						editNoteIntent.PutExtra (PersonNoteEntryActivity.Args.PersonID, PersonID);
						editNoteIntent.PutExtra (PersonNoteEntryActivity.Args.NoteRegistryNoteSerialized, JsonConvert.SerializeObject (note)); 
						StartActivity (editNoteIntent);
					}));
				// The note is deleted only from the confirmation dialog's Delete button.
				popUpActions.Add (("Delete note", async () => {
						var dialog = new PopUpDialog { Title = "Delete note", Text = "Are you sure you wish to delete this note?", 
							Buttons = { 
								{"Delete", async delegate {
										await DeleteNoteRegistryNoteAsync(note);
									}}
							}
						};			
						await dialog.ShowDialogAsync();	
				}));

				// Completion toggles appear only for notes with a follow-up date; which toggle
				// appears depends on whether a completion date is set.
				if (note.FollowUpDate != default (DateTime)) {
					if (note.CompletedDate == default (DateTime)) {

						popUpActions.Add (("Mark as complete", async () => { 
								try {
									// The local note is changed before the upload; the list is
									// rebuilt from a fresh download only when the update succeeds.
									note.CompletedDate = DateTime.Now;
									note.CompletedBy = ResolveUserName();
									note.NotesModifiedBy = ResolveUserName();

									await Task.Run(() => 
										App.Data.WebApi.UpdateNoteRegistryNote(App.Data.Config.UserID, App.Data.Config.Password, note, App.ClientVersion));
									FillListAsync ();
								} catch (Exception) {
									MessageBox.Show("Error updating note");
								}
							}));
					} else {
						popUpActions.Add (("Mark as incomplete", async () => {
								try {
									// Resetting to default(DateTime) is what the cell builder and
									// the toggle choice read as "not completed".
									note.CompletedDate = default (DateTime);
									note.CompletedBy = null;
									note.NotesModifiedBy = ResolveUserName();

									await Task.Run(() => 
										App.Data.WebApi.UpdateNoteRegistryNote(App.Data.Config.UserID, App.Data.Config.Password, note, App.ClientVersion));
									FillListAsync ();
								} catch (Exception) {
									MessageBox.Show("Error updating note");
								}
							}));
					}
				}

				// A photo link, when present, comes first in the Links menu, followed by links
				// found in the note text.
				var links = new List<string> ();
				if (note.PhotoID != 0) {
					cell.ImageResourceID = Resource.Drawable.camera;
					cell.ImageScaleType = ImageView.ScaleType.FitCenter;
					links.Add(UIUtil.GetPhotoUrl(note.PhotoID));
				}

				// Matches case-insensitively from "http:" or "https:" up to the next whitespace or
				// double quote, so a URL followed by a space or quote ends at that character.
				var linksMatches = Regex.Matches (note.Notes ?? String.Empty, @"(?i)https?:[^\s\""]*");
				foreach (Match linkMatch in linksMatches) {
					try {
						var linkStr = linkMatch.Value;
						// Parse serves only as a check; a match that throws is logged and left
						// out.
						Android.Net.Uri.Parse (linkStr);
						links.Add (linkStr);
					} catch (Exception) { 
						Console.WriteLine ("Invalid link");
					}
				}

				if (links.Count > 0)
					popUpActions.Add (("Links", () => {
						UIUtil.SelectSingleDialog(this, "Links", String.Empty, links.ToArray(), selectedIndex => {
							var uri = Android.Net.Uri.Parse (links[selectedIndex]);
							var intent = new Intent (Intent.ActionView);
							intent.SetData (uri);
							StartActivity (intent);
						});
					}));

				// The async lambdas become Actions, so selecting an entry starts the action
				// without the menu waiting for it.
				cell.Tapped += () => {
					UIUtil.SelectSingleDialog(this, "Options", string.Empty, popUpActions.Select(a => a.title).ToArray(), 
						selectedIndex => popUpActions[selectedIndex].action?.Invoke());
				};

				root.Add(cell);
			}

			ListAdapter = root;
		}

		/// <summary>
		/// The same list as the registry version, but without horse, follow-up or completion lines,
		/// and with no completion menu entries.
		/// </summary>
		private async Task FillListWithNormalNotesAsync()
		{
			var root = new TableSection ("");

			var notes = await Task.Run(() =>
				{
					// download
					var all =  App.Data.WebApi.GetNotesForEntity(App.Data.Config.UserID,App.Data.Config.Password,PersonID,"Person", App.ClientVersion)
                        .OrderByDescending(n => n.NotesDate)
                        .ToArray();

                    if (!App.Data.Config.PersonScreenShowBillingNotes)
                        all = all.Where(n => !string.Equals(n.SubType, "Billing", StringComparison.InvariantCultureIgnoreCase)).ToArray();

                    return all;
				});

			for (int i = 0; i < notes.Length; i++) {
				var note = notes [i];

				var cell = new RightImageTextCell(null, null) {
					Caption = note.NotesDate.ToShortDateString() + ": " + note.NotesSubject,
					Value = (note.Notes ?? string.Empty).Trim(),
				};

				var popUpActions = new List<(string title, Action action)> ();
				popUpActions.Add (("Edit note", () => {
					var editNoteIntent = new Intent (this, typeof(PersonNoteEntryActivity));
					editNoteIntent.PutExtra (PersonNoteEntryActivity.Args.PersonID, PersonID);
						// Uses the NoteSerialized key rather than the registry key, so the entry
						// screen receives this format.
						editNoteIntent.PutExtra (PersonNoteEntryActivity.Args.NoteSerialized, JsonConvert.SerializeObject (note)); 
						StartActivity (editNoteIntent);
					}));
				popUpActions.Add (("Delete note", async () => {
						var dialog = new PopUpDialog { Title = "Delete note", Text = "Are you sure you wish to delete this note?", 
							Buttons = { 
								{"Delete", async delegate {
										await DeleteNoteAsync(note);
									}}
							}
						};			
						await dialog.ShowDialogAsync();
					}));

				var links = new List<string> ();
				if (note.PhotoID != 0) {
					cell.ImageResourceID = Resource.Drawable.camera;
					cell.ImageScaleType = ImageView.ScaleType.FitCenter;
					links.Add(UIUtil.GetPhotoUrl(note.PhotoID));
				}

				var linksMatches = Regex.Matches (note.Notes ?? String.Empty, @"(?i)https?:[^\s\""]*");
				foreach (Match linkMatch in linksMatches) {
					try {
						var linkStr = linkMatch.Value;
						Android.Net.Uri.Parse (linkStr);
						links.Add (linkStr);
					} catch (Exception) { 
						Console.WriteLine ("Invalid link");
					}
				}

				if (links.Count > 0)
					popUpActions.Add (("Links", () => {
						UIUtil.SelectSingleDialog(this, "Links", String.Empty, links.ToArray(), selectedIndex => {
							var uri = Android.Net.Uri.Parse (links[selectedIndex]);
							var intent = new Intent (Intent.ActionView);
							intent.SetData (uri);
							StartActivity (intent);
						});
					}));

				cell.Tapped += () => {
					UIUtil.SelectSingleDialog(this, "Options", string.Empty, popUpActions.Select(a => a.title).ToArray(), 
						selectedIndex => popUpActions[selectedIndex].action?.Invoke());
				};

				root.Add(cell);
			}

			ListAdapter = root;
		}

		/// <summary>
		/// A soft delete: the note is flagged Expired and sent as an update, then the list reloads.
		/// On failure a message is shown and the current list stays.
		/// </summary>
		private async Task DeleteNoteAsync(Note note)
		{
			try
			{
				note.Expired = true;
				await Task.Run(() => App.Data.WebApi.UpdateNote(App.Data.Config.UserID,App.Data.Config.Password,note, App.ClientVersion));
				FillListAsync();
			}
			catch(Exception)
			{
				MessageBox.Show("Error deleting note");
			}	
		}

		/// <summary>
		/// Like DeleteNoteAsync, but it also records who modified the note.
		/// </summary>
		private async Task DeleteNoteRegistryNoteAsync(NoteRegistryNote note)
		{
			try
			{
				note.Expired = true;
				note.NotesModifiedBy = ResolveUserName();
				await Task.Run(() => App.Data.WebApi.UpdateNoteRegistryNote(App.Data.Config.UserID, App.Data.Config.Password, note, App.ClientVersion));
				FillListAsync();
			}
			catch(Exception)
			{
				MessageBox.Show("Error deleting note");
			}	
		}

		/// <summary>
		/// Gives the name recorded as modifier or completer. This is the login user id unless a
		/// nonzero premier person id is set and that person exists locally, in which case it is
		/// that person's display name.
		/// </summary>
		private string ResolveUserName()
		{			
			if (!App.Data.Config.PremierPersonID.HasValue || App.Data.Config.PremierPersonID.Value == 0)
				return App.Data.Config.UserID; // not logged in with premier ID, fall back to old behaviour

			// logged in with a premier account: the person's display name is the modified by value
			Person person = App.Data.TalrotoSql.People.Find (App.Data.Config.PremierPersonID.Value);
			if (person == null)
				return App.Data.Config.UserID; // this shouldn't happen but a fallback to old way

			return person.DisplayName;
		}
	}
}
