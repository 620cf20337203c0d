/*
 * Android screen for writing a text note about one horse, with optional photo attachments, and
 * posting it through the web API. Start packs the horse, note sub type, nomination, race and race
 * entry codes into the intent. OnCreate reads them back, checks them and builds a Note template,
 * then BuildTable lays out list cells whose tap handlers edit that template. For pre-race and
 * post-race notes, LoadRunnersAsync adds race and entry sections once the racing data service
 * answers. OnActivityResult collects picked photo IDs, and SaveNote turns the template into one
 * Note per attachment and sends them in one call.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Environment = System.Environment;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AldeTro.Services.RacingData;
using AldeTro.UI.ListTemplate;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AldeTro.UI.Activities
{
	[Activity(Label = "Text Note", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class NoteEntryActivity : AldeTroListActivity
	{
		/// <summary>
		/// Keys for the intent extras; Start writes them and OnCreate and LoadRunnersAsync read
		/// them back, so both sides must use these same names.
		/// </summary>
		public static class Args
		{
			public static string HorseID = "HorseID";
			public static string TextNoteType = "TextNoteType";
			public static string NominationID = "NominationID";
			public static string RaceCode = "RaceCode";
			public static string RaceEntryCode = "RaceEntryCode";
		}

		/// <summary>
		/// Request code given to StartActivityForResult for the attachment picker and matched again
		/// in OnActivityResult.
		/// </summary>
		public const int PHOTOSELECTEDCODE = 9999;
		/// <summary>
		/// Photo IDs picked so far; SaveNote makes one note for each entry.
		/// </summary>
		private readonly List<int> Attachments = new List<int>();
		/// <summary>
		/// The single attachment cell, whose caption, value and image OnActivityResult rewrites
		/// when a photo is picked or removed.
		/// </summary>
		private ImageTextCell AttachmentAdapater;
		private NoteSubType SubType { get; set; }
		private int RaceEntryCode { get; set; }
		private int RaceCode { get; set; }
		private Note Note { get; set; }
		private Horse Horse { get; set; }

		/// <summary>
		/// Kept so OnActivityResult can refresh the list after BuildTable has returned.
		/// </summary>
		private TableRoot Root;

		/// <summary>
		/// Raised with the notes returned by the web API, before the result is set and the activity
		/// finishes.
		/// </summary>
		public event Action<Note[]> NotesSaved;

		public static void Start(Context context, int horseID, NoteSubType noteSubType)
		{
			// Zeros mean no nomination, race or race entry.
			Start(context, horseID, noteSubType, 0, 0, 0);
		}
		public static void Start(Context context, int horseID, NoteSubType noteSubType, int nominationID, int raceCode, int raceEntryCode)
		{
			var intent = new Intent(context, typeof(NoteEntryActivity));
			intent.PutExtra(Args.HorseID, horseID);
			// The sub type travels as its enum name and is parsed back with Enum.Parse in
			// OnCreate.
			intent.PutExtra(Args.TextNoteType, noteSubType.ToString());
			intent.PutExtra(Args.NominationID, nominationID);
			intent.PutExtra(Args.RaceCode, raceCode);
			intent.PutExtra(Args.RaceEntryCode, raceEntryCode);
			context.StartActivity(intent);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.ListViewLayout);
			// A missing extra reads as 0, so a horse ID of 0 stops the screen here.
			var horseID = Intent.GetIntExtra(Args.HorseID, 0);
			if (horseID == 0)
			{
				throw new ArgumentNullException("HorseID");
			}
			Horse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == horseID);
			if (Horse == null)
			{
				throw new InvalidOperationException("Horse cannot be found.");
			}
			var noteSubTypeString = Intent.GetStringExtra(Args.TextNoteType);
			if (string.IsNullOrEmpty(noteSubTypeString))
			{
				throw new ArgumentException("VoiceNoteType cannot be null or empty.");
			}
			var nominationID = Intent.GetIntExtra(Args.NominationID, 0);
			RaceCode = Intent.GetIntExtra(Args.RaceCode, 0);
			RaceEntryCode = Intent.GetIntExtra(Args.RaceEntryCode, 0);

			// Enum.Parse throws if the string is not the name of a NoteSubType member.
			SubType = (NoteSubType)System.Enum.Parse(typeof(NoteSubType), noteSubTypeString);
			// When the settings BusinessID is 0, the sender falls back to the PersonID of the
			// first Parms row; First throws if that table is empty.
			var fromPersonID = App.Settings.BusinessID;
			if (fromPersonID == 0)
			{
				fromPersonID = App.Data.TalrotoSql.Parms.First().PersonID;
			}
			var date = DateTime.Today;
			Note = new Note()
			{
				EntityID = horseID,
				EntityType = "Horse",
				FromID = fromPersonID,
				NominationID = nominationID,
				NotesDate = DateTime.SpecifyKind(date, DateTimeKind.Unspecified),
				NotesSubject = "Horse progress",
				SubType = "Horse progress",
			};
			// Subject and sub type always get the same text; the initializer values only match
			// Progress, and any other enum value throws.
			switch (SubType)
			{
				case NoteSubType.Progress:
					Note.NotesSubject = Note.SubType = "Horse progress";
					break;
				case NoteSubType.PreRace:
					Note.NotesSubject = Note.SubType = "Pre-race information";
					break;
				case NoteSubType.PostRace:
					Note.NotesSubject = Note.SubType = "Post-race information";
					break;
				default:
					throw new InvalidOperationException("Unrecognised note sub type.");
			}
			BuildTable();
		}

		private void BuildTable()
		{
			var root = new TableRoot();
			var section1 = new TableSection("Note");
			var dateSelectItem = new TextCell("Date", DateTime.Today.ToShortDateString());
			// Only progress notes let the date be changed; pre-race and post-race notes keep
			// today's date.
			if (SubType == NoteSubType.Progress)
			{
				dateSelectItem.Tapped += () =>
				{
					// DatePickerDialog takes a zero-based month, hence Month - 1; a note dated 15
					// March opens the picker with month 2.
					new DatePickerDialog(this, (object s, DatePickerDialog.DateSetEventArgs e) =>
					{
						Note.NotesDate = e.Date;
						dateSelectItem.Value = e.Date.ToShortDateString();
						root.NotifyDataSetChanged();
					}, Note.NotesDate.Year, Note.NotesDate.Month - 1, Note.NotesDate.Day).Show();
				};
			}
			section1.Add(dateSelectItem);
			// Text starts empty, and SaveNote refuses to save until the prompt has set Note.Notes.
			var textSelectItem = new TextCell("Text", "");
			textSelectItem.Tapped += () =>
			{
				UIUtil.PromptMessageText(this, "Text Note", textSelectItem.Value, (value) =>
				{
					Note.Notes = value;
					textSelectItem.Value = value;
					root.NotifyDataSetChanged();
				});
			};
			section1.Add(textSelectItem);
			root.Add(section1);
			var section2 = new TableSection("Attachment");
			// Tapping opens DocumentAndPhotoActivity for this horse; its answer arrives in
			// OnActivityResult under PHOTOSELECTEDCODE.
			AttachmentAdapater = new RightImageTextCell("Add Attachment", null);
			AttachmentAdapater.ImageResourceID = Resource.Drawable.icon_gallery_almost_white;
			AttachmentAdapater.Tapped += () =>
			{
				var intent = new Intent(this, typeof(DocumentAndPhotoActivity));
				intent.PutExtra("HorseId", Horse.HorseID);
				intent.PutExtra("NoteEntry", true);
				StartActivityForResult(intent, PHOTOSELECTEDCODE);
			};
			section2.Add(AttachmentAdapater);
			root.Add(section2);
			// The auto-send section appears only when the config has HasAutoComms; the check box
			// is toggled by hand on tap and its state is copied to CreatedByRisaImport.
			if (App.Data.Config.HasAutoComms)
			{
				var sendImmediately = new TableSection("Auto-send");
				var autoCommItem = new CheckBoxCell("Send Immediately", null);
				autoCommItem.Tapped += () =>
				{
					autoCommItem.IsChecked = !autoCommItem.IsChecked;
					Note.CreatedByRisaImport = autoCommItem.IsChecked;
					root.NotifyDataSetChanged();
				};
				sendImmediately.Add(autoCommItem);
				root.Add(sendImmediately);
			}

			// LoadRunnersAsync returns at its first await, so the adapter below is set while the
			// race section still shows its loading row.
			if (SubType == NoteSubType.PostRace || SubType == NoteSubType.PreRace)
			{
				LoadRunnersAsync(root);
			}

			Root = root;
			ListAdapter = root;
		}
		/// <summary>
		/// Runs the data service call on a worker thread and fills the Race section afterwards; on
		/// failure a toast is shown and the loading row stays.
		/// </summary>
		private async void LoadRunnersAsync(TableRoot root)
		{
			string link = string.Empty;
			var sectionInfo = new TableSection("Race");
			sectionInfo.Add(new LoadingItem("Loading..."));
			root.Add(sectionInfo);
			DataSet ds;
			try
			{
				ds = await Task.Run(() =>
				{
					using (var service = new RacingDataService())
					{
						return service.GetMobileFieldsDS(RaceCode, App.Data.Config.ServiceProviderID);
					}
				});
				// The video link is fetched only when the configured service provider ID is 57 and
				// the note is post-race; otherwise link stays empty and no Video section is added.
				if (App.Data.Config.ServiceProviderID == 57 && SubType == NoteSubType.PostRace)
				{
					link = await Task.Run(() => App.Data.WebApi.GetAtTheRacesLinkForNominationID(App.Data.Config.UserID, App.Data.Config.Password, Intent.GetIntExtra(NoteEntryActivity.Args.NominationID, 0), App.ClientVersion));
				}
			}
			catch (Exception)
			{
				// This is async void, so a failure would end the app; the note can still be written.
				Toast.MakeText(this, "Unable to load the race.", ToastLength.Long).Show();
				return;
			}
			// The loading row is cleared so the same section can hold the race row.
			sectionInfo.RemoveAll();
			if (!string.IsNullOrEmpty(link))
			{
				var section2 = new TableSection("Video");
				var raceText = new TextCell("Video link", link);
				raceText.Tapped += () =>
				{
					var uri = Android.Net.Uri.Parse(link);
					var intent = new Intent(Intent.ActionView, uri);
					StartActivity(intent);
				};
				section2.Add(raceText);
				root.Add(section2);
			}
			// Table 0, row 0 gives the race caption and value from its first two columns; table 1
			// has one row per entry, with caption, text and race entry code in columns 0, 1 and 2.
			if (ds.Tables.Count > 0)
			{
				if (ds.Tables[0].Rows.Count > 0)
				{
					var raceRow = ds.Tables[0].Rows[0];

					var raceText = new TextCell(
						(string)raceRow[0],
						(string)raceRow[1]
					);
					sectionInfo.Add(raceText);
					var section2 = new TableSection("Entries");
					foreach (DataRow row in ds.Tables[1].Rows)
					{
						var day = (string)row[0];
						var entriesText = (string)row[1];
						// Lines are split on '\r' and stripped of '\n', then joined with the
						// platform newline; "A\r\nB" becomes "A", newline, "B".
						var lines = entriesText.Split('\r').Select(l => l.Replace("\n", string.Empty)).ToArray();
						entriesText = string.Join(Environment.NewLine, lines);
						var entryText = new TextCell(
							day,
							entriesText
						);
						// The entry whose code matches RaceEntryCode is shown in red, and tapping
						// it opens the horse's tab screen.
						if ((int)row[2] == RaceEntryCode)
						{
							entryText.CaptionColor = Android.Graphics.Color.Red;
							entryText.ValueColor = Android.Graphics.Color.Red;
							entryText.Tapped += () =>
							{
								HorseTabActivity.Start(this, Horse.HorseID, false);
							};
						}
						section2.Add(entryText);
					}
					((BaseAdapter)sectionInfo).NotifyDataSetChanged();
					root.Add(section2);
				}
			}
			root.NotifyDataSetChanged();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Adds the save item that OnMenuItemSelected routes to SaveNote.
			MenuInflater.Inflate(Resource.Menu.menu_saveitem, menu);
			return true;
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			if (item.ItemId == Resource.Id.menu_save)
			{
				SaveNote();
				return true;
			}
			else
			{
				return base.OnMenuItemSelected(featureId, item);
			}
		}

		private async void SaveNote()
		{
			if (string.IsNullOrEmpty(Note.Notes))
			{
				UIUtil.ShowAlert(this, "Please enter text for note");
				return;
			}
			if(Note.Notes != null)
			{
				// A "\r\n" pair is made one '\n' first, so text that already has "\r\n" breaks (a
				// pasted note, or a Retry after a failed save) keeps them as they are; text typed
				// with single '\n' breaks is normalised to "\r\n".
				Note.Notes = string.Join("\r\n", Note.Notes.Replace("\r\n", "\n").Split('\n', '\r'));
			}
			try
			{
				// The spinner is dismissed in the finally block whether or not the API call
				// throws, and the outer catch then offers a retry.
				var progress = new ProgressDialog(this);
				progress.SetMessage("Saving...");
				progress.SetProgressStyle(ProgressDialogStyle.Spinner);
				progress.Show();
				try
				{
					// DefaultIfEmpty yields a single 0 when nothing is attached, so Attachments
					// [12, 15] gives two notes with PhotoID 12 and 15, and an empty list gives one
					// note with PhotoID 0.
					var notesToSave = Attachments.DefaultIfEmpty().Select(photoID => new Note()
					{
						EntityID = Note.EntityID,
						EntityType = Note.EntityType,
						FromID = Note.FromID,
						Notes = Note.Notes,
						NotesDate = Note.NotesDate,
						NotesSubject = Note.NotesSubject,
						SubType = Note.SubType,
						NominationID = Note.NominationID,
						PhotoID = photoID,
						CreatedByRisaImport = Note.CreatedByRisaImport,
						SignatureID = App.Data.Config.SignatureID
                    }).ToArray();

					// InsertNotes runs off the UI thread; the rest continues on the UI thread and
					// only runs if the call returned.
					var savedNotes = await Task.Run(() => App.Data.WebApi.InsertNotes(App.Data.Config.UserID, App.Data.Config.Password, notesToSave, App.ClientVersion));
					NotesSaved?.Invoke(savedNotes);
					SetResult(Result.Ok);
					this.Finish();
				}
				finally
				{
					progress.Dismiss();
				}
			}
			catch (Exception)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Unable to save note");
				// Retry calls SaveNote again with the already normalised text and the same
				// attachments.
				alert.SetPositiveButton("Retry", (s, e) =>
				{
					SaveNote();
				});
				alert.Create().Show();
			}
		}
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode == PHOTOSELECTEDCODE && resultCode == Result.Ok)
			{
				int photoID = data.GetIntExtra("PhotoId", 0);
				var caption = data.GetStringExtra("PhotoCaption");
				var desc = data.GetStringExtra("PhotoDesc");
				// A result with no PhotoId extra reads as 0 and is ignored.
				if (photoID > 0)
				{
					Attachments.Add(photoID);
					AttachmentAdapater.Caption = caption;
					AttachmentAdapater.Value = desc;
					AttachmentAdapater.ImageResourceID = 0;
					// Declared as null first so the lambda can refer to itself and unsubscribe
					// once the attachment is removed.
					System.Action HandleLongClick = null;
					HandleLongClick = () =>
					{
						// Long-clicking removes this photo and puts the cell back to its "Add
						// Attachment" look.
						if (Attachments.Contains(photoID))
						{
							Attachments.Remove(photoID);
							AttachmentAdapater.Caption = "Add Attachment";
							AttachmentAdapater.Value = "";
							AttachmentAdapater.ImageResourceID = Resource.Drawable.icon_gallery_almost_white;
							AttachmentAdapater.LongClick -= HandleLongClick;
							Root.NotifyDataSetChanged();
						}
						else
						{
							MessageBox.Show("Cannot delete attachment");
						}
					};
					AttachmentAdapater.LongClick += HandleLongClick;
					Root.NotifyDataSetChanged();
				}
			}
		}
	}
}
