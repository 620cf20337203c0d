using System;
using SQLite;

namespace AldeTro.Sync.SyncStubs
{

    /// <summary>
    /// Entity Mapping: This property defines how this data entity is mapped to its stub.
    /// You can map this entity to another synchronisation stub by updating this code as required.
    /// </summary>
    public sealed class ProcedureHistorySyncStub : ISyncEntity
    {

        /// <summary>
        /// Primary key of this stub within the resident database on device (SQLite).
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int StubID { get; set; }

        /// <summary>
        /// This is the primary key of the entity and must uniquely identify it.
        /// It's also the field that is automatically assigned as an identity
        /// on the web api server database (SQL Server).
        /// 
        /// DO NOT SET THIS FIELD YOURSELF - there's a Sync framework that takes care of
        /// it for you automatically in an intelligent & coordinated fashion.
        /// </summary>
        public int ProcedureHistoryID { get; set; }

        /// <summary>
        /// The stub's property names must match the entity's, because the mapper copies by source
        /// property. A renamed field would not reach the stub.
        /// </summary>
        public int HorseID { get; set; }

        public int ProcedureID { get; set; }

        public int ProviderID { get; set; }

        public int Season { get; set; }

        public DateTime ProcedureDate { get; set; }

        public bool Complete { get; set; }

        public string Comments { get; set; }

        public decimal Fee { get; set; }

        public double Weight { get; set; }

        public string UserID { get; set; }

        public DateTime Created { get; set; }

        public bool Expired { get; set; }

        /// <summary>
        /// Stored as a plain int, so an unset photo is 0, not null.
        /// </summary>
        public int PhotoID { get; set; }

        public decimal Quantity { get; set; }

        public int TrainerID { get; set; }

        public int PersonID { get; set; }

        public int NominationID { get; set; }

        public int SaleID { get; set; }

        /// <summary>
        /// Links this history record to a pending procedure. The value is copied as-is and is not
        /// remapped when local IDs are assigned.
        /// </summary>
        public int ProcedurePendingID { get; set; }

        public int PerformedByID { get; set; }

        /// <summary>
        /// Unique system-generated identifier for the entity that allows records entered across different mobile
        /// devices to be safely merged by web api server.
        /// </summary>
        public Guid EntityGuid { get; set; }

        /// <summary>
        /// Internal generic function that grants defines the uniform means for the sync
        /// framework to read the primary key from this class.
        /// </summary>
        int ISyncEntity.PrimaryKey { get => ProcedureHistoryID; set => ProcedureHistoryID = value; }
    }
}
