// Talroto replacement, written from the app's calls to the maker's library: the in-memory table of one entity per key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talroto.Collections.Generic;

namespace Talroto.Collections.Tables
{
	/// <summary>
	/// An in-memory table of entities, one per key, kept in the order they were added. Every member
	/// is safe to call from several threads at once; enumeration runs over a snapshot, so a reader
	/// never sees a change half made.
	/// </summary>
	public abstract class KeyedTableBase<TKey, TEntity> : ITable<TEntity>, IDisposable
	{
		readonly object SyncRoot = new object();
		readonly Func<TEntity, TKey> KeySelector;
		readonly KeyedCollection<TKey, TEntity> Store;
		TEntity[] Snapshot;
		bool Disposed;

		/// <summary>
		/// Initialises a new, empty table whose entities are keyed by the given selector.
		/// </summary>
		protected KeyedTableBase(Func<TEntity, TKey> keySelector)
		{
			KeySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
			Store = new KeyedCollection<TKey, TEntity>(Enumerable.Empty<TEntity>(), keySelector);
			Entities = new EntityCollection(this);
		}

		/// <summary>
		/// The in-memory entities, for filling and clearing the table without the write-through of
		/// <see cref="Insert"/>. Safe to use from several threads.
		/// </summary>
		protected ICollection<TEntity> Entities { get; }

		/// <summary>
		/// The number of entities.
		/// </summary>
		public int Count
		{
			get
			{
				lock (SyncRoot)
					return Store.Count;
			}
		}

		/// <summary>
		/// Throws <see cref="ObjectDisposedException"/> once the table is disposed.
		/// </summary>
		protected void ThrowIfDisposed()
		{
			if (Disposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		/// <summary>
		/// Adds the entity.
		/// </summary>
		/// <exception cref="ArgumentException">An entity with the same key is already held.</exception>
		public virtual void Insert(TEntity entity)
		{
			Change(() => Store.Add(entity));
		}

		/// <summary>
		/// Puts the entity in place of the held entity with the same key.
		/// </summary>
		/// <exception cref="KeyNotFoundException">No entity with that key is held.</exception>
		public virtual void Update(TEntity entity)
		{
			Change(() =>
			{
				if (!Store.TryGetItem(KeySelector(entity), out _))
					throw new KeyNotFoundException("No entity with key " + KeySelector(entity) + " in the table.");

				Store.Set(entity);
			});
		}

		/// <summary>
		/// Removes the entity with the same key as the given one, if any.
		/// </summary>
		public virtual void Delete(TEntity entity)
		{
			Change(() => Store.RemoveKey(KeySelector(entity)));
		}

		/// <summary>
		/// The entity with the given key, or the default when there is none.
		/// </summary>
		public TEntity Find(TKey key)
		{
			TryFind(key, out var entity);
			return entity;
		}

		/// <summary>
		/// Gets the entity with the given key.
		/// </summary>
		public bool TryFind(TKey key, out TEntity entity)
		{
			lock (SyncRoot)
				return Store.TryGetItem(key, out entity);
		}

		/// <summary>
		/// The key of the given entity.
		/// </summary>
		public TKey GetKey(TEntity entity)
		{
			return KeySelector(entity);
		}

		/// <summary>
		/// Enumerates a snapshot of the entities, taken when enumeration starts.
		/// </summary>
		public IEnumerator<TEntity> GetEnumerator()
		{
			TEntity[] snapshot;
			lock (SyncRoot)
				snapshot = Snapshot ?? (Snapshot = Store.ToArray());

			return ((IEnumerable<TEntity>)snapshot).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Marks the table disposed; see <see cref="ThrowIfDisposed"/>.
		/// </summary>
		public void Dispose()
		{
			Disposed = true;
		}

		void Change(Action change)
		{
			lock (SyncRoot)
			{
				change();
				Snapshot = null;
			}
		}

		/// <summary>
		/// <see cref="Entities"/>: the store seen as a collection, under the table's lock.
		/// </summary>
		sealed class EntityCollection : ICollection<TEntity>
		{
			readonly KeyedTableBase<TKey, TEntity> Table;

			public EntityCollection(KeyedTableBase<TKey, TEntity> table)
			{
				Table = table;
			}

			public int Count => Table.Count;

			public bool IsReadOnly => false;

			public void Add(TEntity item) => Table.Change(() => Table.Store.Add(item));

			public void Clear() => Table.Change(Table.Store.Clear);

			public bool Remove(TEntity item)
			{
				var removed = false;
				Table.Change(() => removed = Table.Store.Remove(item));
				return removed;
			}

			public bool Contains(TEntity item)
			{
				lock (Table.SyncRoot)
					return Table.Store.Contains(item);
			}

			public void CopyTo(TEntity[] array, int arrayIndex)
			{
				lock (Table.SyncRoot)
					Table.Store.CopyTo(array, arrayIndex);
			}

			public IEnumerator<TEntity> GetEnumerator() => Table.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}
	}
}
