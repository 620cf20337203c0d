/*
 * A table view that queries the SQLite connection on every call and keeps no in-memory copy.
 * Writes go straight to the database under a lock on the shared connection, then raise Inserted,
 * Updated or Deleted for each entity outside the lock. Reads build a query over the whole table
 * and run it under the same lock. Dispose only sets a flag: afterwards the write members,
 * enumeration and anything reaching DbQuery throw ObjectDisposedException, while Find still
 * queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Talroto.Linq.Expressions;
using Talroto.Collections.Tables;
using SQLite;

namespace AldeTro.Data.Tables
{
	public class UncachedTable
		<TEntity>
		: ITable<TEntity>
		, IReadOnlyCollection<TEntity>
		, IDisposable
		where TEntity : new()
	{
		private readonly SQLiteConnection DB;

		private bool Disposed;

		int IReadOnlyCollection<TEntity>.Count
		{
			get
			{
				// Counts rows in the database on each access, so the value reflects the table at
				// that moment.
				ThrowIfDisposed();
				return Count();
			}
		}

		public event Action<TEntity> Inserted;
		public event Action<TEntity> Updated;
		public event Action<TEntity> Deleted;

		public UncachedTable(SQLiteConnection db)
		{
			// Rejects a null connection at construction, since every member locks on it and
			// queries it.
			if (db == null)
				throw new NullReferenceException("DB");
			DB = db;
		}

		#region IWriteableCollection

		public void Insert(TEntity entity)
		{
			ThrowIfDisposed();
			// Locks on the connection object itself, serialising with any other code that locks
			// the same connection. The event is raised after the lock is released.
			lock (DB)
				DB.Insert(entity);
			if (Inserted != null)
				Inserted(entity);
		}

		public void InsertAll(IEnumerable<TEntity> entities)
		{
			ThrowIfDisposed();
			// Materialised once so the input is enumerated a single time and the same instances
			// are both inserted and passed to Inserted.
			TEntity[] array = entities.ToArray();
			lock (DB)
				DB.InsertAll(array);
			if (Inserted != null)
				foreach (TEntity entity in array)
					Inserted(entity);
		}

		public void Update(TEntity entity)
		{
			ThrowIfDisposed();
			lock (DB)
				DB.Update(entity);
			if (Updated != null)
				Updated(entity);
		}

		public void Delete(TEntity entity)
		{
			ThrowIfDisposed();
			lock (DB)
				DB.Delete(entity);
			if (Deleted != null)
				Deleted(entity);
		}

		public void DeleteAll(IEnumerable<TEntity> entities)
		{
			ThrowIfDisposed();
			// Copied first so the input is enumerated once. Rows are deleted one by one under a
			// single lock, and events fire only after all deletes, rechecking Deleted for each
			// item.
			List<TEntity> list = new List<TEntity>(entities);
			lock (DB)
				foreach (TEntity entity in list)
					DB.Delete(entity);
			if (Deleted != null)
				foreach (TEntity entity in list)
					if (Deleted != null)
						Deleted(entity);
		}

		#endregion

		#region IEnumerable

		// Source: http://msdn.microsoft.com/en-us/library/9eekhta0.aspx
		// IReadOnlyCollection, IEnumerable, IDisposable
		// Dispose: http://msdn.microsoft.com/en-us/library/system.idisposable.aspx
		// http://msdn.microsoft.com/en-us/library/fs2xkftw.aspx
		public List<TEntity>.Enumerator GetEnumerator()
		{
			ThrowIfDisposed();
			// Returns a snapshot: the whole table is read into a list under the lock, so changes
			// made during enumeration are not seen.
			lock (DB)
				return DbQuery().ToList().GetEnumerator();
		}

		// IEnumerable
		IEnumerator<TEntity> IEnumerable<TEntity>.GetEnumerator()
		{
			return GetEnumerator();
		}

		// IEnumerable
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public TableQuery<TEntity> DbQuery()
		{
			ThrowIfDisposed();
			// Each call starts a new query over the whole table, which the calling methods execute
			// while holding the lock.
			return DB.Table<TEntity>().Deferred();
		}

		#endregion

		#region IQueryable

		public IEnumerable<TEntity> Where(Expression<Func<TEntity, bool>> predicate)
		{
			lock (DB)
				return DbQuery().Where(predicate).ToList();
		}

		public bool Any()
		{
			// Counts every row rather than stopping at the first; an empty table gives false.
			lock (DB)
				return Count() > 0;
		}

		public bool Any(Expression<Func<TEntity, bool>> predicate)
		{
			lock (DB)
				return DbQuery().Where(predicate).Any();
		}

		public bool All(Expression<Func<TEntity, bool>> predicate)
		{
			// All is true when no row matches the negated predicate. An empty table therefore
			// gives true, and one failing row gives false.
			Expression<Func<TEntity, bool>> inverse = predicate.Not();
			lock (DB)
				return !DbQuery().Where(inverse).Any();
		}

		// http://msdn.microsoft.com/en-us/library/db1adb3c.aspx
		public int Count()
		{
			lock (DB)
				return DbQuery().Count();
		}

		public int Count(Expression<Func<TEntity, bool>> predicate)
		{
			lock (DB)
				return DbQuery().Where(predicate).Count();
		}

		// http://msdn.microsoft.com/en-us/library/faqts9cc.aspx
		public TEntity Find(object pkValue)
		{
			lock (DB)
				return DB.Find<TEntity>(pkValue);
		}

		public TEntity First()
		{
			lock (DB)
				return DbQuery().First();
		}

		public TEntity First(Expression<Func<TEntity, bool>> predicate)
		{
			lock (DB)
				return DbQuery().Where(predicate).First();
		}

		public TEntity FirstOrDefault()
		{
			lock (DB)
				return DbQuery().FirstOrDefault();
		}

		public TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate)
		{
			lock (DB)
				return DbQuery().Where(predicate).FirstOrDefault();
		}

		#endregion

		#region Dispose

		private void ThrowIfDisposed()
		{
			if (Disposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		public void Dispose()
		{
			Disposed = true;
		}

		#endregion
	}
}
