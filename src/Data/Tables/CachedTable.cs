/*
 * Keeps a keyed in-memory set of entities in step with one SQLite table on a shared connection.
 * Insert, Update and Delete write to the database first, under a lock on the connection, and
 * change the in-memory set only after that write succeeds. The nested SQLiteTableCache fills the
 * set once, either by replacing table and memory with supplied entities or by loading the existing
 * rows. IsCached then blocks further fills unless allowReset is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Talroto;
using AldeTro.Data.DataContext;
using AldeTro.Data.Tables;

namespace AldeTro.Data.Tables
{
    /// <summary>
    /// Works with a single SQLite database file to allow preloading and manual loading of records 
    /// into an in memory entities set.
    /// </summary>
    public class CachedTable<TEntity> : Talroto.Collections.Tables.KeyedTableBase<int, TEntity> where TEntity : new()
    {
        /// <summary>
        /// Shared SQLite connection, also used as the lock object, so that writes from this table
        /// are serialised on it.
        /// </summary>
        private readonly SQLiteConnection DB;
        public SQLiteTableCache Cache
        {
            get
            {
                this.ThrowIfDisposed();
                return this.__cache;
            }
        }
        private readonly SQLiteTableCache __cache;

        /// <summary>
        /// keySelector gives the keyed base collection each entity's int key.
        /// </summary>
        public CachedTable(SQLiteConnection db, Func<TEntity, int> keySelector)
            : base(keySelector)
        {
            this.DB = db;
            this.__cache = new SQLiteTableCache(this);
        }

        public override void Insert(TEntity entity)
        {
            this.ThrowIfDisposed();
            lock (this.DB)
                this.DB.Insert(entity);
            // Reached only when the database write did not throw, so memory never receives an
            // entity the table rejected.
            base.Insert(entity);
        }

        public override void Update(TEntity entity)
        {
            this.ThrowIfDisposed();
            lock (this.DB)
                this.DB.Update(entity);
            base.Update(entity);
        }

        public override void Delete(TEntity entity)
        {
            this.ThrowIfDisposed();
            lock (this.DB)
                this.DB.Delete(entity);
            base.Delete(entity);
        }

        /// <summary>
        /// Returns a query returning this collection's raw data.
        /// </summary>
        public TableQuery<TEntity> DbQuery()
        {
            this.ThrowIfDisposed();
            // Reads go straight to the database, bypassing both the lock and the in-memory set.
            return this.DB.Table<TEntity>().Deferred();
        }

        #region Child Classes

        /// <summary>
        /// Provides control over when the local database cache is populated and refreshed.
        /// </summary>
        public class SQLiteTableCache
        {
            private readonly CachedTable<TEntity> Table;

            public SQLiteTableCache(CachedTable<TEntity> table)
            {
                if (table == null)
                    throw new ArgumentNullException(nameof(table));

                this.Table = table;
            }

            public bool IsCached { get; private set; }


            /// <summary>
            /// Stores entities to both the in-memory and database collections.
            /// </summary>
            public void SetDatabaseAndMemory(IEnumerable<TEntity> entities, bool allowReset = false)
            {
                if (entities == null)
                    throw new ArgumentNullException("Entities");

                // Without allowReset, a fill is allowed only once and only into an empty set;
                // allowReset skips both checks so that a cached table can be replaced.
                if (!allowReset)
                {
                    if (this.IsCached)
                        throw new InvalidOperationException("Cannot set cache on a table which has already been cached.");

                    if (this.Table.Entities.Count != 0)
                        throw new InvalidOperationException("Cannot set cache on a table which has items in the underlying collection.");
                }


                // Materialised once, so the sequence is enumerated a single time and database and
                // memory get the same items; the database is written first, so a database failure
                // leaves memory unchanged.
                var asArray = entities.ToArray();
                this.SetDatabase(asArray, allowReset);
                this.SetMemory(asArray, allowReset);
            }

            /// <summary>
            /// Sets the local database cache.
            /// </summary>
            public void SetDatabase(IEnumerable<TEntity> entities, bool allowReset = false)
            {
                if (entities == null)
                    throw new ArgumentNullException("Entities");

                if (!allowReset)
                {
                    if (this.IsCached)
                        throw new InvalidOperationException("Cannot set database on a table which has already been cached.");

                    if (this.Table.Entities.Count != 0)
                        throw new InvalidOperationException("Cannot set database on a table which has items in the underlying collection.");
                }

                var tableMapping = this.Table.DB.GetMapping(typeof(TEntity));

                // Drops and recreates the table instead of deleting rows, so the schema follows
                // the current TEntity mapping. The DROP does nothing if the table does not exist.
                this.Table.DB.Execute("DROP TABLE IF EXISTS " + tableMapping.TableName + ";");
                this.Table.DB.CreateTable<TEntity>();
                // The second argument runs all inserts in one transaction; an empty sequence
                // leaves the table recreated and empty.
                this.Table.DB.InsertAll(entities, true);
            }

            /// <summary>
            /// Copies items into the in-memory database cache.
            /// </summary>
            public void SetMemory(IEnumerable<TEntity> entities, bool allowReset = false)
            {
                if (entities == null)
                    throw new ArgumentNullException("Entities");

                if (!allowReset)
                {
                    if (this.IsCached)
                        throw new InvalidOperationException("Cannot set cache on a table which has already been cached.");

                    if (this.Table.Entities.Count != 0)
                        throw new InvalidOperationException("Cannot set cache on a table which has items in the underlying collection.");
                }

                // The clear only matters with allowReset, because otherwise the set was just
                // checked to be empty.
                this.Table.Entities.Clear();

                foreach (var entity in entities)
                    this.Table.Entities.Add(entity);


                // Set even for an empty sequence, so an empty result still counts as cached.
                this.IsCached = true;
            }


            public void FillMemoryFromDatabase()
            {
                if (this.IsCached)
                    throw new InvalidOperationException("Cannot load cache from database on a table which has already been cached.");

                if (this.Table.Entities.Count != 0)
                    throw new InvalidOperationException("Cannot load cache from database on a table which has items in the underlying collection.");

                // Rows are read into an array before being added. This method has no allowReset,
                // so it loads only into an uncached, empty table.
                foreach (var entity in this.Table.DbQuery().ToArray())
                    this.Table.Entities.Add(entity);


                this.IsCached = true;
            }


            static void ThrowIfSyncEnabled()
            {
                if (App.Data.SyncEnabled)
                    throw new InvalidOperationException("Unable to reset table contents: sync enabled.");
            }
        }

        #endregion
    }
}
