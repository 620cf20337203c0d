/*
 * Base for named options that either group horse-procedure pairs into string-keyed groups or
 * supply a string key for sorting them.
 */
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.Models.Procedures.Trackwork
{
    abstract class GroupingOrSortOption
    {
        public abstract IEnumerable<IGrouping<string,HorseAndProcedure>> Group(IEnumerable<HorseAndProcedure> items);
        public abstract string SortKeySelector(HorseAndProcedure item);
        public string Title { get; }
        public GroupingOrSortOption(string title) { Title = title; }
    }
}
