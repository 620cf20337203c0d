/*
 * Abstract base for entity list rows that holds a required entity with settable primary and
 * secondary text, plus a helper for building multi-line text.
 */
using System;
using System.Linq;

namespace AldeTro.UI
{
    /// <summary>
    /// Provides a common interface for items in an entity list.
    /// </summary>
    public abstract class ListItemTemplate<TEntity>
    {
        public TEntity Entity { get; }

        public string PrimaryText { get; set; }

        public string SecondaryText { get; set; }

        /// <summary>
        /// A null entity throws ArgumentNullException, so Entity is never null on any list item.
        /// </summary>
        public ListItemTemplate(TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            this.Entity = entity;
        }

        /// <summary>
        /// Drops null and empty strings before joining with newlines, so ("a", "", null, "b") gives
        /// "a" and "b" on two lines with no blank line between them.
        /// </summary>
        protected string JoinNonEmpty(params string[] strings)
        {
            var filteredStrings = strings
                .Where(s => !String.IsNullOrEmpty(s))
                .ToArray();

            return String.Join(Environment.NewLine, filteredStrings);
        }
    }
}
