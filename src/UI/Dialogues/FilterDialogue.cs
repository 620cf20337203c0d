/*
 * Builds a menu of seven horse filters backed by App.Settings and opens a single-choice list for
 * the chosen filter. Each list starts with "Any", followed by values taken from
 * App.Data.TalrotoSql or AgeFilter.All. Picking "Any" clears the setting (null, or 0 for IDs); any
 * other entry stores the string or the matching person's ID. Every change, and Reset, calls
 * RefreshAction. The menu is built once in the constructor, so its "(1)" markers reflect the
 * settings at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeTro.Models.Filters.Horses;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace AldeTro.UI.Dialogues
{

    public class FilterDialogue
    {

        private readonly Context DialogContext;
        /// <summary>
        /// This callback runs after any setting changes and may be null.
        /// </summary>
        private readonly Action RefreshAction;
        /// <summary>
        /// Built by BuildDialogue and reused by each ShowDialogue call.
        /// </summary>
        private AlertDialog.Builder Builder;

        public FilterDialogue(Context context, Action refreshAction)
        {
            DialogContext = context;
            RefreshAction = refreshAction;

            BuildDialogue();

        }

        private void BuildDialogue()
        {
            // "(1)" marks a filter that is currently set. A string setting counts as set when
            // non-empty, an ID when non-zero.
            var age = string.IsNullOrEmpty(App.Settings.HorseAge) ? "" : "(1)";
            var horseType = string.IsNullOrEmpty(App.Settings.HorseType) ? "" : "(1)";
            var trainer = App.Settings.TrainerID == 0 ? "" : "(1)";
            var property = App.Settings.PropertyID == 0 ? "" : "(1)";
            var breed = string.IsNullOrEmpty(App.Settings.Breed) ? "" : "(1)";
            var gender = string.IsNullOrEmpty(App.Settings.Sex) ? "" : "(1)";
            var paddock = string.IsNullOrEmpty(App.Settings.Paddock) ? "" : "(1)";

            // The order here must match the case indices in the click handler below.
            var items = new[]
            {
                $"Age {age}",
                $"Type {horseType}",
                $"Trainer {trainer}",
                $"Property {property}",
                $"Breed {breed}",
                $"Sex {gender}",
                $"Paddock {paddock}",
                $"Reset",
                $"Cancel"
            };

            Builder = new AlertDialog.Builder(DialogContext);
            // e.Which is the position of the tapped entry, and the menu closes after any tap.
            Builder.SetItems(items, (s, e) =>
            {
                switch (e.Which)
                {
                    case 0:
                        FilterByAge();
                        break;
                    case 1:
                        FilterByHorseType();
                        break;
                    case 2:
                        FilterByTrainer();
                        break;
                    case 3:
                        FilterByProperty();
                        break;
                    case 4:
                        FilterByBreed();
                        break;
                    case 5:
                        FilterBySex();
                        break;
                    case 6:
                        FilterByPaddock();
                        break;
                    case 7:
                        ResetFilter();
                        break;
                    // Cancel only closes the menu. No setting changes, and RefreshAction is not
                    // called.
                    case 8:
                        //cancel
                        break;
                }
            });
        }

        public void ShowDialogue()
        {
            // Each call shows a new dialog from the same builder, so the items and their markers
            // stay as they were built in the constructor.
            Builder.Show();
        }

        private void FilterBySex()
        {
            var currentFilter = App.Settings.Sex;

            var items = new List<string>
            {
                "Any"
            };

            // Null and empty values are skipped. Case-insensitive Distinct keeps the first
            // spelling seen, so "abc" and "ABC" become one entry.
            var listItems = App.Data.TalrotoSql.Horses
                .Select(h => h.Sex)
                .Where(h => !String.IsNullOrEmpty(h))
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .OrderBy(b => b);
            items.AddRange(listItems);

            // Declared before the builder so the click handler can dismiss it. Create assigns it
            // before Show, so it is set by the time a choice is clicked.
            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            // IndexOf is case-sensitive and returns -1 if the stored value is not in the list, in
            // which case no item is checked.
            var index = items.IndexOf(!string.IsNullOrEmpty(currentFilter) ? currentFilter : "Any");
            builder.SetTitle("Sex");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var type = items[args.Which] ?? "";
                // Index 0 is always "Any", which clears the filter instead of storing the text.
                if (type == items[0])
                {
                    App.Settings.Sex = null;
                }
                else
                {
                    App.Settings.Sex = type;
                }
                // Dismiss is explicit because tapping a single-choice item does not close the
                // dialog by itself.
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();

        }
        private void FilterByPaddock()
        {
            var currentFilter = App.Settings.Paddock;

            var items = new List<string>
            {
                "Any"
            };

            // Names come from TalrotoSql.Paddocks rather than from the horses, with the same
            // empty-skipping and case-insensitive de-duplication as Sex.
            var listItems = App.Data.TalrotoSql.Paddocks
                .Select(h => h.PaddockName)
                .Where(h => !String.IsNullOrEmpty(h))
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .OrderBy(b => b);
            items.AddRange(listItems);

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            var index = items.IndexOf(!string.IsNullOrEmpty(currentFilter) ? currentFilter : "Any");
            builder.SetTitle("Paddocks");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var type = items[args.Which] ?? "";
                if (type == items[0])
                {
                    App.Settings.Paddock = null;
                }
                else
                {
                    App.Settings.Paddock = type;
                }
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();

        }

        private void FilterByBreed()
        {
            var currentFilter = App.Settings.Breed;

            var items = new List<string>
            {
                "Any"
            };

            // Only null is excluded here, so an empty breed can be listed. Choosing it stores an
            // empty string, which BuildDialogue and the index lookup below both treat as no
            // filter.
            var listItems = App.Data.TalrotoSql.Horses
                .Select(h => h.Breed)
                .Where(h => h != null)
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .OrderBy(b => b);
            items.AddRange(listItems);

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            var index = items.IndexOf(!string.IsNullOrEmpty(currentFilter) ? currentFilter : "Any");
            builder.SetTitle("Breed");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var type = items[args.Which] ?? "";
                if (type == items[0])
                {
                    App.Settings.Breed = null;
                }
                else
                {
                    App.Settings.Breed = type;
                }
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();
        }

        private void FilterByTrainer()
        {
            var currentFilter = App.Settings.TrainerID;

            var items = new List<string>();

            // The role is matched by its description, ignoring case. The list holds the display
            // names of people linked to that role through PersonRoles, sorted by name.
            var trainerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Trainer", StringComparison.CurrentCultureIgnoreCase));
            var trainerIDs = App.Data.TalrotoSql.PersonRoles.Where(pr => pr.RoleID == trainerRole.RoleID)
                .Select(pr => pr.PersonID);

            var people = App.Data.TalrotoSql.People.Where(h => trainerIDs.Contains(h.PersonID))
                .Select(h => h.DisplayName)
                .OrderBy(dn => dn);
            items.Add("Any");
            items.AddRange(people);

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            var person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == currentFilter);
            // The stored ID is mapped back to a display name to pre-select it, and an ID with no
            // matching person falls back to "Any".
            var index = items.IndexOf(person?.DisplayName ?? "Any");
            builder.SetTitle("Trainer");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var trainerName = items[args.Which] ?? "";
                if (trainerName == items[0])
                {
                    // 0 means no trainer filter, the same value that BuildDialogue checks.
                    App.Settings.TrainerID = 0;
                }
                else
                {
                    // The chosen name is resolved back to an ID by exact DisplayName match across
                    // all people, so when names repeat, the first person found is stored.
                    var trainerPerson = App.Data.TalrotoSql.People.FirstOrDefault(p => p.DisplayName.Equals(trainerName));
                    App.Settings.TrainerID = trainerPerson.PersonID;
                }
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();
        }

        private void FilterByProperty()
        {
            var currentFilter = App.Settings.PropertyID;

            var items = new List<string>();

            var propertyRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Property", StringComparison.CurrentCultureIgnoreCase));
            var propertyIDs = App.Data.TalrotoSql.PersonRoles.Where(pr => pr.RoleID == propertyRole.RoleID)
                .Select(pr => pr.PersonID);

            // Unlike the trainer list, these names are not sorted and stay in the order People
            // returns them.
            var people = App.Data.TalrotoSql.People.Where(h => propertyIDs.Contains(h.PersonID))
                .Select(h => h.DisplayName);
            items.Add("Any");
            items.AddRange(people);

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            var person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == currentFilter);            
            var index = items.IndexOf(person?.DisplayName ?? "Any");
            builder.SetTitle("Property");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var propertyName = items[args.Which] ?? "";
                if (propertyName == items[0])
                {
                    // 0 is the value that ResetFilter and BuildDialogue also use for no property
                    // filter.
                    App.Settings.PropertyID = 0;
                }
                else
                {
                    var propertyPerson = App.Data.TalrotoSql.People.FirstOrDefault(p => p.DisplayName.Equals(propertyName));
                    App.Settings.PropertyID = propertyPerson.PersonID;
                }                
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();
        }

        private void FilterByAge()
        {
            var currentFilter = App.Settings.HorseAge;

            var items = new List<string>
            {
                "Any"
            };

            // Ages are the titles from AgeFilter.All, and the selected title itself is stored in
            // HorseAge.
            items.AddRange(AgeFilter.All.Select(af => af.Title));

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            var index = items.IndexOf(!string.IsNullOrEmpty(currentFilter) ? currentFilter : "Any");
            builder.SetTitle("Age");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var type = items[args.Which] ?? "";
                if (type == items[0])
                {
                    App.Settings.HorseAge = null;
                }
                else
                {
                    App.Settings.HorseAge = type;
                }
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();
        }

        private void FilterByHorseType()
        {
            var currentFilter = App.Settings.HorseType;

            var items = new List<string>
            {
                "Any"
            };

            // As with breed, only nulls are skipped, and the values are de-duplicated ignoring
            // case and then sorted.
            var listItems = App.Data.TalrotoSql.Horses.Select(h => h.TypeOfHorse)
                .Where(h => h != null)
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .OrderBy(b => b);
            items.AddRange(listItems);

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(DialogContext);
            var index = items.IndexOf(!string.IsNullOrEmpty(currentFilter) ? currentFilter : "Any");
            builder.SetTitle("Horse Type");
            builder.SetSingleChoiceItems(items.ToArray(), index, (sender, args) =>
            {
                var type = items[args.Which] ?? "";
                if (type == items[0])
                {
                    App.Settings.HorseType = null;
                }
                else
                {
                    App.Settings.HorseType = type;
                }
                dialog.Dismiss();
                RefreshAction?.Invoke();
            });
            dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Clears all seven filters to their unset values and refreshes once. The existing menu's
        /// "(1)" markers are not rebuilt.
        /// </summary>
        private void ResetFilter()
        {
            App.Settings.HorseType = null;
            App.Settings.Breed = null;
            App.Settings.Sex = null;
            App.Settings.HorseAge = null;
            App.Settings.TrainerID = 0;
            App.Settings.PropertyID = 0;
            App.Settings.Paddock = null;
            RefreshAction?.Invoke();
        }
    }
}
