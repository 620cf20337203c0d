using System;

using Talroto;
using Talroto.Mapping;
using Talroto.Collections.Tables;

namespace AldeTro.Sync.Internal
{
    /// <summary>
    /// An implementation of <see cref="ISyncInsertUpdateService{TEntity}"/> for enabling simple deferred-sync
    /// insert/update support for synchronisable data entities.  Provides a centralised logic flow for insert/update
    /// actions based on an ISyncEntity entity type.
    /// </summary>
    internal sealed class BasicSyncInsertUpdateService<TEntity, TMetadataEntry> : SyncEntityInsertUpdateServiceBase<TEntity>, ISyncInsertUpdateService<TEntity>
        where TEntity : class, ISyncEntity, new()
        where TMetadataEntry : class, ISyncEntity, new()
    {

        /// <summary>
        /// Shared with LocalOnly mode through the factory's separate generator instances. Each
        /// service gets its own instance and its own cached last ID.
        /// </summary>
        private readonly IdGenerator<TEntity> IdGenerator;
        private readonly ITable<TMetadataEntry> MetadataStore;

        /// <summary>
        /// Built once per closed generic type and shared by every service instance of that type.
        /// </summary>
        private static readonly IMapper<TEntity, TMetadataEntry> Mapper = Talroto.Mapping.Mapper.Create<TEntity, TMetadataEntry>(config =>
        {
            config.MappingMode = MappingMode.MapAllSourceProperties;
        });

        public BasicSyncInsertUpdateService(IdGenerator<TEntity> idGenerator, ITable<TMetadataEntry> metadataStore) : base(InsertUpdateServiceMode.Deferred)
        {
            IdGenerator = idGenerator;
            MetadataStore = metadataStore;
        }

        /// <summary>
        /// Completes the insert of a entity of type TEntity and records it for later synchronisation.
        /// </summary>
        /// <param name="entity">entity being inserted</param>
        protected sealed override TEntity DirectInsert(TEntity entity)
        {
            // Works on a clone so the caller's object stays untouched, as Insert in the base class
            // requires.
            var insertEntity = TypeMapping.Clone(entity);
            // The key and the guid must be set before the stub is written, so the queued entry
            // carries the final identity.
            insertEntity.PrimaryKey = IdGenerator.NextID();
            insertEntity.EntityGuid = Guid.NewGuid();
            WriteSyncMetadataEntry(insertEntity);
            return insertEntity;
        }

        /// <summary>
        /// Completes the update of a database entity of TEntity type and records it for later synchronisation.
        /// </summary>
        /// <param name="entity">entity being updated</param>
        protected sealed override TEntity DirectUpdate(TEntity entity)
        {
            // No new ID or guid is assigned. The update keeps the identity the entity already has.
            var updateEntity = TypeMapping.Clone(entity);
            WriteSyncMetadataEntry(updateEntity);
            return updateEntity;
        }

        /// <summary>
        /// Writes a metadata entry to the sync stubs table for later synchronisation.
        /// </summary>
        /// <param name="entity">Entity being updated or inserted</param>
        private void WriteSyncMetadataEntry(TEntity entity)
        {
            // Every call adds a new stub row. Updating the same entity twice queues two entries.
            var stubWriteEntry = Mapper.Map(entity, new TMetadataEntry());

            MetadataStore.Insert(stubWriteEntry);
        }

        /// <summary>
        /// Returns the count of outstanding changes pending synchronisation; 
        /// this is simply the number of entries in the metadata table.
        /// </summary>
        public int GetPendingChangeCount()
        {
            // Counts stub rows, so repeated edits to one entity each add to this number.
            return MetadataStore.Count;
        }
    }
}
