// Talroto replacement, written from the app's calls to the maker's library: collection filters and their combinations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talroto.Linq
{
	/// <summary>
	/// Picks the items of a collection that pass a test.
	/// </summary>
	public interface ICollectionFilter<T>
	{
		/// <summary>
		/// Returns the items of the collection that pass, in their order.
		/// </summary>
		IEnumerable<T> Filter(IEnumerable<T> collection);
	}

	/// <summary>
	/// Creates and combines collection filters.
	/// </summary>
	public static class CollectionFilter
	{
		/// <summary>
		/// A filter that an item passes only when it passes every one of the filters, applied in
		/// turn. With no filters every item passes.
		/// </summary>
		public static ICollectionFilter<T> MustSatisfyAll<T>(params ICollectionFilter<T>[] filters)
		{
			var stages = filters.ToArray();
			return Create<T>(collection => stages.Aggregate(collection, (items, filter) => filter.Filter(items)));
		}

		/// <summary>
		/// A filter that keeps the items for which the predicate is true.
		/// </summary>
		public static ICollectionFilter<T> FromPredicate<T>(Func<T, bool> predicate)
		{
			if (predicate == null)
				throw new ArgumentNullException(nameof(predicate));

			return Create<T>(collection => collection.Where(predicate));
		}

		/// <summary>
		/// A filter made from a function over the whole collection.
		/// </summary>
		public static ICollectionFilter<T> Create<T>(Func<IEnumerable<T>, IEnumerable<T>> filter)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			return new FunctionFilter<T>(filter);
		}

		/// <summary>
		/// A filter that applies the first filter, then the second to what the first kept.
		/// </summary>
		public static ICollectionFilter<T> And<T>(ICollectionFilter<T> first, ICollectionFilter<T> second)
		{
			return MustSatisfyAll(first, second);
		}

		/// <summary>
		/// Keeps the items whose projected value passes the filter, in the items' order. Items that
		/// share a projected value pass or fail together.
		/// </summary>
		public static IEnumerable<TItem> FilterByProjection<TItem, T>(this ICollectionFilter<T> filter, IEnumerable<TItem> items, Func<TItem, T> projection)
		{
			var projected = items.Select(item => new KeyValuePair<TItem, T>(item, projection(item))).ToList();
			var passed = new HashSet<T>(filter.Filter(projected.Select(p => p.Value).Distinct()));
			return projected.Where(p => passed.Contains(p.Value)).Select(p => p.Key);
		}

		sealed class FunctionFilter<T> : ICollectionFilter<T>
		{
			readonly Func<IEnumerable<T>, IEnumerable<T>> Function;

			public FunctionFilter(Func<IEnumerable<T>, IEnumerable<T>> function)
			{
				Function = function;
			}

			public IEnumerable<T> Filter(IEnumerable<T> collection)
			{
				return Function(collection);
			}
		}
	}
}
