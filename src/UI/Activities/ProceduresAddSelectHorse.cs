/*
 * Lets the user pick one or several horses and returns their IDs through a callback. Start hands
 * the callback to Starter, and OnCreate takes it back with ConsumeArg before FillList builds
 * alphabetical sections from the horses that pass the saved filter settings. In single-select mode
 * a tap returns that horse at once. After Multiselect is chosen from the menu, taps toggle a tick
 * image and Ok returns every ticked horse. In both modes the activity finishes even when the
 * callback throws.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Environment = System.Environment;
using Android.Views;
using Android.Widget;
using AldeTro.UI.ListTemplate;
using Talroto;
using AldeTro.UI.Dialogues;
using AldeTro.Models.Filters.Horses;
using Android.Graphics;
using System.Text;

namespace AldeTro.UI.Activities
{ 
    [Activity(ScreenOrientation = (ScreenOrientation)ScreenOrientation.Portrait, Label = "Select Horse")]
    public class ProceduresAddSelectHorse : AldeTroListActivity
    {
        public static class Extras
        {
            public const string HorseIDs = "HorseIDs";
        }

        /// <summary>
        /// Item IDs for the menu built in OnPrepareOptionsMenu, which adds only Multiselect or Ok,
        /// plus Filter.
        /// </summary>
        private static class OptionsMenuItems
        {
            public const int Multiselect = 0;
            public const int SingleSelect = 1;
            public const int Ok = 2;
            public const int Filter = 3;
        }

        /// <summary>
        /// The callback cannot travel in an intent extra, so it goes through Starter and is read
        /// back in OnCreate.
        /// </summary>
        public static void Start(Action<int[]> onHorseIDsSelected)
        {
            var startArgs = new StartArgs
            {
                OnHorseIDsSelected = onHorseIDsSelected,
            };

            Starter.StartActivity(startArgs);
        }

        private static readonly ActivityStarter<ProceduresAddSelectHorse, StartArgs> Starter = new ActivityStarter<ProceduresAddSelectHorse, StartArgs>();

        private sealed class StartArgs
        {
            public Action<int[]> OnHorseIDsSelected;
        }

        /// <summary>
        /// Set only by the Multiselect menu item; while it is true, the menu offers Ok in place of
        /// Multiselect.
        /// </summary>
        private bool Multiselect = false;

        /// <summary>
        /// Walks every adapter position and yields the horse rows whose ImageResourceID is nonzero,
        /// meaning those showing the tick; other row types fail the cast and are skipped. The walk
        /// is repeated on each enumeration, so it reflects the current ticks.
        /// </summary>
        private IEnumerable<HorseImageItem> TickedItems
        {
            get
            {
                var adapter = ((TableRoot)ListAdapter);

                for (int i = 0; i < adapter.Count; i++)
                {
                    var horse = adapter[i] as HorseImageItem;

                    if (horse != null && horse.ImageResourceID != 0)
                        yield return horse;
                }
            }
        }

        private Action<int[]> OnHorseIDsSelected;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.UpcomingProceduresList);

            // Recovers the callback that was handed to Start.
            var startArgs = Starter.ConsumeArg(Intent);

            OnHorseIDsSelected = startArgs.OnHorseIDsSelected;

            // Fast scrolling helps because the list holds every filtered horse, split into letter
            // sections.
            FindViewById<ListView>(Android.Resource.Id.List).FastScrollEnabled = true;

            FillList();
        }

        private void FillList()
        {
            var adapter = new TableRoot();

            var filterBuilder = HorseFilterBuilder.FromSettings(App.Data, App.Settings);

            // The filter's PropertyID is cleared for every ServiceProviderID other than 56, so
            // property filtering applies only to that provider.
            if (App.Data.Config.ServiceProviderID != 56)
            {
                filterBuilder.PropertyID = 0;
            }

            // Horses are sorted by name before grouping, so each section keeps that order. The key
            // is the upper-cased first letter, or "-" for a null or empty name, so "ace" and "Ava"
            // both land in section "A".
            var grouped =
                filterBuilder.Build().Filter(App.Data.TalrotoSql.Horses)
                .OrderBy(h => h.Name)
                .GroupBy(h => string.IsNullOrEmpty(h.Name) ? "-" : char.ToUpperInvariant(h.Name[0]).ToString());

            var parm = App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID);
            // UnnamedDamFirst in the Parms row for the current business puts the dam before the
            // sire in each detail line; when there is no row, the value is false.
            var damFirst = (parm != null) && parm.UnnamedDamFirst;

            foreach (var group in grouped)
            {
                var section = new TableSection(group.Key);

                foreach (var horse in group)
                {
                    var hCopy = horse;

                    var createHorse = new HorseImageItem(horse, damFirst);

                    var item = createHorse;

                    item.Tapped += () =>
                    {
                        if (Multiselect)
                        {
                            // Toggles between the tick drawable and 0, then redraws the list and
                            // updates the title count, for example "Select Horses (3 selected)".
                            item.ImageResourceID = item.ImageResourceID == 0 ? Resource.Drawable.tick : 0;

                            adapter.NotifyDataSetChanged();

                            Title = string.Format("Select Horses ({0} selected)", TickedItems.Count());
                        }
                        else
                        {
                            try
                            {
                                // Finish sits in finally, so the picker closes even when the
                                // callback throws.
                                OnHorseIDsSelected.Invoke(new[] { hCopy.HorseID });
                            }
                            finally
                            {
                                base.Finish();
                            }
                        }
                    };
                    section.Add(item);
                }

                adapter.Add(section);
            }

            ListAdapter = adapter;
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // The menu is cleared and rebuilt on each prepare so that it matches the current mode;
            // the Filter item shows the active filter count, for example "Filter (2)".
            menu.Clear();

            if (Multiselect)
            {
                menu.Add(0, OptionsMenuItems.Ok, 0, "Ok");
            }
            else
            {
                menu.Add(0, OptionsMenuItems.Multiselect, 0, "Multiselect");
            }

            var filterCount = UI.UIUtil.GetActiveFilterCount();
            var filterTitle = filterCount == 0 ? "Filter" : string.Format("Filter ({0})", filterCount);
            menu.Add(1, OptionsMenuItems.Filter, 1, filterTitle);

            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == OptionsMenuItems.Ok)
            {
                // IDs are collected in list order; when nothing is ticked, an empty array is
                // passed.
                var checkedItems = TickedItems.Select(i => i.Horse.HorseID).ToArray();

                try
                {
                    OnHorseIDsSelected.Invoke(checkedItems);
                }
                finally
                {
                    Finish();
                }
            }
            else if (item.ItemId == OptionsMenuItems.Multiselect)
            {
                // Switching modes ticks nothing; the next OnPrepareOptionsMenu shows Ok in place
                // of Multiselect.
                Multiselect = true;
                Title = "Select Horses";
            }
            else if (item.ItemId == OptionsMenuItems.Filter)
            {
                // When the dialogue calls FillList, a new adapter with new rows is built, so
                // earlier ticks are not carried over.
                var filterDialogue = new Dialogues.FilterDialogue(this, () => FillList());

                filterDialogue.ShowDialogue();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A list row for one horse: the caption is the name and the detail comes from BuildDetail;
        /// a non-empty RedFlag colours the caption and detail red, and the detail turns white when
        /// the row is selected.
        /// </summary>
        class HorseImageItem : ImageTextCell
        {
            public readonly Horse Horse;
            
            public HorseImageItem(Horse horse, bool damFirst)
                : base(horse.Name, BuildDetail(horse, damFirst))
            {
                Horse = horse;

                if (!string.IsNullOrEmpty(Horse.RedFlag))
                {
                    CaptionColor = Color.Red;
                    ValueColor = Color.Red;
                    ValueColorSelected = Color.White;
                }
            }

            /// <summary>
            /// Example with damFirst false, Sire "S", Dam "D" and a DOB in 2019: the result is "S/D
            /// 19", a new line, the age, colour and sex text, then the RedFlag on a third line if
            /// it is set. The slash appears only when both names are present.
            /// </summary>
            private static string BuildDetail(Horse horse, bool damFirst)
            {
                var line = new StringBuilder();

                var firstName = damFirst ? horse.Dam : horse.Sire;
                var secondName = damFirst ? horse.Sire : horse.Dam;

                if (!string.IsNullOrEmpty(firstName))
                {
                    line.Append(firstName);
                }

                if (!string.IsNullOrEmpty(secondName))
                {
                    if (line.Length > 0) { line.Append('/'); }
                    line.Append(secondName);
                }

                // DateTime.MinValue is treated as no date of birth, so the two-digit year is left
                // out.
                if (horse.DOB != DateTime.MinValue)
                {
                    line.Append(' ');
                    line.Append(horse.DOB.ToString("yy"));
                }

                line.Append(Environment.NewLine);
                line.Append(horse.GetAgeColourSex(showDob: false));

                if (!string.IsNullOrEmpty(horse.RedFlag))
                {
                    line.Append(Environment.NewLine);
                    line.Append(horse.RedFlag);
                }

                return line.ToString();
            }
        }

    }
}
