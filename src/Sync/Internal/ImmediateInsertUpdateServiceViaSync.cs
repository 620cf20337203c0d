using System;
using System.Linq;
using System.Collections.Generic;

using Talroto;

namespace AldeTro.Sync.Internal
{
    /// <summary>
    /// Provides a centralised means of sending insert/update requests made for an ISyncEntity
    /// type to the web api server for processing; essentially provide a bridge between inserts
    /// on the mobile device and inserts on the web api via the sync api.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity (must be ISyncEntity)</typeparam>
    internal sealed class ImmediateInsertUpdateServiceViaSync<TEntity> : SyncEntityInsertUpdateServiceBase<TEntity>
        where TEntity : class, ISyncEntity, new()
    {

        /// <summary>
        /// Holds no state. Every call goes through App.Data and App.Config.
        /// </summary>
        public ImmediateInsertUpdateServiceViaSync() : base(InsertUpdateServiceMode.Immediate) { }

        protected override TEntity DirectInsert(TEntity entity)
        {
            var insertEntity = TypeMapping.Clone(entity);
            insertEntity.EntityGuid = Guid.NewGuid();
            // Single() throws unless the server returns exactly one entity.
            return SendToServer(insertEntity).Single();
        }

        protected override IEnumerable<TEntity> DirectInsertAll(TEntity[] entities)
        {
            // Clones first, so the guids are stamped on the copies and never on the caller's
            // objects.
            var insertEntities = entities.Select(TypeMapping.Clone).ToArray();
            foreach (var insertEntity in insertEntities)
            {
                insertEntity.EntityGuid = Guid.NewGuid();
            }
            return SendToServer(insertEntities);
        }

        protected override TEntity DirectUpdate(TEntity entity)
        {
            // The entity goes out uncloned. The base Update check still needs the server's reply
            // to be a different object.
            return SendToServer(entity).Single();
        }

        private static TEntity[] SendToServer(params TEntity[] entities)
        {
            var payload = new SyncPayload();

            // SyncPayload is treated as ISyncPayload<TEntity> for each entity type through this
            // cast.
            PayloadAdapter(payload).Entities = entities;

            var updatedPayload = App.Data.WebApi.SyncEntities(App.Config.UserID, App.Config.Password, payload, App.ClientVersion);

            return PayloadAdapter(updatedPayload).Entities;
        }

        /// <summary>
        /// Goes through object because SyncPayload is not known to implement
        /// ISyncPayload&lt;TEntity&gt; at compile time. The cast throws at run time if it does not.
        /// </summary>
        private static ISyncPayload<TEntity> PayloadAdapter(SyncPayload payload) => (ISyncPayload<TEntity>)(object)payload;
    }
}
