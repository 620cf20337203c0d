using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.Sync.Internal
{

    /// <summary>
    /// A scheme for promoting reuse of insert/update logic using a centralised approach.
    /// 
    /// In this implementation, the final state of an object inserted/updated is required
    /// to be returned by sychronous methods.  The underlying mechanisms, such as whether the
    /// insert is actually immediately or deferred, depends on the service.
    /// </summary>
    /// <typeparam name="TEntity">Entity type being handled by the service</typeparam>
    internal abstract class InsertUpdateServiceBase<TEntity> : IInsertUpdateService<TEntity> where TEntity : class
    {

        /// <summary>
        /// The syncronisation mode of this service.
        /// </summary>
        public InsertUpdateServiceMode Mode { get; }

        /// <summary>
        /// Initialises the insert/update service with a fixed Sync mode.  The sync mode determines what
        /// happens with insert/update requests by the rest of the application (such as update of the database).
        /// </summary>
        /// <param name="mode"></param>
        protected InsertUpdateServiceBase(InsertUpdateServiceMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Validates the state of a given entity prior to insert.
        /// </summary>
        protected abstract void ValidateInsert(TEntity entity);

        /// <summary>
        /// Completes an insert of the given entity.  In 'deferred sync' mode, this is typically
        /// a local-only insert.  In 'immediate sync' mode, this may also be a web-api insert.
        /// </summary>
        /// <param name="entity">Entity being inserted</param>
        /// <returns>A supplemental copy of the object (fully populated)</returns>
        protected abstract TEntity DirectInsert(TEntity entity);

        /// <summary>
        /// Completes an insert of each of the given entities.  In general, this method is implemented
        /// using a loop over the given entities and calling DirectInsert on each.   However, for performance
        /// certain scenarios using a (web) api it may be implemented 'as one' - such as in an API client
        /// based implementation - it's however optional.
        /// </summary>
        /// <param name="entities">Entities being inserted</param>
        /// <returns>Supplemental copies of the objects (each fully populated)</returns>
        protected virtual IEnumerable<TEntity> DirectInsertAll(TEntity[] entities)
        {
            /// Called method throws if enumerator is null.
            /// Don't call ValidateInsert here, call it on insert not insert all because
            /// this method may be overridden.

            foreach (var entity in entities)
            {
                // Lazy. Nothing is inserted until the result is enumerated.
                yield return DirectInsert(entity);
            }
        }

        /// <summary>
        /// Inserts the given entity and completes the operation of populating supplemental properties
        /// on the entity, such as the primary key.  In the case that the insertion is carried out over 
        /// a web-api for example, the returned entity may be a new copy on which the object has been
        /// populated.
        /// </summary>
        /// <param name="entity">Entity being inserted</param>
        /// <returns>A fully populated entity returned</returns>
        public TEntity Insert(TEntity entity)
        {
            /// Called method throws if entity is null.

            ValidateInsert(entity);

            // Validation has already run, so the subclass receives an entity with no key and no
            // guid.
            var returnValueSingle = DirectInsert(entity);

            // Reference comparison. A subclass must return a new object rather than modify the one
            // it was given.
            if (returnValueSingle == entity)
            {
                throw new InvalidOperationException("Entity clone expected.");
            }

            return returnValueSingle;
        }

        /// <summary>
        /// Inserts the multiple entities in one go.  This may be efficient or inefficient - a means of implementation
        /// specific to the service is assigned at DirectInsert.
        /// </summary>
        /// <param name="entities">Collection of entities being inserted.</param>
        /// <returns>A collection of populated entities.</returns>
        public IEnumerable<TEntity> InsertAll(IEnumerable<TEntity> entities)
        {
            /// Don't let this method skip it's validations, call before yielding
            /// because this WONT happen if called there - because of how enumerators work.

            var entityArray = entities as TEntity[] ?? entities.ToArray();

            // Every entity is validated before any insert, so one bad item stops the batch before
            // anything is written.
            foreach (var entity in entityArray)
            {
                ValidateInsert(entity);
            }

            // With the default loop, inserts happen one at a time as the caller enumerates, and
            // stop early if the caller stops.
            var returnValueMany = DirectInsertAll(entityArray);

            /// Move the enumerator forward to ensure that array items are validated as inserted.

            using (var returnValueEnumerator = returnValueMany.GetEnumerator())
            {
                while (returnValueEnumerator.MoveNext())
                {
                    var result = returnValueEnumerator.Current;

                    /// Check that none of the result entities are the same object reference as the entities
                    /// problem - they must be populated clones.

                    if (entityArray.Any(e => e == result))
                    {
                        // Items already yielded before this throw have already been inserted.
                        throw new InvalidOperationException("Entity clone expected.");
                    }

                    // Because this method is an iterator, nothing above runs, including
                    // validation, until the caller first enumerates the result.
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Validates the state of a given entity prior to update.
        /// </summary>
        protected abstract void ValidateUpdate(TEntity entity);

        /// <summary>
        /// Completes an update of the given entity.  In 'deferred sync' mode, this is typically
        /// a local-only insert.  In 'immediate sync' mode, this may also be a web-api insert.
        /// </summary>
        /// <param name="entity">Entity being inserted</param>
        /// <returns>A supplemental copy of the object (fully populated)</returns>
        protected abstract TEntity DirectUpdate(TEntity entity);

        /// <summary>
        /// Updates the given entity; the entity remains unchanged but is fully populated with all
        /// fields propogated as per architecture.
        /// </summary>
        /// <param name="entity">Entity being updated</param>
        /// <returns>A fully populated entity returned</returns>
        public TEntity Update(TEntity entity)
        {
            /// Called method throws if entity is null.

            ValidateUpdate(entity);

            // Validation has already rejected a zero primary key.
            var returnValue = DirectUpdate(entity);

            if (returnValue == entity)
            {
                throw new InvalidOperationException("Entity clone expected.");
            }

            return returnValue;
        }
    }
}
