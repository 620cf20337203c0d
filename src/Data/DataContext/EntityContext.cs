/*
 * Base for the app's SQLite stores. It opens one connection per database file and lets subclasses
 * register typed tables while they are being constructed. Raw queries are guarded by a lock on
 * that connection. TransactionScope takes the same lock and opens a transaction, so a thread
 * holding a scope works alone on the connection until the scope is disposed, and its changes are
 * committed only if Complete was called first. Dispose releases the registered tables before the
 * connection.
 */
using AldeTro.Data.Tables;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace AldeTro.Data.DataContext
{
    public abstract class EntityContext : IDisposable
    {
        protected EntityContext(string databaseFilePath)
        {
            if (string.IsNullOrEmpty(databaseFilePath))
            {
                throw new ArgumentException("DatabaseFilePath cannot be null or empty.");
            }

            string dir = Path.GetDirectoryName(databaseFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The second argument makes sqlite-net store DateTime values as ticks.
            DB = new SQLiteConnection(databaseFilePath, true);
        }

        private readonly List<IDisposable> CachedTables = new List<IDisposable>();

        protected CachedTable<TEntity> CachedRepo<TEntity>(Func<TEntity, int> keySelector) where TEntity : new()
        {
            // Creates the table for the type if it is not there yet, before the wrapper uses it;
            // the wrapper is recorded so that Dispose can release it.
            DB.CreateTable<TEntity>();
            var retVal = new CachedTable<TEntity>(DB, keySelector);
            CachedTables.Add(retVal);
            return retVal;
        }

        private readonly List<IDisposable> UncachedTables = new List<IDisposable>();

        protected UncachedTable<TEntity> UncachedRepo<TEntity>() where TEntity : new()
        {
            DB.CreateTable<TEntity>();
            var retVal = new UncachedTable<TEntity>(DB);
            UncachedTables.Add(retVal);
            return retVal;
        }

        private readonly SQLiteConnection DB;
        private bool Disposed;

        #region Query&Execute

        public virtual IEnumerable<T> Query<T>(string query, params object[] args) where T : new()
        {
            ThrowIfDisposed();
            lock (DB)
            {
                // sqlite-net returns a filled list here, so every row is read while the lock is
                // still held.
                return DB.Query<T>(query, args);
            }
        }

        public virtual void Execute(string query, params object[] args)
        {
            ThrowIfDisposed();
            lock (DB)
            {
                DB.Execute(query, args);
            }
        }

        #endregion

        protected void ThrowIfDisposed()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Guarded by the Disposed flag, so a second call does nothing. After the first call,
        /// ThrowIfDisposed throws ObjectDisposedException.
        /// </summary>
        public virtual void Dispose()
        {
            if (!Disposed)
            {
                foreach (var d in CachedTables.Concat(UncachedTables))
                {
                    d.Dispose();
                }

                DB.Dispose();
                Disposed = true;
            }
        }

        public TransactionScope CreateTransactionScope()
        {
            return new TransactionScope(DB);
        }
    }

    public class TransactionScope : IDisposable
    {
        public TransactionScope(SQLiteConnection db)
        {
            DB = db;
            // Holding the connection's monitor blocks Query and Execute on other threads. The
            // monitor is reentrant, so the owning thread can still call them inside the scope, and
            // Dispose must run on that same thread.
            Monitor.Enter(DB, ref LockTaken);
            DB.BeginTransaction();
        }

        private readonly SQLiteConnection DB;

        private bool Completed;

        private bool LockTaken;

        /// <summary>
        /// Commits at once, so Dispose then skips the rollback and only releases the lock; if
        /// Complete is never called, Dispose rolls everything back.
        /// </summary>
        public void Complete()
        {
            DB.Commit();
            Completed = true;
        }

        public void Dispose()
        {
            if (!Completed)
            {
                DB.Rollback();
            }

            if (LockTaken)
            {
                Monitor.Exit(DB);
            }
        }
    }
}
