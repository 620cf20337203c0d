/*
 * Chooses, per entity type, the insert/update service that matches the configured Mode. Deferred
 * mode pairs an ID generator with the entity's sync metadata table, so inserts receive a locally
 * generated key and leave a stub for later synchronisation. Immediate mode sends changes straight
 * to the server, and LocalOnly mode assigns local keys without recording anything. Each ID
 * generator finds the largest existing key inside the configured local range and hands it to
 * IdGenerator, which caches it and counts upward from there. A Mode value outside the three cases
 * throws when a service is requested, not at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talroto.Collections.Tables;
using AldeTro.Sync.Internal;

namespace AldeTro.Sync
{

    /// <summary>
    /// Contains factory methods used for creating centralised services for 
    /// handling inserts and updates on synchronisable entities.
    /// </summary>
    public class InsertUpdateServiceFactory
    {

        /// <summary>
        /// Source of the TalrotoSql tables, the configuration and the BasicSync metadata tables
        /// handed to the generators and deferred services.
        /// </summary>
        public Data.AldeTroData Data { get; }

        public InsertUpdateServiceMode Mode { get; }

        /// <summary>
        /// Mode is fixed here; every service method reads it each time it is called.
        /// </summary>
        public InsertUpdateServiceFactory(Data.AldeTroData data, InsertUpdateServiceMode mode)
        {
            Data = data;
            Mode = mode;
        }

        /// <summary>
        /// Each call builds a new service and a new generator, and a new generator's cached last ID
        /// starts unset, so its first NextID re-reads the store.
        /// </summary>
        public IInsertUpdateService<Lameness> LamenessService() => Mode switch
        {
            InsertUpdateServiceMode.Deferred => new BasicSyncInsertUpdateService<Lameness, SyncStubs.LamenessSyncStub>(
                idGenerator: new LamenessIdGenerator(Data),
                metadataStore: Data.BasicSync.Lamenesses),

            InsertUpdateServiceMode.Immediate => new ImmediateInsertUpdateServiceViaSync<Lameness>(),

            InsertUpdateServiceMode.LocalOnly => new LocalOnlyInsertUpdateService<Lameness>(
                idGenerator: new LamenessIdGenerator(Data)),

            _ => throw new InvalidOperationException("Unknown InsertUpdateServiceMode."),
        };

        public IInsertUpdateService<ProcedureHistory> ProcedureHistoryService() => Mode switch
        {
            InsertUpdateServiceMode.Deferred => new BasicSyncInsertUpdateService<ProcedureHistory, SyncStubs.ProcedureHistorySyncStub>(
                idGenerator: new ProcedureHistoryIdGenerator(Data),
                metadataStore: Data.BasicSync.ProcedureHistories),

            InsertUpdateServiceMode.Immediate => new ImmediateInsertUpdateServiceViaSync<ProcedureHistory>(),

            InsertUpdateServiceMode.LocalOnly => new LocalOnlyInsertUpdateService<ProcedureHistory>(
                idGenerator: new ProcedureHistoryIdGenerator(Data)),

            _ => throw new InvalidOperationException("Unknown InsertUpdateServiceMode."),
        };

        /// <summary>
        /// Unlike the other two entity types, ProcedurePending in Immediate mode goes through
        /// dedicated web API insert and update calls rather than the generic sync payload.
        /// </summary>
        public IInsertUpdateService<ProcedurePending> ProcedurePendingService() => Mode switch
        {
            InsertUpdateServiceMode.Deferred => new BasicSyncInsertUpdateService<ProcedurePending, SyncStubs.ProcedurePendingSyncStub>(
                idGenerator: new ProcedurePendingIdGenerator(Data),
                metadataStore: Data.BasicSync.ProceduresPending),

            InsertUpdateServiceMode.Immediate => new ImmediateProcedurePendingInsertUpdateService(),

            InsertUpdateServiceMode.LocalOnly => new LocalOnlyInsertUpdateService<ProcedurePending>(
                idGenerator: new ProcedurePendingIdGenerator(Data)),

            _ => throw new InvalidOperationException("Unknown InsertUpdateServiceMode."),
        };

        /// <summary>
        /// Used when a synchronisable entity definition can't be created and insert/updated 
        /// via the web api from a device, at which point synchronisation occurs via server-only
        /// endpoint.
        /// </summary>
        private abstract class WebApiInsertUpdateServiceBase<TEntity> : SyncEntityInsertUpdateServiceBase<TEntity> where TEntity : class, ISyncEntity
        {

            /// <summary>
            /// Taken from App.Data at construction rather than from the factory's Data, so
            /// subclasses read credentials and the API client from the application-wide instance.
            /// </summary>
            public Data.AldeTroData Data { get; }
            protected Api.Client.AldeTroJsonApiClient WebApi => Data.WebApi;
            protected string UserName => Data.Config.UserID;
            protected string Password => Data.Config.Password;
            protected string ClientVersion => Data.WebApi.ClientVersion;

            /// <summary>
            /// Fixes the mode to Immediate for every subclass.
            /// </summary>
            protected WebApiInsertUpdateServiceBase() : base(InsertUpdateServiceMode.Immediate) => Data = App.Data;
        }

        private sealed class ImmediateProcedurePendingInsertUpdateService : WebApiInsertUpdateServiceBase<ProcedurePending>
        {
            protected override ProcedurePending DirectInsert(ProcedurePending entity)
                => WebApi.InsertProcedurePending(UserName, Password, entity, ClientVersion);

            /// <summary>
            /// Replaces the base per-item loop with a single batch call for all entities.
            /// </summary>
            protected override IEnumerable<ProcedurePending> DirectInsertAll(ProcedurePending[] entities)
                => WebApi.InsertProcedurePendings(UserName, Password, entities, ClientVersion);

            protected override ProcedurePending DirectUpdate(ProcedurePending entity)
                => WebApi.UpdateProcedurePending(UserName, Password, entity, ClientVersion);
        }

        /// <summary>
        /// Base for a scheme that computes the next ID based on the previously used 
        /// ID fir the entity.
        /// </summary>
        private abstract class IdGeneratorBase<TEntity> : IdGenerator<TEntity>
        {

            public Data.AldeTroData Data { get; }

            /// <summary>
            /// Keeps the data store so GetMaxTalrotoSqlID overrides can query their table.
            /// </summary>
            protected IdGeneratorBase(Data.AldeTroData data) => Data = data;
        }

        private sealed class LamenessIdGenerator : IdGeneratorBase<Lameness>
        {
            public LamenessIdGenerator(Data.AldeTroData data) : base(data) { }

            /// <summary>
            /// IDs outside ParmsLocalMin to ParmsLocalMax are ignored; DefaultIfEmpty yields 0 when
            /// none fall in range, and IdGenerator then starts from ParmsLocalMin. For example,
            /// with a minimum of 1000 and no local rows the first NextID is 1001; with a local
            /// maximum of 1005 it is 1006.
            /// </summary>
            protected override int GetMaxTalrotoSqlID()
            {
                // Get max local PK from data store
                var maxLocalPK = Data.TalrotoSql.Lamenesses
                    .Where(l => l.LamenessID >= Data.Config.ParmsLocalMin && l.LamenessID <= Data.Config.ParmsLocalMax)
                    .Select(l => l.LamenessID);

                // Return max local PK from store or 0 if none
                return maxLocalPK.DefaultIfEmpty().Max();
            }
        }

        private sealed class ProcedureHistoryIdGenerator : IdGeneratorBase<ProcedureHistory>
        {
            public ProcedureHistoryIdGenerator(Data.AldeTroData data) : base(data) { }

            /// <summary>
            /// Same range filter and empty handling as the lameness generator, applied to
            /// ProcedureHistoryID.
            /// </summary>
            protected override int GetMaxTalrotoSqlID()
            {
                // Get max local PK from data store
                var maxLocalPK = Data.TalrotoSql.ProcedureHistory
                    .Where(ph => ph.ProcedureHistoryID >= Data.Config.ParmsLocalMin && ph.ProcedureHistoryID <= Data.Config.ParmsLocalMax)
                    .Select(pp => pp.ProcedureHistoryID);

                // Return max local PK from store or 0 if none
                return maxLocalPK.DefaultIfEmpty().Max();
            }
        }

        private sealed class ProcedurePendingIdGenerator : IdGeneratorBase<ProcedurePending>
        {
            public ProcedurePendingIdGenerator(Data.AldeTroData data) : base(data) { }

            /// <summary>
            /// Same scheme over ProcedurePendingID; each of the three tables has its own generator
            /// and counter.
            /// </summary>
            protected override int GetMaxTalrotoSqlID()
            {
                // Get max local PK from data store
                var maxLocalPK = Data.TalrotoSql.ProceduresPending
                    .Where(pp => pp.ProcedurePendingID >= Data.Config.ParmsLocalMin && pp.ProcedurePendingID <= Data.Config.ParmsLocalMax)
                    .Select(pp => pp.ProcedurePendingID);
                
                // Return max local PK from store or 0 if none
                return maxLocalPK.DefaultIfEmpty().Max();
            }
        }
    }
}
