using Talroto;

using System;

namespace AldeTro.Sync.Internal
{

    /// <summary>
    /// Provides a local-only insert/update service for TEntity entries and given by the 
    /// IdGenerator implementation.  Assumes no synchronisation is to take place at any point.
    /// </summary>
    /// <typeparam name="TEntity">Entity type being worked with (must be ISyncEntity)</typeparam>
    internal sealed class LocalOnlyInsertUpdateService<TEntity> : SyncEntityInsertUpdateServiceBase<TEntity> where TEntity : class, ISyncEntity, new()
    {

        /// <summary>
        /// Never null. The constructor rejects a null generator.
        /// </summary>
        private readonly IdGenerator<TEntity> IdGenerator;

        public LocalOnlyInsertUpdateService(IdGenerator<TEntity> idGenerator) : base(InsertUpdateServiceMode.LocalOnly)
        {
            if (idGenerator == null)
                throw new ArgumentNullException(nameof(idGenerator));

            IdGenerator = idGenerator;
        }

        /// <summary>
        /// Performs a local insert with the understanding that no synchronisation takes place.
        /// The primary key is given by idGenerator.
        /// </summary>
        /// <param name="entity">Entity being inserted</param>
        /// <returns>A populated entity object</returns>
        protected override TEntity DirectInsert(TEntity entity)
        {
            // No EntityGuid is set, so local-only records keep Guid.Empty.
            var insertEntity = TypeMapping.Clone(entity);
            insertEntity.PrimaryKey = IdGenerator.NextID();
            return insertEntity;
        }

        /// <summary>
        /// Performs a local update with the understanding that no synchronisation takes place.
        /// </summary>
        /// <param name="entity">Entity being updated</param>
        /// <returns>A populated entity object</returns>
        protected override TEntity DirectUpdate(TEntity entity)
        {
            // Only a clone is returned. Nothing is queued or sent.
            return TypeMapping.Clone(entity);
        }
    }
}
