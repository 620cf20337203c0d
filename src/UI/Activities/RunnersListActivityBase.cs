/*
 * Base for screens that list race runners. A subclass supplies the rows through GetRunners.
 * BuildTableAsync runs it on a worker thread, groups the rows by GroupText into sections and gives
 * each cell a tap action and a long-press menu. The finished table is stored in SectionAdapter,
 * which OnCreate reuses when it is already set; ClearListCache disposes it, and the Refresh menu
 * item rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

using AldeTro.UI.ListTemplate;
using Talroto;
using AldeTro.Composites;
using System.Threading.Tasks;

namespace AldeTro.UI.Activities {
    public abstract class RunnersListActivityBase : AldeTroListActivity
    {

        /// <summary>
        /// Holds the last successfully built table. It is null before the first build and is set
        /// back to null after a failed build or by ClearListCache.
        /// </summary>
        TableRoot SectionAdapter;

        /// <summary>
        /// Runs inside Task.Run on a pool thread, so implementations must not touch views; any
        /// exception it throws is handled by BuildTableAsync's catch.
        /// </summary>
        protected abstract MobileRunnersResult[] GetRunners();
        
        public void ClearListCache() {

            if (SectionAdapter != null) {
                // Disposes the cached table before dropping it, so the next OnCreate builds a
                // fresh one.
                SectionAdapter.Dispose();
                SectionAdapter = null;
            }

        }

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ListViewLayout);

            // A cached table is shown directly, without downloading again.
            if (SectionAdapter != null) {
                ListAdapter = SectionAdapter;
            } else {
                BuildTableAsync();
            }

            var list = FindViewById<ListView>(Android.Resource.Id.List);
            RegisterForContextMenu(list);
        }

        /// <summary>
        /// Because it is async void, callers cannot await it, so every error is handled inside. A
        /// loading placeholder stays in the list until the table or an error section replaces it.
        /// </summary>
        async void BuildTableAsync()
        {
            ListAdapter = new LoadingSection();

            try
            {
                var results = await Task.Run(() =>
                {
                    return GetRunners();
                });


                // Produces one section for each distinct GroupText, with runners keeping their
                // order inside each group.
                var dict = results.GroupBy(r => r.GroupText)
                    .ToDictionary(g => g.Key, g => g.ToArray());

                TableRoot sectionAdapter = new TableRoot();

                // The two arrays line up by index: element i of each comes from the same runner,
                // in list order. Both are passed whole to the voice-note recorder.
                var prevAndNextHorseIds = dict.SelectMany(dar => dar.Value).Select(mr => mr.HorseID).ToArray();
                var prevAndNextNomIds = dict.SelectMany(dar => dar.Value).Select(mr => mr.NominationID).ToArray();


                foreach (var kvp in dict)
                {
                    string key = kvp.Key;
                    MobileRunnersResult[] runnerList = kvp.Value;

                    // A null or empty group key becomes a single space, so the section still has a
                    // header.
                    TableSection section = new TableSection(string.IsNullOrEmpty(key) ? " " : key);

                    foreach (var r in runnerList)
                    {
                        var runner = r; // Do this for closure.

                        TextCell cell = new TextCell(runner.PrimaryText, runner.SecondaryText);

                        // Going to the placing page on tap is disabled for this service provider.
                        if (App.Config.ServiceProviderID != (int)ServiceProviderType.FenteNo)
                        {
                            // A tap opens the fields list for the runner's race, passing the race
                            // code, race entry code and horse ID as extras.
                            cell.Tapped += () =>
                            {
                                var intent = new Android.Content.Intent();
                                intent.SetClass(this, typeof(RunnersFieldsListActivity));
                                intent.PutExtra("RaceId", runner.RaceCode);
                                intent.PutExtra("RaceEntryId", runner.RaceEntryCode);
                                intent.PutExtra("HorseId", runner.HorseID);
                                this.StartActivity(intent);
                            };
                        }

                        // Options are added according to configuration, so each note action's
                        // position in the menu varies. Each index variable records its action's
                        // position, and -1 means the option is absent, which never equals a chosen
                        // position. For example, with no FTP credentials and note entry allowed,
                        // the menu is View Horse(0), Pre-Race Text(1), Post-Race Text(2) and
                        // Progress Text(3), and the voice indexes stay -1.
                        cell.LongClick += () => {

                            var options = new List<string> { "View Horse" };

                            int preRaceVoiceNoteIndex = -1;
                            int postRaceVoiceNoteIndex = -1;
                            int progressVoiceNoteIndex = -1;

                            int preRaceTextNoteIndex = -1;
                            int postRaceTextNoteIndex = -1;
                            int progressTextNoteIndex = -1;

                            // Position 0 always holds "View Horse", so optional options start at
                            // 1.
                            int curIndex = 1;

                            if (!(string.IsNullOrEmpty(App.Data.Config.FtpUserName))
                                && !(string.IsNullOrEmpty(App.Data.Config.FtpPassword))) {

                                options.Add("Pre-Race Voice Note");
                                preRaceVoiceNoteIndex = curIndex;
                                curIndex += 1;

                                options.Add("Post-Race Voice Note");
                                postRaceVoiceNoteIndex = curIndex;
                                curIndex += 1;

                                options.Add("Progress Voice Note");
                                progressVoiceNoteIndex = curIndex;
                                curIndex += 1;

                            }

                            if (App.Data.Config.NoteEntryAllowed) {

                                options.Add("Pre-Race Text Note");
                                preRaceTextNoteIndex = curIndex;
                                curIndex += 1;

                                options.Add("Post-Race Text Note");
                                postRaceTextNoteIndex = curIndex;
                                curIndex += 1;

                                options.Add("Progress Text Note");
                                progressTextNoteIndex = curIndex;
                                curIndex += 1;

                            }

                            var builder = new AlertDialog.Builder(this);
                            builder.SetItems(options.ToArray(), (s, e) => {

                                // Guarded cases are needed because the positions are only known at
                                // run time; case 0 is fixed.
                                switch (e.Which) {

                                    case 0:
                                        HorseTabActivity.Start(this, runner.HorseID, false);
                                        break;

                                    case int _ when (e.Which == preRaceVoiceNoteIndex):
                                        RecordVoiceNotesActivity.Start(this, runner.HorseID, NoteSubType.PreRace
                                            , runner.NominationID, prevAndNextHorseIds, prevAndNextNomIds);
                                        break;

                                    case int _ when (e.Which == postRaceVoiceNoteIndex):
                                        RecordVoiceNotesActivity.Start(this, runner.HorseID, NoteSubType.PostRace
                                            , runner.NominationID,  prevAndNextHorseIds, prevAndNextNomIds);
                                        break;

                                    case int _ when (e.Which == progressVoiceNoteIndex):
                                        RecordVoiceNotesActivity.Start(this, runner.HorseID, NoteSubType.Progress
                                            , runner.NominationID,  prevAndNextHorseIds, prevAndNextNomIds);
                                        break;

                                    case int _ when (e.Which == preRaceTextNoteIndex):
                                        // r and runner refer to the same runner object here.
                                        NoteEntryActivity.Start(this, runner.HorseID, NoteSubType.PreRace, 
                                            runner.NominationID, r.RaceCode, r.RaceEntryCode);
                                        break;

                                    case int _ when (e.Which == postRaceTextNoteIndex):
                                        NoteEntryActivity.Start(this, runner.HorseID, NoteSubType.PostRace,
                                            runner.NominationID, r.RaceCode, r.RaceEntryCode);
                                        break;

                                    case int _ when (e.Which == progressTextNoteIndex):
                                        // The progress text note is opened without a nomination or
                                        // race codes, unlike the pre-race and post-race ones.
                                        NoteEntryActivity.Start(this, runner.HorseID, NoteSubType.Progress);
                                        break;

                                }

                            });

                            builder.Show();

                        };

                        section.Add(cell);

                    }

                    sectionAdapter.Add(section);

                }

                // The adapter is set and cached only after the whole table is built, so a failure
                // midway never leaves a partial table cached.
                ListAdapter = sectionAdapter;
                this.SectionAdapter = sectionAdapter;
                    
            }
            catch (Exception exc)
            {
                // The exception is logged, the user is told, and its text is shown in an error
                // section. Clearing the cache makes the next OnCreate try the download again.
                Console.WriteLine("Get runners task failed: {0}", exc);
                MessageBox.Show("Unable to download runners. Please check your Internet connection.");
                ListAdapter = new ErrorSection(exc.ToString());
                this.SectionAdapter = null;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.Refresh, menu);
            return true;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Refresh always rebuilds and ignores the cache; a successful rebuild replaces the
            // cached table.
            if (item.ItemId == Resource.Id.Refresh) {
                this.BuildTableAsync();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
