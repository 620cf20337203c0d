/*
 * A screen for creating or editing a note about one person. OnCreate checks the person ID passed
 * in the intent and reads a config flag that picks one of two note models. It then either
 * deserializes a note passed as JSON or builds a new one with defaults. BuildTable shows the
 * note's fields as tappable cells whose pickers write back through wrapper properties. The save
 * menu item runs SaveNote, which updates the note through the web API when it already has an ID
 * and inserts it otherwise. On success it returns Result.Ok; on failure it offers Retry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AldeTro.UI.ListTemplate;
using Newtonsoft.Json;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Note Entry", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PersonNoteEntryActivity : AldeTroListActivity
    {
        /// <summary>
        /// Intent extra keys that callers use: the person's integer ID and, when editing, a note
        /// serialized as JSON in the form that matches the note registry setting.
        /// </summary>
        public static class Args
        {
            public static string PersonID = (string)"PersonID";
            public static string NoteRegistryNoteSerialized = (string)"NoteRegistryNoteSerialized";
            public static string NoteSerialized = (string)"NoteSerialized";
        }
        
        public const int ADDNOTECODE = 9978;

        /// <summary>
        /// Copied from App.Data.Config in OnCreate; decides which one of NoteRegistryNote and Note
        /// is assigned. The wrapper properties below therefore depend on OnCreate having run.
        /// </summary>
        private bool NoteRegistrySupported;
        /// <summary>
        /// Mirrors the follow-up checkbox; when false, SaveNote clears the follow-up date before an
        /// update.
        /// </summary>
        private bool FollowUp;
        private NoteRegistryNote NoteRegistryNote;
        private Note Note;

        /// <summary>
        /// Each wrapper property below reads and writes the field of whichever model
        /// NoteRegistrySupported picked, so BuildTable and SaveNote work the same for both. A
        /// NoteID of 0 makes SaveNote insert rather than update.
        /// </summary>
        public int NoteID
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.NotesID
                    : this.Note.NotesID;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.NotesID = value;
                }
                else
                {
                    this.Note.NotesID = value;
                }
            }
        }

        public int EntityID
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.EntityID
                    : this.Note.EntityID;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.EntityID = value;
                }
                else
                {
                    this.Note.EntityID = value;
                }
            }
        }

        public int FromID
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.FromID
                    : this.Note.FromID;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.FromID = value;
                }
                else
                {
                    this.Note.FromID = value;
                }
            }
        }
        
        public DateTime NoteDate
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.NotesDate
                    : this.Note.NotesDate;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.NotesDate = value;
                }
                else
                {
                    this.Note.NotesDate = value;
                }
            }
        }

        public string SubType
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.SubType
                    : this.Note.SubType;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.SubType = value;
                }
                else
                {
                    this.Note.SubType = value;
                }
            }
        }

        public string Subject
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.NotesSubject
                    : this.Note.NotesSubject;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.NotesSubject = value;
                }
                else
                {
                    this.Note.NotesSubject = value;
                }
            }
        }

        public string NoteText
        {
            get
            {
                return this.NoteRegistrySupported
                    ? this.NoteRegistryNote.Notes
                    : this.Note.Notes;
            }
            set
            {
                if (this.NoteRegistrySupported)
                {
                    this.NoteRegistryNote.Notes = value;
                }
                else
                {
                    this.Note.Notes = value;
                }
            }
        }

        /// <summary>
        /// Exists only on the registry note; when NoteRegistrySupported is false, NoteRegistryNote
        /// is never assigned, so this and FollowUpDate are read only inside the registry branch of
        /// BuildTable and SaveNote.
        /// </summary>
        public int LinkedHorseID
        {
            get
            {
                return this.NoteRegistryNote.LinkHorseID;
            }
            set
            {
                this.NoteRegistryNote.LinkHorseID = value;
            }
        }

        public DateTime FollowUpDate
        {
            get
            {
                return this.NoteRegistryNote.FollowUpDate;
            }
            set
            {
                this.NoteRegistryNote.FollowUpDate = value;
            }
        }
        
        /// <summary>
        /// Fixed choices for the note type cell; the chosen string is stored in SubType as it
        /// stands.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<string> Types = new System.Collections.Generic.List<string>
        {
            "Billing",
            "Emailed",
            "Left message",
            "Other",
            "Phoned",
            "Spoke at races",
        };
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            this.SetContentView(Resource.Layout.name_list);

            // GetIntExtra returns the default 0 when the extra is missing, so a missing or zero ID
            // stops creation with an exception.
            var personID = Intent.GetIntExtra(Args.PersonID, 0);

            if (personID == 0)
            {
                throw new ArgumentNullException("PersonID");
            }
            
            // A person ID that is not in the local People table also stops creation.
            var person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == personID);

            if (person == null)
            {
                throw new InvalidOperationException(
                    string.Format("Person with ID {0} cannot be found.",
                    personID));
            }

            this.NoteRegistrySupported = App.Data.Config.NoteRegistrySupported;

            if (this.NoteRegistrySupported)
            {
                var noteJson = Intent.GetStringExtra(Args.NoteRegistryNoteSerialized);

                // No serialized note means a new note: it gets the person as entity, today's date,
                // the creator name from ResolveUserName, and a sender that is the configured
                // business ID, or the PersonID of the first Parms row when that ID is 0.
                if (string.IsNullOrEmpty(noteJson))
                {
                    this.NoteRegistryNote = new NoteRegistryNote
                    {
                        EntityID = personID,
                        EntityType = "Person",
                        FromID = App.Settings.BusinessID == 0 ?
                            App.Data.TalrotoSql.Parms.First().PersonID :
                            App.Settings.BusinessID,
                        NominationID = 0,
                        CreatedByRisaImport = false,
                        SignatureID = 0,
                        NotesCreatedBy = this.ResolveUserName(),
                        NotesDate = DateTime.Today,
                    };
                }
                else
                {
                    // An existing note is edited from its JSON; its NotesID then decides update
                    // versus insert in SaveNote.
                    this.NoteRegistryNote = JsonConvert.DeserializeObject<NoteRegistryNote>(noteJson);
                }
            }
            else
            {
                // The plain Note branch mirrors the one above but sets no NotesCreatedBy.
                var noteJson = Intent.GetStringExtra(Args.NoteSerialized);

                if (string.IsNullOrEmpty(noteJson))
                {
                    this.Note = new Note
                    {
                        EntityID = personID,
                        EntityType = "Person",
                        FromID = App.Settings.BusinessID == 0 ? 
                            App.Data.TalrotoSql.Parms.First().PersonID :
                            App.Settings.BusinessID,
                        NominationID = 0,
                        CreatedByRisaImport = false,
                        SignatureID = 0,
                        NotesDate = DateTime.Today,
                    };
                }
                else
                {
                    this.Note = JsonConvert.DeserializeObject<Note>(noteJson);
                }
            }
            
            this.BuildTable();
        }

        /// <summary>
        /// Builds a single "Note" section whose cells show the current values. Each tap handler
        /// writes the picked value to the model through the wrapper properties, updates the cell
        /// text and calls NotifyDataSetChanged so the list redraws. The table becomes the
        /// ListAdapter at the end.
        /// </summary>
        private void BuildTable()
        {
            var tableRoot = new TableRoot();
            var noteSection = new TableSection("Note");
            
            var dateSelectCell = new TextCell("Date", NoteDate.ToShortDateString());

            dateSelectCell.Tapped += () =>
            {
                // Android's date picker counts months from 0 while DateTime counts from 1, so
                // March (3) is passed as 2; e.Date in the callback is an ordinary DateTime.
                new DatePickerDialog(this, (s, e) =>
                {
                    NoteDate = e.Date;
                    dateSelectCell.Value = e.Date.ToShortDateString();
                    tableRoot.NotifyDataSetChanged();
                },
                NoteDate.Year,
                NoteDate.Month - 1,
                NoteDate.Day).Show();
            };

            noteSection.Add(dateSelectCell);

            var typeSelectCell = new TextCell("Note type", SubType);
            // Converted once so the index the dialog returns maps straight back into this array.
            var typesArray = Types.ToArray();
            
            typeSelectCell.Tapped += () =>
            {
                UIUtil.SelectSingleDialog(this, "Links", SubType, typesArray, selectedIndex =>
                {
                    SubType = typesArray[selectedIndex];
                    typeSelectCell.Value = typesArray[selectedIndex];
                    tableRoot.NotifyDataSetChanged();
                });
            };

            noteSection.Add(typeSelectCell);

            var subjectCell = new TextCell("Subject", Subject);

            subjectCell.Tapped += () =>
            {
                // The prompt starts from the cell's text, which holds the last value entered.
                UIUtil.PromptMessageText(this, "Subject", subjectCell.Value, value =>
                {
                    Subject = value;
                    subjectCell.Value = value;
                    tableRoot.NotifyDataSetChanged();
                });
            };

            noteSection.Add(subjectCell);

            var detailsCell = new TextCell("Details", NoteText);

            detailsCell.Tapped += () =>
            {
                UIUtil.PromptMessageText(this, "Details", detailsCell.Value, value =>
                {
                    NoteText = value;
                    detailsCell.Value = value;
                    tableRoot.NotifyDataSetChanged();
                });
            };

            noteSection.Add(detailsCell);

            tableRoot.Add(noteSection);

            if (this.NoteRegistrySupported)
            {
                // Empty when no horse is linked (LinkedHorseID 0); a linked ID missing from the
                // local Horses table shows a placeholder instead.
                var horseName = string.Empty;
            
                if (LinkedHorseID != 0)
                {
                    var dbHorse = App.Data.TalrotoSql.Horses.Find(LinkedHorseID);

                    if (dbHorse == null)
                    {
                        horseName = "** COULD NOT FIND HORSE **";
                    }
                    else
                    {
                        horseName = dbHorse.Name;
                    }
                }
            
                // Only current, unexpired horses are offered, sorted by name.
                var allHorseNames = App.Data.TalrotoSql.Horses
                    .Where(h => h.CurrentHorse && ! h.Expired)
                    .OrderBy(h => h.Name)
                    .Select(h => h.Name).ToArray();

                var horseCell = new TextCell("Horse", horseName);

                horseCell.Tapped += () =>
                {
                    UIUtil.SelectSingleDialog(this, "Horse", horseName, allHorseNames, value =>
                    {
                        // The picked index is turned back into a horse by name, so with two
                        // current horses of the same name the first match is linked.
                        var dbHorse = App.Data.TalrotoSql.Horses.FirstOrDefault(h =>
                            h.CurrentHorse && ! h.Expired && h.Name == allHorseNames[value]);

                        this.LinkedHorseID = dbHorse.HorseID;
                        horseCell.Value = dbHorse.Name;
                        tableRoot.NotifyDataSetChanged();
                    });
                };

                noteSection.Add(horseCell);

                // Starts checked for a note that has a follow-up date, so an update keeps it; the
                // flag then changes only when the cell is tapped.
                var followUpCell = new CheckBoxCell("Follow up", null);
                followUpCell.IsChecked = this.FollowUp = FollowUpDate != default(DateTime);

                followUpCell.Tapped += () =>
                {
                    followUpCell.IsChecked = ! followUpCell.IsChecked;
                    this.FollowUp = followUpCell.IsChecked;
                    tableRoot.NotifyDataSetChanged();
                };

                noteSection.Add(followUpCell);

                // A note without a follow-up date shows an empty value rather than DateTime's
                // default.
                var followUpDateSelectCell = new TextCell("Follow up date",
                    FollowUpDate != default(DateTime)
                        ? FollowUpDate.ToShortDateString()
                        : string.Empty);

                followUpDateSelectCell.Tapped += () =>
                {
                    // The picker opens on the note's own date, not on any existing follow-up date.
                    new DatePickerDialog(this, (s, e) =>
                    {
                        FollowUpDate = e.Date;
                        followUpDateSelectCell.Value = e.Date.ToShortDateString();
                        tableRoot.NotifyDataSetChanged();
                    },
                    NoteDate.Year,
                    NoteDate.Month - 1,
                    NoteDate.Day).Show();
                };

                noteSection.Add(followUpDateSelectCell);
            }
            
            this.ListAdapter = tableRoot;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The inflated menu's save item (menu_save) is handled in OnMenuItemSelected.
            MenuInflater.Inflate(Resource.Menu.add_manual_run_result, menu);
            return true;
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_save)
            {
                this.SaveNote();
                return true;
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// async void because it is started both from the menu handler and from the Retry button;
        /// failures are caught inside and shown as a dialog instead of being thrown. Empty text
        /// stops the save with an alert before anything is sent.
        /// </summary>
        private async void SaveNote()
        {
            if (string.IsNullOrEmpty(this.NoteText))
            {
                UIUtil.ShowAlert(this, "Please enter text for note");
                return;
            }

            // Splitting on both \n and \r then joining with \r\n gives Windows line endings; a \r\n
            // pair is made one \n first, so it stays one line break, on Retry as well.
            if (this.NoteText != null)
            {
                // For "a\r\nb\rc" the Replace gives "a\nb\rc", the Split gives ["a","b","c"], and
                // the Join gives "a\r\nb\r\nc".
                this.NoteText = string.Join("\r\n", this.NoteText.Replace("\r\n", "\n").Split(new [] { '\n', '\r' }));
            }

            try
            {
                // The inner finally dismisses the spinner whether the web call succeeds or throws;
                // the outer catch then offers Retry.
                var progress = new ProgressDialog(this);
                progress.SetMessage("Saving...");
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();

                try
                {
                    // A nonzero NotesID means the note already exists, so it is updated; 0 inserts
                    // it.
                    if (this.NoteID != 0)
                    {
                        if (this.NoteRegistrySupported)
                        {
                            // Unchecking Follow up on an existing registry note resets its date to
                            // the default, so the update removes the follow-up.
                            if (! this.FollowUp)
                            {
                                this.NoteRegistryNote.FollowUpDate = default(DateTime);
                            }

                            // The modifier name comes from ResolveUserName, like the creator name
                            // set on a new registry note.
                            this.NoteRegistryNote.NotesModifiedBy = this.ResolveUserName();

                            // Task.Run keeps the blocking web call off the UI thread; the await
                            // resumes on the UI thread, so Finish and the dialogs run there.
                            await Task.Run(() => App.Data.WebApi.UpdateNoteRegistryNote(
                                App.Data.Config.UserID,
                                App.Data.Config.Password,
                                this.NoteRegistryNote,
                                App.ClientVersion));
                        }
                        else
                        {
                            await Task.Run(() => App.Data.WebApi.UpdateNote(
                                App.Data.Config.UserID,
                                App.Data.Config.Password,
                                this.Note,
                                App.ClientVersion));
                        }
                    }
                    else
                    {
                        if (this.NoteRegistrySupported)
                        {
                            await Task.Run(() => App.Data.WebApi.InsertNoteRegistryNote(
                                App.Data.Config.UserID,
                                App.Data.Config.Password,
                                this.NoteRegistryNote,
                                App.ClientVersion));
                        }
                        else
                        {
                            // The plain insert takes an array, here holding the one note.
                            await Task.Run(() => App.Data.WebApi.InsertNotes(
                                App.Data.Config.UserID,
                                App.Data.Config.Password,
                                new [] { this.Note },
                                App.ClientVersion));
                        }
                    }
                    
                    // Reached only when the web call returned without throwing; the caller gets
                    // Result.Ok and this screen closes.
                    this.SetResult(Result.Ok);
                    this.Finish();
                }
                finally
                {
                    progress.Dismiss();
                }
            }
            catch (Exception)
            {
                // Any failure leaves the note and its edits in memory, so Retry runs SaveNote
                // again and resends the same note.
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("Unable to save note");
                builder.SetPositiveButton("Retry", (s, e) =>
                {
                    this.SaveNote();
                });

                builder.Create().Show();
            }
        }

        /// <summary>
        /// Returns the display name of the local person whose ID is PremierPersonID. It falls back
        /// to the configured UserID when that ID is unset, is 0, or is not in the People table.
        /// </summary>
        private string ResolveUserName()
        {
            if (! App.Data.Config.PremierPersonID.HasValue ||
                App.Data.Config.PremierPersonID.Value == 0)
            {
                return App.Data.Config.UserID;
            }

            var dbPerson = App.Data.TalrotoSql.People.Find(App.Data.Config.PremierPersonID.Value);

            if (dbPerson == null)
            {
                return App.Data.Config.UserID;
            }

            return dbPerson.DisplayName;
        }
    }
}
