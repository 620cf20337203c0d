// Talroto replacement, written from the app's calls to the maker's library: a value made when first read and kept.
using System;

namespace Talroto.Caching
{
	/// <summary>
	/// A value that is made when first read and kept until invalidated.
	/// </summary>
	public interface ICache<T>
	{
		/// <summary>
		/// The kept value, made first if there is none.
		/// </summary>
		T Value { get; }

		/// <summary>
		/// Drops the kept value, so the next read makes a new one.
		/// </summary>
		void Invalidate();
	}

	/// <summary>
	/// Creates caches.
	/// </summary>
	public static class Cache
	{
		/// <summary>
		/// A cache whose value is made by the factory.
		/// </summary>
		public static ICache<T> Create<T>(Func<T> factory)
		{
			return new LazyCache<T>(factory ?? throw new ArgumentNullException(nameof(factory)));
		}

		sealed class LazyCache<T> : ICache<T>
		{
			readonly object SyncRoot = new object();
			readonly Func<T> Factory;
			bool HasValue;
			T Kept;

			public LazyCache(Func<T> factory)
			{
				Factory = factory;
			}

			public T Value
			{
				get
				{
					lock (SyncRoot)
					{
						if (!HasValue)
						{
							Kept = Factory();
							HasValue = true;
						}
						return Kept;
					}
				}
			}

			public void Invalidate()
			{
				lock (SyncRoot)
				{
					HasValue = false;
					Kept = default(T);
				}
			}
		}
	}
}
