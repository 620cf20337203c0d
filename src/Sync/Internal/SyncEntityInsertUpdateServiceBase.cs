using System;

namespace AldeTro.Sync.Internal
{

    /// <summary>
    /// An abstraction of <see cref="InsertUpdateServiceBase{TEntity}"/> for handling ISyncEntity
    /// insert/update requests.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity being inserted/updated</typeparam>
    internal abstract class SyncEntityInsertUpdateServiceBase<TEntity> : InsertUpdateServiceBase<TEntity> where TEntity : class, ISyncEntity
    {

        /// <summary>
        /// Initialises the type with the given insert/update mode, which defines what
        /// decisions it makes when completing the entity insert/update (if not defined by inheritor).
        /// </summary>
        /// <param name="mode">Service mode.</param>
        protected SyncEntityInsertUpdateServiceBase(InsertUpdateServiceMode mode) : base(mode) { }

        /// <summary>
        /// Sealed, so every sync service applies the same insert rules.
        /// </summary>
        protected sealed override void ValidateInsert(TEntity entity)
        {
            /// Regardless of sync mode, this kind of object CANT have pre-filled primary key or unique identifier
            /// property - thats auto-assigned.

            if (entity.PrimaryKey != 0)
            {
                throw new InvalidOperationException("Pre-filled primary keys not allowed on insert.");
            }

            // The guid is assigned by the service, never by the caller.
            if (entity.EntityGuid != Guid.Empty)
            {
                throw new InvalidOperationException("Pre-filled EntityGuid not allowed on insert.");
            }
        }

        /// <summary>
        /// Only the key is checked. An empty EntityGuid is accepted on update.
        /// </summary>
        protected sealed override void ValidateUpdate(TEntity entity)
        {
            /// You can't update an entity that has a primary key empty.

            if (entity.PrimaryKey == 0)
            {
                throw new InvalidOperationException("Empty primary keys not allowed on update.");
            }
        }
    }
}
