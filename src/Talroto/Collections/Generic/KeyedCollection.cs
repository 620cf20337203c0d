// Talroto replacement, written from the app's calls to the maker's library: a collection of one item per key.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talroto.Collections.Generic
{
	/// <summary>
	/// A collection that holds at most one item per key and keeps its items in the order they were
	/// added.
	/// </summary>
	public class KeyedCollection<TKey, TItem> : ICollection<TItem>
	{
		readonly Func<TItem, TKey> KeySelector;
		readonly List<TItem> Items = new List<TItem>();
		readonly Dictionary<TKey, TItem> ItemsByKey = new Dictionary<TKey, TItem>();

		/// <summary>
		/// Initialises a new instance holding the given items.
		/// </summary>
		/// <exception cref="ArgumentException">Two items have the same key.</exception>
		public KeyedCollection(IEnumerable<TItem> items, Func<TItem, TKey> keySelector)
		{
			KeySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));

			foreach (var item in items)
				Add(item);
		}

		/// <summary>
		/// The number of items.
		/// </summary>
		public int Count => Items.Count;

		/// <summary>
		/// Always false.
		/// </summary>
		public bool IsReadOnly => false;

		/// <summary>
		/// Gets the item with the given key.
		/// </summary>
		public bool TryGetItem(TKey key, out TItem item)
		{
			return ItemsByKey.TryGetValue(key, out item);
		}

		/// <summary>
		/// Adds the item at the end.
		/// </summary>
		/// <exception cref="ArgumentException">An item with the same key is already held.</exception>
		public void Add(TItem item)
		{
			ItemsByKey.Add(KeySelector(item), item);
			Items.Add(item);
		}

		/// <summary>
		/// Puts the item in place of the held item with the same key, keeping its position; adds
		/// it at the end when there is none.
		/// </summary>
		internal void Set(TItem item)
		{
			var key = KeySelector(item);
			if (ItemsByKey.TryGetValue(key, out var old))
				Items[Items.IndexOf(old)] = item;
			else
				Items.Add(item);

			ItemsByKey[key] = item;
		}

		/// <summary>
		/// Removes the item with the given key.
		/// </summary>
		internal bool RemoveKey(TKey key)
		{
			if (!ItemsByKey.TryGetValue(key, out var old))
				return false;

			ItemsByKey.Remove(key);
			Items.RemoveAt(Items.IndexOf(old));
			return true;
		}

		/// <summary>
		/// Removes the item when it is the one held under its key.
		/// </summary>
		public bool Remove(TItem item)
		{
			return Contains(item) && RemoveKey(KeySelector(item));
		}

		/// <summary>
		/// True when the item is the one held under its key.
		/// </summary>
		public bool Contains(TItem item)
		{
			return ItemsByKey.TryGetValue(KeySelector(item), out var held) && EqualityComparer<TItem>.Default.Equals(held, item);
		}

		/// <summary>
		/// Removes every item.
		/// </summary>
		public void Clear()
		{
			Items.Clear();
			ItemsByKey.Clear();
		}

		/// <summary>
		/// Copies the items, in order, into the array.
		/// </summary>
		public void CopyTo(TItem[] array, int arrayIndex)
		{
			Items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Enumerates the items in the order they were added.
		/// </summary>
		public IEnumerator<TItem> GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
