/*
 * Offers a fixed set of age filters for horses and can find one by its title. Each filter pairs a
 * display title with a test on the horse's numeric age. Filtering first drops horses whose DOB is
 * DateTime.MinValue, so a horse with no recorded birth date never passes any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talroto;
using Talroto.Linq;

namespace AldeTro.Models.Filters.Horses
{
    public sealed class AgeFilter : ICollectionFilter<Horse>
    {
        private readonly Func<int, bool> AgePredicate;

        /// <summary>
        /// Yields the nine instances in a fixed order, and Resolve searches them in that order.
        /// </summary>
        public static IEnumerable<AgeFilter> All
        {
            get
            {
                yield return Age0;
                yield return Age1;
                yield return Age2;
                yield return Age3;
                yield return Age3AndOver;
                yield return Age4;
                yield return Age4AndOver;
                yield return Age5;
                yield return Age5AndOver;
            }
        }

        public static AgeFilter Age0 { get; } = new AgeFilter("0 y/o", age => age == 0);
        public static AgeFilter Age1 { get; } = new AgeFilter("1 y/o", age => age == 1);
        public static AgeFilter Age2 { get; } = new AgeFilter("2 y/o", age => age == 2);
        public static AgeFilter Age3 { get; } = new AgeFilter("3 y/o", age => age == 3);
        public static AgeFilter Age4 { get; } = new AgeFilter("4 y/o", age => age == 4);
        public static AgeFilter Age5 { get; } = new AgeFilter("5 y/o", age => age == 5);
        /// <summary>
        /// The "and over" filters overlap the exact ones, so a horse aged 4 passes Age4,
        /// Age3AndOver and Age4AndOver.
        /// </summary>
        public static AgeFilter Age3AndOver { get; } = new AgeFilter("3 y/o and over", age => age >= 3);
        public static AgeFilter Age4AndOver { get; } = new AgeFilter("4 y/o and over", age => age >= 4);
        public static AgeFilter Age5AndOver { get; } = new AgeFilter("5 y/o and over", age => age >= 5);

        /// <summary>
        /// The title match ignores case, and an unknown title returns null.
        /// </summary>
        public static AgeFilter Resolve(string title) => All.FirstOrDefault(f => f.Title.Equals(title, StringComparison.OrdinalIgnoreCase));

        public string Title { get; }

        /// <summary>
        /// The constructor is private, so the nine static instances are the only ones that exist.
        /// </summary>
        AgeFilter(string title, Func<int, bool> agePredicate)
        {
            Title = title;
            AgePredicate = agePredicate;
        }

        public IEnumerable<Horse> Filter(IEnumerable<Horse> collection)
        {
            return collection.Where(h => h.DOB != DateTime.MinValue && AgePredicate(h.GetAgeNumeric()));
        }
    }
}
