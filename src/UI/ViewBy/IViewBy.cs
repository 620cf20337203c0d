/*
 * Contract for a list view that has a title, offers its sort options and streams its list items
 * with cancellation and progress reporting.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AldeTro.UI.ViewBy
{
    public interface IViewBy<TEntity, TOrderBy, TScrollListItem>
        where TOrderBy : OrderBy<TEntity, TScrollListItem>
        where TScrollListItem : ListItemTemplate<TEntity>
    {
        string Title { get; }

        TOrderBy[] OrderByOptions { get; }

        IEnumerable<TScrollListItem> GetAllScrollListItems(CancellationToken cancellationToken, IProgress<int> progress);
    }

}
