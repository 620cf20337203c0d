// Talroto replacement, written from the app's calls to the maker's library: sequence operators that System.Linq lacks.
using System;
using System.Collections.Generic;

namespace Talroto.Linq
{
	/// <summary>
	/// Sequence operators that System.Linq lacks.
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Returns the element with the greatest key, the last of them when several share it, or
		/// the default for an empty sequence.
		/// </summary>
		public static T LastOrDefaultWithMax<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
		{
			var comparer = Comparer<TKey>.Default;
			var result = default(T);
			var max = default(TKey);
			var any = false;

			foreach (var item in source)
			{
				var key = keySelector(item);
				if (!any || comparer.Compare(key, max) >= 0)
				{
					result = item;
					max = key;
					any = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first element for each distinct key, in order.
		/// </summary>
		public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
		{
			var seen = new HashSet<TKey>();
			foreach (var item in source)
			{
				if (seen.Add(keySelector(item)))
					yield return item;
			}
		}

		/// <summary>
		/// Returns the position of the first element equal to the value, or -1.
		/// </summary>
		public static int IndexOf<T>(this IEnumerable<T> source, T value)
		{
			var index = 0;
			foreach (var item in source)
			{
				if (EqualityComparer<T>.Default.Equals(item, value))
					return index;
				index++;
			}
			return -1;
		}
	}
}
