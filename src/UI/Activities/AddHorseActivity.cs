/*
 * Shows an editable form for one horse, either a blank new horse or one handed over by Start, and
 * posts it to the web API when Save is chosen. Start puts the horse in a static list and passes
 * only its position as an intent extra, which OnCreate reads back. Each cell's tap opens a prompt
 * whose callback writes the value into the shared Horse object, updates the cell text and
 * refreshes the adapter. Saving inserts the server's returned horse into the local store, clears
 * the cached horse lists, closes this screen and opens the horse's tab screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using AldeTro.Composites;
using AldeTro.UI.HorseList;
using AldeTro.UI.ListTemplate;

using AlertDialog = Android.App.AlertDialog;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Add Horse", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddHorseActivity : AldeTroListActivity
    {
        /// <summary>
        /// Intent extra keys that OnCreate reads back.
        /// </summary>
        public static class Args
        {
            public const string Index = "Index";
        }

        /// <summary>
        /// Holds horses passed through Start so OnCreate can fetch the same object by position
        /// instead of serialising it into the intent; OnCreate takes a reference, so the form's
        /// edits change the object in this list.
        /// </summary>
        private static readonly List<Horse> HORSES = new List<Horse>();

        /// <summary>
        /// The horse being edited; every tap callback writes to this one object and the save sends
        /// it.
        /// </summary>
        private Horse Horse = null;

        /// <summary>
        /// Adds the horse, then sends its position. IndexOf returns the first match, so a horse
        /// already in the list yields its earlier position, which still holds a matching entry.
        /// </summary>
        public static void Start(Context context, Horse horse)
        {
            HORSES.Add(horse);
            int index = HORSES.IndexOf(horse);
            // -1 would make OnCreate build a blank new horse instead, so it is rejected here.
            if (index == -1)
            {
                throw new InvalidOperationException("The newly added horse could not be found in the HORSES collection.");
            }

            Intent intent = new Intent(context, typeof(AddHorseActivity));
            intent.PutExtra(Args.Index, index);
            context.StartActivity(intent);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.AddHorseList);
            
            // -1 means no index extra was sent, which OnCreate takes as adding a brand-new horse.
            int index = this.Intent.GetIntExtra(Args.Index, -1);
            if (index == -1)
            {
                // A new horse starts as current and not expired.
                this.Horse = new Horse
                {
                    Expired = false,
                    CurrentHorse = true,
                };
            }
            else
            {
                // An index beyond the list, for example after the process restarted and the static
                // list was emptied, closes the screen because the horse is no longer available.
                if (index >= HORSES.Count)
                {
                    this.Finish();
                    return;
                }
                Horse sourceHorse = HORSES[index];
                // A null entry, as from Start with a null horse, is rejected before any cell reads
                // its fields.
                if (sourceHorse == null)
                {
                    throw new InvalidOperationException("Horse cannot be found.");
                }
                this.Horse = sourceHorse;
            }

            // Cells fall into five sections shown in this order; each block adds its cells, then
            // adds the section to the root, which becomes the list adapter at the end.
            TableRoot listAdapter = new TableRoot();
            {
                TableSection section = new TableSection("Main");
                {
                    // Each text prompt is pre-filled with the horse's current value; its callback
                    // updates the model first, then the cell, then calls NotifyDataSetChanged so
                    // the list redraws the new text.
                    var nameItem = new TextCell("Name", this.Horse.Name);
                    nameItem.Tapped += () => UIUtil.PromptStringSingle(this, "Name", this.Horse.Name, val =>
                    {
                        this.Horse.Name = val;
                        nameItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var sireItem = new TextCell("Sire", this.Horse.Sire);
                    sireItem.Tapped += () => UIUtil.PromptStringSingle(this, "Sire", this.Horse.Sire, val =>
                    {
                        this.Horse.Sire = val;
                        sireItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var damItem = new TextCell("Dam", this.Horse.Dam);
                    damItem.Tapped += () => UIUtil.PromptStringSingle(this, "Dam", this.Horse.Dam, val =>
                    {
                        this.Horse.Dam = val;
                        damItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var microchipItem = new TextCell("Microchip", this.Horse.Microchip);
                    // Microchip uses the numeric prompt variant, while the stored value stays a
                    // string.
                    microchipItem.Tapped += () => UIUtil.PromptStringSingleNumeric(this, "Microchip", this.Horse.Microchip, val =>
                    {
                        this.Horse.Microchip = val;
                        microchipItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var redflagItem = new TextCell("Red Flag", this.Horse.RedFlag);
                    redflagItem.Tapped += () => UIUtil.PromptStringSingle(this, "Red Flag", this.Horse.RedFlag, val =>
                    {
                        this.Horse.RedFlag = val;
                        redflagItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    section.Add(nameItem);
                    section.Add(sireItem);
                    section.Add(damItem);
                    section.Add(microchipItem);
                    section.Add(redflagItem);
                    listAdapter.Add(section);
                }
                section = new TableSection("DOB, COLOUR, SEX");
                {
                    // DateTime.MinValue stands for no date entered and shows as a blank cell.
                    var dobItem = new TextCell("DOB", this.Horse.DOB == DateTime.MinValue ? string.Empty : this.Horse.DOB.ToShortDateString());
                    dobItem.Tapped += () =>
                    {
                        // With no DOB yet, the picker opens on today.
                        DateTime edt = this.Horse.DOB == DateTime.MinValue ? DateTime.Today : this.Horse.DOB;
                        // DatePickerDialog takes a zero-based month, hence Month - 1: 15 March is
                        // passed as year, 2, 15. The callback's e.Date comes back as an ordinary
                        // DateTime.
                        new DatePickerDialog(this, (s, e) =>
                        {
                            this.Horse.DOB = e.Date;
                            dobItem.Value = e.Date.ToShortDateString();
                            listAdapter.NotifyDataSetChanged();
                        }, edt.Year, edt.Month - 1, edt.Day).Show();
                    };
                    var colourItem = new TextCell("Colour", this.Horse.Colour);
                    colourItem.Tapped += () => UIUtil.PromptStringSingle(this, "Colour", this.Horse.Colour, val =>
                    {
                        this.Horse.Colour = val;
                        colourItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var sexItem = new TextCell("Sex", this.Horse.Sex);
                    sexItem.Tapped += () => UIUtil.PromptStringSingle(this, "Sex", this.Horse.Sex, val =>
                    {
                        this.Horse.Sex = val;
                        sexItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    section.Add(dobItem);
                    section.Add(colourItem);
                    section.Add(sexItem);
                    listAdapter.Add(section);
                }
                section = new TableSection("Type");
                {
                    // This cell starts without text; the selection dialog gets the cell's current
                    // text, and the chosen value goes to both the cell and TypeOfHorse.
                    var typeItem = new TextCell("Type of Horse", null);
                    typeItem.Tapped += () => UIUtil.SelectDialogHorseType(this, typeItem.Value, (selectedValue) =>
                    {
                        typeItem.Value = selectedValue;
                        this.Horse.TypeOfHorse = selectedValue;
                        listAdapter.NotifyDataSetChanged();
                    });
                    section.Add(typeItem);
                    listAdapter.Add(section);
                }
                section = new TableSection("Trainer");
                {
                    var trainerItem = new TextCell("Trainer", null);

                    // A horse with no trainer (ID 0) takes the trainer ID from app settings when
                    // one is set, so the dialog below opens with it preselected.
                    if(this.Horse.TrainerID == 0 &&  App.Settings.TrainerID > 0)
                    {
                        this.Horse.TrainerID = App.Settings.TrainerID;
                    }

                    trainerItem.Tapped += () =>
                    {
                        // Finds the trainer role by its description, ignoring case, so the person
                        // dialog lists people of that role; the horse's current TrainerID is
                        // passed as the preselection.
                        Role trainerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Trainer", StringComparison.InvariantCultureIgnoreCase));



                        UIUtil.PersonSelectDialog(this, trainerRole.RoleID,"Trainer", this.Horse.TrainerID, (personID, displayName) =>
                        {
                            this.Horse.TrainerID = personID;
                            trainerItem.Value = displayName;
                            listAdapter.NotifyDataSetChanged();
                        });
                    };
                    section.Add(trainerItem);
                    listAdapter.Add(section);
                }
                section = new TableSection("Brands and Markings");
                {
                    var nsBrandsItem = new TextCell("Near Side Brands", this.Horse.NearSideBrands);
                    nsBrandsItem.Tapped += () => UIUtil.PromptStringSingle(this, "Near Side Brands", this.Horse.NearSideBrands, val =>
                    {
                        this.Horse.NearSideBrands = val;
                        nsBrandsItem.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var fsBrands = new TextCell("Off Side Brands", this.Horse.FarSideBrands);
                    fsBrands.Tapped += () => UIUtil.PromptStringSingle(this, "Far Side Brands", this.Horse.FarSideBrands, val =>
                    {
                        this.Horse.FarSideBrands = val;
                        fsBrands.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    var markings = new TextCell("Markings", this.Horse.Markings);
                    markings.Tapped += () => UIUtil.PromptStringSingle(this, "Markings", this.Horse.Markings, val =>
                    {
                        this.Horse.Markings = val;
                        markings.Value = val;
                        listAdapter.NotifyDataSetChanged();
                    });
                    section.Add(nsBrandsItem);
                    section.Add(fsBrands);
                    section.Add(markings);
                    listAdapter.Add(section);
                }
            }
            this.ListAdapter = listAdapter;
        }

        /// <summary>
        /// Inflates the save menu whose action_save item starts the upload.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.save, menu);
            return true;
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // Fires the save without waiting; its errors are handled inside the async method.
                this.AddHorseAsync();
                return true;
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void AddHorseAsync()
        {
            this.AddHorseAsyncImpl();
        }

        /// <summary>
        /// async void so the menu handler can fire it; the try/catch below is the only place its
        /// exceptions are seen.
        /// </summary>
        private async void AddHorseAsyncImpl()
        {
            ProgressDialog progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("Saving...");
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.Show();
            try
            {
                // The web call runs on a worker thread through Task.Run so the UI thread keeps
                // drawing the spinner; the await resumes on the UI thread, where the local insert
                // and navigation happen. Credentials and client version come from app config.
                Horse newHorse = await System.Threading.Tasks.Task.Run(
                    () => App.Data.WebApi.InsertHorse(App.Data.Config.UserID, App.Data.Config.Password, this.Horse, App.ClientVersion));


                // Stores the horse returned by the server rather than this.Horse, so the local row
                // carries the server's HorseID used below.
                App.Data.TalrotoSql.Horses.Insert(newHorse);

                // Cleared so horse lists built earlier are rebuilt and include the new horse.
                ViewByBaseActivity<Horse, HorseViewBy, HorseOrderBy, HorseListItemTemplate>.ClearListCache();

                // This screen closes before the tab screen opens, so Back from the new screen does
                // not return to the form.
                this.Finish();

                HorseTabActivity.Start(this, newHorse.HorseID, false);
            }
            catch (Exception ex)
            {
                // The alert includes the full exception text; the form stays open with its edits
                // kept so the user can retry.
                UIUtil.ShowAlert(this, string.Format("Could not add horse. {0}", ex));
            }
            finally
            {
                // Runs on success and failure alike, so the spinner never stays up.
                progressDialog.Dismiss();
            }
        }
    }
}
