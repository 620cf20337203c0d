/*
 * Builds the person filter in stages: an optional account manager stage, then a stage that always
 * keeps only unexpired, current people. The static helpers read App.Settings directly rather than
 * a builder instance.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data;
using AldeTro.Settings;

namespace AldeTro.Models.Filters.People
{
    public class PersonFilterBuilder : EntityFilterBuilder<Person>
    {
        public static PersonFilterBuilder FromSettings(AldeTroData data, AldeTroSettings settings)
        {
            return new PersonFilterBuilder(data)
            {
                AccountManager = settings.AccountManager
            };
        }

        public static bool HasActiveFilter()
        {
            return !string.IsNullOrEmpty(App.Settings.AccountManager);
        }

        /// <summary>
        /// Only AccountManager is tracked, so the count is 0 or 1, matching HasActiveFilter.
        /// </summary>
        public static int NumberOfActiveFilters()
        {
            var settings = App.Settings;
            var count = 0;
            if (!string.IsNullOrEmpty(settings.AccountManager))
            {
                count++;
            }

            return count;
        }

        public string AccountManager { get; set; }

        public PersonFilterBuilder(AldeTroData data) : base(data)
        {
        }

        public override ICollectionFilter<Person> Build()
        {
            // ToArray runs the stage list now, so the AccountManagerFilter and its client ID query
            // are created when Build is called, not when the filter is first used.
            return CollectionFilter.MustSatisfyAll(EnumerateFilterStages().ToArray());
        }

        private IEnumerable<ICollectionFilter<Person>> EnumerateFilterStages()
        {
            if (!string.IsNullOrEmpty(AccountManager))
            {
                yield return new AccountManagerFilter(Data.TalrotoSql, AccountManager);
            }

            yield return CollectionFilter.FromPredicate<Person>(p => !p.Expired && p.CurrentPerson);
        }
    }
}
