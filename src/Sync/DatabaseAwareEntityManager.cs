/*
 * Keeps an insert/update service and a local table in step. Each write goes to the service first,
 * and the entity the service returns is then written to the table. The two Create overloads choose
 * how Update finds the table's copy of an entity: a cached table is searched by the entity's key,
 * and an uncached table just uses the returned entity. The async variants run the synchronous work
 * on the thread pool. Sync exposes a pending-change count only when the service supports sync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talroto.Collections.Tables;
using AldeTro.Data.Tables;

namespace AldeTro.Sync
{
	public static class DatabaseAwareEntityManager
	{
		public static DatabaseAwareEntityManager<TEntity> Create<TEntity>(IInsertUpdateService<TEntity> insertUpdateService, CachedTable<TEntity> table) where TEntity : class, new()
		{
			// The lookup fetches the cached instance stored under the entity's key, so Update can
			// copy the new values onto that instance.
			return new DatabaseAwareEntityManager<TEntity>(insertUpdateService, table, entity => table.Find(table.GetKey(entity)));
		}

		public static DatabaseAwareEntityManager<TEntity> Create<TEntity>(IInsertUpdateService<TEntity> insertUpdateService, UncachedTable<TEntity> table) where TEntity : class, new()
		{
			return new DatabaseAwareEntityManager<TEntity>(insertUpdateService, table, entity => entity);
		}
	}

	public class DatabaseAwareEntityManager<TEntity> where TEntity : class, new()
	{
		protected IInsertUpdateService<TEntity> InsertUpdateService { get; }

		protected ITable<TEntity> Table { get; }

		protected Func<TEntity, TEntity> FindMethod { get; }

		public SyncOperation Sync { get; }

		/// <summary>
		/// All three arguments are required. Sync is null when the service does not implement
		/// ISyncInsertUpdateService, so callers must check it before use.
		/// </summary>
		public DatabaseAwareEntityManager(IInsertUpdateService<TEntity> insertUpdateService, ITable<TEntity> table, Func<TEntity, TEntity> findMethod)
		{
			if (insertUpdateService == null)
			{
				throw new ArgumentNullException(nameof(insertUpdateService));
			}

			if (table == null)
			{
				throw new ArgumentNullException(nameof(table));
			}

			if (findMethod == null)
			{
				throw new ArgumentNullException(nameof(findMethod));
			}

			InsertUpdateService = insertUpdateService;
			Table = table;
			FindMethod = findMethod;

			Sync = SyncOperation.TryWrap(InsertUpdateService);
		}

		public TEntity Insert(TEntity pp)
		{
			pp = InsertUpdateService.Insert(pp);
			Table.Insert(pp);

			return pp;
		}

		public void InsertAll(IEnumerable<TEntity> pps)
		{
			foreach (TEntity serviceEntity in InsertUpdateService.InsertAll(pps))
			{
				Table.Insert(serviceEntity);
			}
		}

		/// <summary>
		/// The service's result, not the argument, is what gets located and stored. If the table
		/// entity found is a different object, the service's values are copied onto it, and that
		/// table entity is what is updated and returned.
		/// </summary>
		public TEntity Update(TEntity pp)
		{
			pp = InsertUpdateService.Update(pp);
			TEntity tableEntity = FindMethod(pp);

			// A null from the lookup is turned into an InvalidOperationException before anything
			// is written to the table.
			if (tableEntity == null)
			{
				throw new InvalidOperationException("Unable to find entity in the database.");
			}

			if (tableEntity != pp)
			{
				// Copy the properties from the entity we've received to our database-bound entity
				Talroto.TypeMapping.Map(pp, tableEntity);
			}

			Table.Update(tableEntity);
			return tableEntity;
		}

		/// <summary>
		/// updateAction runs on the result of Clone. The caller's entity receives values only
		/// through the final Map, which is skipped if Update throws.
		/// </summary>
		public void Update(TEntity entity, Action<TEntity> updateAction)
		{
			TEntity updatedEntity = Talroto.TypeMapping.Clone(entity);
			updateAction(updatedEntity);

			Talroto.TypeMapping.Map(Update(updatedEntity), entity);
		}

		public virtual Task<TEntity> InsertAsync(TEntity entity)
		{
			return Task.Run(() => Insert(entity));
		}

		public virtual Task InsertAllAsync(IEnumerable<TEntity> entities)
		{
			// Convert eagerly to prevent this being executed for every single IEnumerable<TEntity> method call
			// if entities is an IEnumerable<TEntity>
			if (!(entities is ICollection<TEntity>) && !(entities is IReadOnlyCollection<TEntity>))
			{
				// Collections are passed on unchanged; only other sequences are enumerated here,
				// on the calling thread, before the work moves to the pool.
				entities = new List<TEntity>(entities);
			}

			return Task.Run(() => InsertAll(entities));
		}

		public virtual Task<TEntity> UpdateAsync(TEntity entity)
		{
			return Task.Run(() => Update(entity));
		}

		public async Task UpdateAsync(TEntity entity, Action<TEntity> updateAction)
		{
			TEntity updatedEntity = Talroto.TypeMapping.Clone(entity);
			updateAction(updatedEntity);

			TEntity updateResult = await UpdateAsync(updatedEntity).ConfigureAwait(false);
			Talroto.TypeMapping.Map(updateResult, entity);
		}

		public sealed class SyncOperation
		{
			private readonly ISyncInsertUpdateService<TEntity> SyncService;

			/// <summary>
			/// Returns null, rather than throwing, when the service has no sync support.
			/// </summary>
			public static SyncOperation TryWrap(IInsertUpdateService<TEntity> insertUpdateService)
			{
				return insertUpdateService is ISyncInsertUpdateService<TEntity> syncInsertUpdateService
				       	? new SyncOperation(syncInsertUpdateService)
				       	: null;
			}

			private SyncOperation(ISyncInsertUpdateService<TEntity> syncService)
			{
				SyncService = syncService;				
			}

			public int GetPendingChangeCount()
			{
				return SyncService.GetPendingChangeCount();
			}
		}
	}
}
