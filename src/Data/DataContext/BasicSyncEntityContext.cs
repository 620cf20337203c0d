using AldeTro.Data.Tables;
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
    }
}
