/*
 * Describes one sort option: a title, a comparer over list items and a selector for each item's
 * header letter.
 */
using System.Collections.Generic;

namespace AldeTro.UI.ViewBy
{
    public class OrderBy<TEntity, TScrollListItem>
        where TScrollListItem : ListItemTemplate<TEntity>
    {
        public string Title { get; set; }

        public IComparer<TScrollListItem> Comparer { get; set; }

        public System.Func<TScrollListItem, string> FirstLetterSelector { get; set; }
    }
}
