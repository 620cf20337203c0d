/*
 * Shows a horse search screen with two sources of results. Every edit of the query box filters
 * horses in the local database by a case-insensitive prefix of name or far side brand. The search
 * button instead queries the web API on a BackgroundWorker, and DoWork makes the call while
 * RunWorkerCompleted builds the list. Tapping a local result opens the horse tabs at once. Tapping
 * a remote result goes through HandleHorseClick, which matches the horse on the server and then
 * opens, inserts, refreshes or renames it, with InsertHorse posting new horses before saving the
 * server's reply locally.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Environment = System.Environment;
using Android.Views;
using Android.Widget;
using Talroto;
using AldeTro.UI.ListTemplate;
using System;
using System.ComponentModel;
using System.Linq;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// SingleTop makes a launch while this activity is already on top of the task reuse that
    /// instance instead of stacking a second copy.
    /// </summary>
    [Activity(Label = "Horse Search", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainHorseSearchActivity : AldeTroListActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // An empty untitled section gives the list an adapter before any search has run.
            ListAdapter = new TableSection("");

            SetContentView(Resource.Layout.HorseList);

            var queryField = FindViewById<EditText>(Resource.Id.query);
            queryField.SetBackgroundColor(Color.White);
            // The list is rebuilt on every edit and reads only local data, so typing never
            // triggers a network call.
            queryField.AfterTextChanged += (s, e) =>
            {
                DoLocalSearch(queryField.Text);
            };

            var searchButton = FindViewById<ImageButton>(Resource.Id.searchbutton);
            // The web search runs only on this explicit tap.
            searchButton.Click += (s, e) =>
            {
                DoRemoteSearch(queryField.Text);
            };
        }

        /// <summary>
        /// Where is deferred, so horses are only scanned when the loop runs, and an empty query
        /// skips the loop and replaces the list with an empty section. The ?. == true pattern makes
        /// a null name or brand count as no match. For example, query "ba" matches the name "Bay
        /// Star" and the brand "BA7".
        /// </summary>
        void DoLocalSearch(string query)
        {
            // Horses whose name or far side brand starts with the query
            var matchingHorses = App.Data.TalrotoSql.Horses.Where(h => h.Name?.StartsWith(query, StringComparison.InvariantCultureIgnoreCase) == true ||
                                            h.FarSideBrands?.StartsWith(query, StringComparison.InvariantCultureIgnoreCase) == true);

            var section = new TableSection("");
            if (query != "")
            {
                foreach (var horse in matchingHorses)
                {
                    TextCell cell = new TextCell
                    {
                        Caption = horse.Name,
                        Value = horse.Sire + "/" + horse.Dam + "\n" + horse.GetAgeColourSex(),
                    };
                    // Local results come from the Horses table, so the tap opens the tabs directly
                    // by id.
                    cell.Tapped += () => HorseTabActivity.Start(this, horse.HorseID);

                    section.Add(cell);
                }
            }

            ListAdapter = section;
            section.NotifyDataSetChanged();
        }

        /// <summary>
        /// A loading placeholder is shown at once and replaced when the worker completes. A worker
        /// error, or a result that is not a Horse[], leaves an empty list and shows no message.
        /// </summary>
        void DoRemoteSearch(string query)
        {
            ListAdapter = new LoadingSection();
           
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                e.Result = App.Data.WebApi.FindHorsesByMicrochipNameOrDam(App.Data.Config.UserID, App.Data.Config.Password, query, App.ClientVersion);
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                var section = new TableSection("");

                var arrResults = e.Error == null ? e.Result as Horse[] : null;
                if (arrResults != null)
                {
                    foreach (var horse in arrResults)
                    {
                        // The detail reads "Sire / Dam", then age-colour-sex, then the far side
                        // brands on a third line when they are not blank. A null sire or dam
                        // becomes an empty string.
                        var detail = (horse.Sire ?? string.Empty) + " / " + (horse.Dam ?? string.Empty) + Environment.NewLine + horse.GetAgeColourSex();
                        if (!string.IsNullOrWhiteSpace(horse.FarSideBrands))
                        {
                            detail += Environment.NewLine + horse.FarSideBrands;
                        }

                        // Blank or "Unnamed Foal" names are replaced for display. For example,
                        // sire Zed, dam Ava, UnnamedDamFirst false and a DOB whose two-digit year
                        // is 19 give "Zed/Ava 19". This renamed object is the one later passed to
                        // HandleHorseClick, so the generated name reaches MatchHorse and
                        // InsertHorse.
                        if (string.IsNullOrEmpty(horse.Name) ||
                            horse.Name.Equals("Unnamed Foal", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(horse.Sire) && !string.IsNullOrEmpty(horse.Dam))
                            {
                                // First() needs at least one Parms row, and it is read only when
                                // both sire and dam are present.
                                var unnamedDamFirst = App.Data.TalrotoSql.Parms.First().UnnamedDamFirst;

                                horse.Name = unnamedDamFirst ? horse.Dam + "/" + horse.Sire : horse.Sire + "/" + horse.Dam;
                            }
                            // DateTime.MinValue is treated as no DOB, so no year suffix is added.
                            if (horse.DOB != DateTime.MinValue)
                                horse.Name += " " + horse.DOB.ToString("yy");
                        }

                        TextCell cell = new TextCell
                        {
                            Caption = horse.Name,
                            Value = detail,
                        };
                        // Remote results may not exist locally, so the tap goes through
                        // HandleHorseClick instead of straight to the tabs.
                        cell.Tapped += () => HandleHorseClick(horse);

                        section.Add(cell);
                    }
                }

                ListAdapter = section;
            };
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// A positive id that is present locally opens the tabs directly, and anything else is
        /// matched on the server. No match offers to add the horse. A match not held locally is
        /// stored and opened. A match held locally is overwritten with the server copy, and if its
        /// name then differs from the tapped result's name, the user may push that name to the
        /// server.
        /// </summary>
        private void HandleHorseClick(Horse horse)
        {
            //If its in the database then navigate
            if (horse.HorseID > 0 && App.Data.TalrotoSql.Horses.Where(h => h.HorseID == horse.HorseID).Count() > 0)
            {
                HorseTabActivity.Start(this, horse.HorseID);
            }
            else
            {   //If it's not in the database, then do a match horse with the website
                var progress = new ProgressDialog(this);
                progress.SetMessage("Matching horse...");
                progress.Show();

                Horse serverHorse = null;
                var bg = new BackgroundWorker();
                bg.DoWork += (sender, e) =>
                {
                    // Both calls run in one background step. serverHorse is set only when a match
                    // came back, and the completion handler reads it only on that path.
                    var matched = App.Data.WebApi.MatchHorse(App.Data.Config.UserID, App.Data.Config.Password, horse.HorseID, horse.Microchip, horse.Name, horse.Sire, horse.Dam, horse.DOB, App.ClientVersion);
                    if (matched != null)
                        serverHorse = App.Data.WebApi.GetHorseById(App.Data.Config.UserID, App.Data.Config.Password, matched.HorseID, App.ClientVersion);
                    e.Result = matched;
                };
                bg.RunWorkerCompleted += (sender, e) =>
                {
                    progress.Dismiss();

                    // An exception from either call is shown with its text, and nothing is stored.
                    if (e.Error != null)
                    {
                        MessageBox.Show("Failed to Match Horse\n" + e.Error.ToString());
                        return;
                    }

                    var machedHorse = e.Result as Horse;
                    if (machedHorse == null)
                    {
                        var newHorse = new AlertDialog.Builder(this);
                        newHorse.SetTitle("Horse not in database");
                        newHorse.SetMessage("Do you wish to add this horse to your database?");
                        // Yes hands the tapped search result to InsertHorse, and No just closes
                        // the dialog.
                        EventHandler<DialogClickEventArgs> positiveOnClick = (s, _) => InsertHorse(horse);
                        newHorse.SetPositiveButton("Yes", positiveOnClick);
                        EventHandler<DialogClickEventArgs> negativeOnClick = (s, _) => { };
                        newHorse.SetNegativeButton("No", negativeOnClick);
                        newHorse.Show();
                    }
                    else
                    {
                        //If they do exist, then check id see if their name is correct in the database, if not then give an option of updating
                        var localHorse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == machedHorse.HorseID);
                        if (localHorse == null)
                        {
                            // The matched result itself is stored, and the horse list cache is
                            // cleared as in InsertHorse before the tabs open.
                            App.Data.TalrotoSql.Horses.Insert(machedHorse);
                            ViewByBaseActivity<Horse, HorseList.HorseViewBy, HorseList.HorseOrderBy, HorseList.HorseListItemTemplate>.ClearListCache();
                            HorseTabActivity.Start(this, machedHorse.HorseID);
                        }
                        else
                        {
                            //Refresh the local horse with the server's copy
                            TypeMapping.Map(serverHorse, localHorse);
                            // The server copy is saved over the local row before the names are
                            // compared, so the comparison is made against server data.
                            App.Data.TalrotoSql.Horses.Update(localHorse);
                            // horse.Name is the search result's name, which may be the generated
                            // sire/dam name. Equal names open the tabs without a prompt.
                            if (horse.Name == localHorse.Name)
                            {
                                HorseTabActivity.Start(this, localHorse.HorseID);
                            }
                            else
                            {
                                var updateHorseName = new AlertDialog.Builder(this);
                                updateHorseName.SetTitle("Horse Name doesn't match");
                                updateHorseName.SetMessage("Do you wish to update this horse's name to: " + horse.Name);
                                // No keeps the refreshed record and opens it by the matched id,
                                // which equals localHorse.HorseID.
                                EventHandler<DialogClickEventArgs> negativeOnClick = (s, _) => HorseTabActivity.Start(this, machedHorse.HorseID);
                                updateHorseName.SetNegativeButton("No", negativeOnClick);
                                EventHandler<DialogClickEventArgs> positiveOnClick = (s, _) =>
                                {
                                    var progress2 = new ProgressDialog(this);
                                    progress2.SetMessage("Updating horse...");
                                    progress2.Show();

                                    // The name is set on the local object before the upload, so
                                    // UpdateHorse sends the changed record.
                                    localHorse.Name = horse.Name;
                                    var bg2 = new BackgroundWorker();
                                    bg2.DoWork += (s2, e2) =>
                                    {
                                        e2.Result = App.Data.WebApi.UpdateHorse(App.Data.Config.UserID, App.Data.Config.Password, localHorse, App.ClientVersion);
                                    };
                                    bg2.RunWorkerCompleted += (s2, e2) =>
                                    {
                                        // Result throws when the worker failed, so a failed upload
                                        // lands in catch and shows a message. The progress dialog
                                        // is dismissed and the tabs open either way.
                                        try
                                        {
                                            TypeMapping.Map(e2.Result as Horse, localHorse);
                                            App.Data.TalrotoSql.Horses.Update(localHorse);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show("Failed to Update Horse\n" + ex.ToString());
                                        }
                                        finally
                                        {
                                            progress2.Dismiss();
                                        }
                                        HorseTabActivity.Start(this, localHorse.HorseID);
                                    };
                                    bg2.RunWorkerAsync();
                                };
                                updateHorseName.SetPositiveButton("Yes", positiveOnClick);
                                updateHorseName.Show();
                            }
                        }
                    }
                };
                bg.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Applies the same unnamed-foal naming as the remote list to the object TypeMapping.Clone
        /// returns, then sets the trainer from App.Settings and posts it with InsertHorse. The
        /// horse the server returns, not the one sent, is stored locally and opened by its id.
        /// </summary>
        private void InsertHorse(Horse horse)
        {
            horse = TypeMapping.Clone(horse);
            //Fix name if necessary - likely no name
            if (string.IsNullOrEmpty(horse.Name) ||
                horse.Name.Equals("Unnamed Foal", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(horse.Sire) && !string.IsNullOrEmpty(horse.Dam))
                {
                    var unnamedDamFirst = App.Data.TalrotoSql.Parms.First().UnnamedDamFirst;

                    horse.Name = unnamedDamFirst ? horse.Dam + "/" + horse.Sire : horse.Sire + "/" + horse.Dam;
                }
                if (horse.DOB != DateTime.MinValue)
                    horse.Name += " " + horse.DOB.ToString("yy");
            }
            var progress = new ProgressDialog(this);
            progress.SetMessage("Adding horse...");
            progress.Show();

            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                horse.TrainerID = App.Settings.TrainerID;
                var insertedHorse = App.Data.WebApi.InsertHorse(App.Data.Config.UserID, App.Data.Config.Password, horse, App.ClientVersion);
                e.Result = insertedHorse;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                progress.Dismiss();
                // A worker error becomes null here instead of being read through Result, so both
                // failures take the same path.
                var insertedHorse = e.Error == null ? e.Result as Horse : null;

                // A failed call leaves null here, and nothing is stored.
                if (insertedHorse == null)
                {
                    MessageBox.Show("Failed to Add Horse");
                    return;
                }
                App.Data.TalrotoSql.Horses.Insert(insertedHorse);
                ViewByBaseActivity<Horse, HorseList.HorseViewBy, HorseList.HorseOrderBy, HorseList.HorseListItemTemplate>.ClearListCache(); //Otherwise horse lists (e.g. trainer's horses) may not include the newly inserted horse.
                HorseTabActivity.Start(this, insertedHorse.HorseID);
            };
            bg.RunWorkerAsync();
        }
    }
}
