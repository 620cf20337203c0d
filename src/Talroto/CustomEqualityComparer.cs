// Talroto replacement, written from the app's calls to the maker's library: an equality comparer made from a function.
using System;
using System.Collections.Generic;

namespace Talroto
{
	/// <summary>
	/// An equality comparer made from a function. With no hash function every object hashes alike,
	/// so hash-based operations fall back to the function.
	/// </summary>
	public class CustomEqualityComparer<T> : IEqualityComparer<T>
	{
		readonly Func<T, T, bool> EqualsFunction;

		/// <summary>
		/// Initialises a new instance.
		/// </summary>
		public CustomEqualityComparer(Func<T, T, bool> equals)
		{
			EqualsFunction = equals ?? throw new ArgumentNullException(nameof(equals));
		}

		/// <summary>
		/// True when both are null, or the function says so.
		/// </summary>
		public bool Equals(T x, T y)
		{
			if (x == null || y == null)
				return x == null && y == null;

			return EqualsFunction(x, y);
		}

		/// <summary>
		/// The same for every object.
		/// </summary>
		public int GetHashCode(T obj)
		{
			return 0;
		}
	}
}
