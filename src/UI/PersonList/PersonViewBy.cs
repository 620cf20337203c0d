/*
 * Base for person list views that decides which people are shown and turns each one into a list
 * item. TestEntity hides people holding the Employee role when sales are supported, and then
 * applies a filter built from the app data and settings. That filter is cached until
 * ResetPersonFilter rebuilds it. GetAllScrollListItems streams items lazily and reports progress
 * only when the percentage changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talroto.Linq;
using AldeTro.Data.DataContext;
using AldeTro.Models;
using AldeTro.Models.Filters.People;
using AldeTro.UI.PersonList.ListItems;
using AldeTro.UI.ViewBy;

namespace AldeTro.UI.PersonList
{
    public abstract class PersonViewBy : IViewBy<Person, PersonOrderBy, PersonListItemTemplate>
    {
        private ICollectionFilter<Person> PersonFilter;

        public abstract string Alias { get; }

        public abstract string Title { get; }

        protected TalrotoSqlEntityContext Context { get; }

        public PersonViewBy(TalrotoSqlEntityContext context)
        {
            // A null context throws here, so Context is never null in subclasses.
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public virtual PersonOrderBy[] OrderByOptions => new[]
        {
            PersonOrderBy.DisplayName,
            PersonOrderBy.FirstName,
            PersonOrderBy.Surname,
            PersonOrderBy.Organisation,
        };

        private static ICollectionFilter<Person> BuildFilter()
        {
            return PersonFilterBuilder.FromSettings(App.Data, App.Settings).Build();
        }

        /// <summary>
        /// The Employee check runs on every call, looking up the role by case-insensitive
        /// description; if no such role exists, nobody is excluded by it.
        /// </summary>
        public virtual bool TestEntity(Person person)
        {
            if (App.Data.Config.SalesSupported())
            {
                var employeeRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Employee", StringComparison.OrdinalIgnoreCase));
                if (employeeRole != null)
                {
                    if (App.Data.TalrotoSql.PersonRoles.Any(pr => pr.PersonID == person.PersonID && pr.RoleID == employeeRole.RoleID))
                        return false;
                }
            }

            // The filter is built on first use and then reused, so settings changed later don't
            // take effect until ResetPersonFilter is called.
            if (this.PersonFilter == null)
                this.PersonFilter = BuildFilter();

            // Runs the collection filter on a one-element array and treats a non-empty result as a
            // pass.
            return this.PersonFilter.Filter(new[] { person }).Any();
        }

        public void ResetPersonFilter()
        {
            PersonFilter = BuildFilter();
        }

        public virtual PersonListItemTemplate CreateScrollListItem(Person person)
        {
            return this.CreateScrollListItem(person, new List<Share>());
        }

        /// <param name="currentShares">The list of current shares is null if not a PPG.</param>
        public virtual PersonListItemTemplate CreateScrollListItem(Person person, IEnumerable<Share> currentShares)
        {
            return new PersonListItemNameOrganisation(person, currentShares);
        }

        /// <summary>
        /// Nothing runs until the result is enumerated, and cancellation is checked once per person
        /// before that person is tested.
        /// </summary>
        public virtual IEnumerable<PersonListItemTemplate> GetAllScrollListItems(CancellationToken cancellationToken, IProgress<int> progress)
        {
            // The denominator comes from Context while the loop iterates TalrotoSql.People, so the
            // two counts can differ.
            var entityCount = this.Context.People.Count;
            var iteratedCount = 0;
            var lastPercentage = -1;

            // This is a query of the shares whose DOS is DateTime.MinValue, handed to each item.
            var currentShares = App.Data.TalrotoSql.Shares.Where(s => s.DOS == DateTime.MinValue);

            // A fresh filter is built for each enumeration, and TestEntity applies its cached
            // filter on top of it.
            foreach (var entity in PersonViewBy.BuildFilter().Filter(App.Data.TalrotoSql.People))
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (this.TestEntity(entity))
                {
                    // Only when the configured ServiceProviderID is 222 does the current-shares
                    // overload get called; otherwise the single-argument overload is used.
                    if (App.Data.Config.ServiceProviderID == 222)
                    {
                        // Create a scroll list item for this entity using the current shares list
                        var scrollListItem = this.CreateScrollListItem(entity, currentShares);
                        if (scrollListItem != null)
                            yield return scrollListItem;
                    }
                    else
                    {
                        // Create a scroll list item for this entity
                        var scrollListItem = this.CreateScrollListItem(entity);
                        if (scrollListItem != null)
                            yield return scrollListItem;
                    }
                }

                // The counter advances for every filtered person, shown or not, and Report fires
                // only when the computed percentage differs from the last one reported.
                if (progress != null)
                {
                    ++iteratedCount;
                    var percentage = Talroto.Percentage.Calculate(iteratedCount, entityCount);
                    if (percentage != lastPercentage)
                    {
                        progress?.Report(percentage);
                        lastPercentage = percentage;
                    }
                }
            }
        }
    }
}
