/*
 * A generic insert and update contract that reports its mode; the sync variant also counts pending
 * changes.
 */
using System.Collections.Generic;

namespace AldeTro.Sync
{
    public interface IInsertUpdateService<TEntity>
    {

        InsertUpdateServiceMode Mode { get; }

        /// <summary>
        /// Insert and Update return an entity, which lets an implementation hand back a different
        /// instance from the one passed in.
        /// </summary>
        TEntity Insert(TEntity entity);
        IEnumerable<TEntity> InsertAll(IEnumerable<TEntity> entities);

        TEntity Update(TEntity entity);

    }

    public enum InsertUpdateServiceMode
    {

        Immediate,
        Deferred,
        LocalOnly

    }

    public interface ISyncInsertUpdateService<TEntity> : IInsertUpdateService<TEntity>
    {

        int GetPendingChangeCount();

    }

}
