// Talroto replacement, written from the app's calls to the maker's library: the in-memory table backed by a list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talroto.Collections.Tables
{
	/// <summary>
	/// An in-memory table backed by a list. Safe to use from several threads; enumeration runs
	/// over a snapshot.
	/// </summary>
	public class ListTable<T> : ITable<T>
	{
		readonly List<T> Items = new List<T>();

		/// <summary>
		/// The number of entities.
		/// </summary>
		public int Count
		{
			get
			{
				lock (Items)
					return Items.Count;
			}
		}

		/// <summary>
		/// Adds the entity at the end.
		/// </summary>
		public void Insert(T entity)
		{
			lock (Items)
				Items.Add(entity);
		}

		/// <summary>
		/// Puts the entity in place of the stored one that equals it.
		/// </summary>
		/// <exception cref="InvalidOperationException">No stored entity equals it.</exception>
		public void Update(T entity)
		{
			lock (Items)
			{
				var index = Items.IndexOf(entity);
				if (index < 0)
					throw new InvalidOperationException("The entity is not in the table.");

				Items[index] = entity;
			}
		}

		/// <summary>
		/// Enumerates a snapshot of the entities, taken when enumeration starts.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			lock (Items)
				return ((IEnumerable<T>)Items.ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
