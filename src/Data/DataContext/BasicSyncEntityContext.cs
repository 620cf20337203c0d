using System;
using System.Collections.Generic;
using System.Linq;
using AldeTro.Data.Tables;
using AldeTro.Sync;
using AldeTro.Sync.SyncStubs;

namespace AldeTro.Data.DataContext
{
    /// <summary>
    /// Context over the same kind of database file, exposing only the sync stub rows for three
    /// tables. Each table is created if missing when the context is built.
    /// </summary>
    public class BasicSyncEntityContext : EntityContext
    {
        public BasicSyncEntityContext(string databaseFilePath)
            : base(databaseFilePath)
        {
            // Plain get-only properties without the disposed check that other contexts apply.
            Lamenesses = UncachedRepo<LamenessSyncStub>();
            ProcedureHistories = UncachedRepo<ProcedureHistorySyncStub>();
            ProceduresPending = UncachedRepo<ProcedurePendingSyncStub>();
        }

        public UncachedTable<LamenessSyncStub> Lamenesses { get; }
        public UncachedTable<ProcedureHistorySyncStub> ProcedureHistories { get; }
        public UncachedTable<ProcedurePendingSyncStub> ProceduresPending { get; }

        /// <summary>
        /// Takes the payload the server returned for a sync and drops every queued stub it
        /// answers: a stub with a guid is answered by a returned entity with the same guid (the
        /// server may have given it a new key), a stub without one by a returned entity with its
        /// key. Stubs the payload does not answer stay queued for the next sync.
        /// </summary>
        public void ApplyResults(SyncPayload results)
        {
            using (var scope = CreateTransactionScope())
            {
                RemoveAnswered(Lamenesses, results.Lamenesses);
                RemoveAnswered(ProcedureHistories, results.ProcedureHistories);
                RemoveAnswered(ProceduresPending, results.ProceduresPending);
                scope.Complete();
            }
        }

        private static void RemoveAnswered<TStub, TEntity>(UncachedTable<TStub> stubs, TEntity[] returned)
            where TStub : ISyncEntity, new()
            where TEntity : ISyncEntity
        {
            if (returned == null || returned.Length == 0)
                return;

            var guids = new HashSet<Guid>(returned.Select(e => e.EntityGuid).Where(g => g != Guid.Empty));
            var keys = new HashSet<int>(returned.Select(e => e.PrimaryKey));

            stubs.DeleteAll(stubs.ToArray().Where(s => s.EntityGuid != Guid.Empty
                ? guids.Contains(s.EntityGuid)
                : keys.Contains(s.PrimaryKey)));
        }
    }
}
