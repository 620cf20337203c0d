/*
 * Defines the common base for every horse list view. Subclasses supply an alias, a title, sort
 * options and how one horse becomes a list row, while this class holds the data context and the
 * shared horse filter. The filter is built from app data and settings: the property restriction is
 * cleared unless the service provider ID is 56, and non-current horses are included when sales are
 * supported. TestEntity builds that filter on first use and caches it until ResetHorseFilter
 * rebuilds it. The default GetAllScrollListItems builds a fresh filter on each call and streams
 * rows lazily, dropping any horse whose row factory returns null.
 */
using System;
using System.Collections.Generic;
using AldeTro.UI.HorseList.ViewBys;
using AldeTro.UI.ViewBy;
using Talroto.Collections.Generic;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace AldeTro.UI.HorseList
{
    using Models.Filters.Horses;
    using ViewBys;

    public abstract class HorseViewBy : IViewBy<Horse, HorseOrderBy, HorseListItemTemplate>
    {
        public abstract string Alias { get; }

        public abstract string Title { get; }

        public abstract HorseListItemTemplate CreateScrollListItem(Horse horse);

        protected AldeTro.Data.DataContext.TalrotoSqlEntityContext Context { get; }

        protected HorseViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
        {
            // A null context is rejected here, so subclasses can use Context without checking it.
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public virtual HorseOrderBy[] OrderByOptions => new[] 
            { 
                HorseOrderBy.Name 
            };

        /// <summary>
        /// The property ID from settings counts only when the service provider ID is 56; otherwise
        /// this returns 0, which the subclass titles treat as "no selected property".
        /// </summary>
        public int PropertyID
        {
            get
            {
                if (App.Data.Config.ServiceProviderID == 56)
                {
                    return App.Settings.PropertyID;
                }

                return 0;
            }
        }

        /// <summary>
        /// Stays null until the first TestEntity call, then is reused for every horse until
        /// ResetHorseFilter replaces it.
        /// </summary>
        private Talroto.Linq.ICollectionFilter<Horse> HorseFilter;

        private static Talroto.Linq.ICollectionFilter<Horse> BuildFilter()
        {
            var builder = HorseFilterBuilder.FromSettings(
                App.Data,
                App.Settings);

            if (App.Data.Config.ServiceProviderID != 56)
            {
                builder.PropertyID = 0;
            }

            if (App.Data.Config.SalesSupported())
            {
                builder.IncludeNonCurrent = true;
            }

            return builder.Build();
        }

        public virtual bool TestEntity(Horse horse)
        {
            if (HorseFilter == null)
            {
                HorseFilter = BuildFilter();
            }

            // Runs the filter over a one-element array; if anything is yielded, the horse passed.
            foreach (var _ in HorseFilter.Filter(new[] { horse }))
            {
                return true;
            }

            return false;
        }

        public virtual IEnumerable<HorseListItemTemplate> GetAllScrollListItems(
            System.Threading.CancellationToken ct,
            IProgress<int> progress)
        {
            var horseFilter = BuildFilter();

            // Nothing here runs until the caller enumerates. Cancellation is checked once for each
            // horse that passes the filter.
            foreach (var horse in horseFilter.Filter(App.Data.TalrotoSql.Horses))
            {
                ct.ThrowIfCancellationRequested();

                var item = CreateScrollListItem(horse);

                if (item != null)
                {
                    yield return item;
                }

            }
        }

        public void ResetHorseFilter()
        {
            HorseFilter = BuildFilter();
        }
    }
}
