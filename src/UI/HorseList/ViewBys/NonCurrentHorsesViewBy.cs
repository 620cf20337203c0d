/*
 * Lists non-current horses fetched from the web API instead of the local data. It uses its own
 * filter, which always includes non-current horses. Each horse is filtered and turned into a row
 * as the caller enumerates, and percentage progress is reported along the way.
 */
using System;
using System.Collections.Generic;
using Talroto;
using Talroto.Linq;
using Xamarin.Forms;
using System.Threading;

namespace AldeTro.UI.HorseList.ViewBys
{
    using HorseList.ListItems;

    using Models.Filters.Horses;

    class NonCurrentHorsesViewBy : HorseViewBy
    {
        public const string CONSTANT_ALIAS = "NonCurrentHorses";

        public NonCurrentHorsesViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => CONSTANT_ALIAS;

        public override string Title => "Non-current " + App.Data.Config.AnimalTypePlural().ToLower();

        public override HorseOrderBy[] OrderByOptions => new []
        {
            HorseOrderBy.Name,
            HorseOrderBy.Sire,
            HorseOrderBy.Dam,
            HorseOrderBy.Age
        };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            return new HorseListItemNonCurrent(horse);
        }

        public override IEnumerable<HorseListItemTemplate> GetAllScrollListItems(
                    CancellationToken cancellationToken,
                    IProgress<int> progress)
        {
            // Because this method is an iterator, the fetch runs on the first enumeration step
            // rather than when the method is called. It sends the stored user ID, password and
            // client version.
            var nonCurrentHorses = App.Data.WebApi.GetNonCurrentHorses(
                App.Config.UserID,
                App.Config.Password,
                App.ClientVersion);

            // Every fetched horse advances the count, whether or not it passes the filter.
            // Progress is reported only when the percentage changes.
            int count = 0;
            int lastReportedProgress = -1;
            int total = nonCurrentHorses.Length;

            foreach (var horse in nonCurrentHorses)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (TestEntity(horse))
                {
                    var item = CreateScrollListItem(horse);
                    if (item != null)
                    {
                        yield return item;
                    }
                }

                if (progress != null)
                {
                    var percComplete = Percentage.Calculate(++count, total);
                    if (percComplete != lastReportedProgress)
                    {
                        progress.Report(percComplete);
                        lastReportedProgress = percComplete;
                    }
                }
            }
        }

        /// <summary>
        /// The filter is rebuilt from current settings for every horse instead of using the base
        /// cache. As a result, ResetHorseFilter has no effect on this view and settings changes
        /// apply at once.
        /// </summary>
        public override bool TestEntity(Horse horse)
        {
            foreach (var _ in BuildFilter().Filter(new[] { horse }))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Outside service provider ID 56 this filter clears PropertyFilterID, where the base
        /// filter clears PropertyID. It also sets IncludeNonCurrent whether or not sales are
        /// supported.
        /// </summary>
        private static ICollectionFilter<Horse> BuildFilter()
        {
            var builder = AldeTro.Models.Filters.Horses.HorseFilterBuilder.FromSettings(App.Data, App.Settings);

            if (App.Data.Config.ServiceProviderID != 56)
            {
                builder.PropertyFilterID = 0;
            }

            builder.IncludeNonCurrent = true;

            return builder.Build();
        }
    }
}
