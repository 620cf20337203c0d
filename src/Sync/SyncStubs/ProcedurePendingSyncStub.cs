using System;
using SQLite;

namespace AldeTro.Sync.SyncStubs
{

    /// <summary>
    /// Entity Mapping: This property defines how this data entity is mapped to its stub.
    /// You can map this entity to another synchronisation stub by updating this code as required.
    /// </summary>
    public sealed class ProcedurePendingSyncStub : ISyncEntity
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
        public int ProcedurePendingID { get; set; }

        /// <summary>
        /// Field names must match ProcedurePending, because BasicSyncInsertUpdateService maps every
        /// source property onto this stub by name.
        /// </summary>
        public int HorseID { get; set; }

        public int ProcedureID { get; set; }

        public DateTime ProcedureDate { get; set; }

        public decimal Qty { get; set; }

        public decimal Weight { get; set; }

        public string InvoiceMessage { get; set; }

        public string WorksheetMessage { get; set; }

        public int DaysFrom { get; set; }

        public int DaysTo { get; set; }

        public string Comments { get; set; }

        public int ProviderID { get; set; }

        public int PerformedByID { get; set; }

        public int StatusID { get; set; }

        public int Location { get; set; }

        public int PaddockID { get; set; }

        public string Reason { get; set; }

        public string Microchip { get; set; }

        /// <summary>
        /// Cross-reference copied unchanged. A local ID in this field stays local until the server
        /// reconciles it.
        /// </summary>
        public int ProcedureHistoryID { get; set; }

        public bool Expired { get; set; }

        public decimal DispensingFee { get; set; }

        public int TrainerID { get; set; }

        public int PersonID { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        public ProcedurePendingStatus PendingStatus { get; set; }

        public int NominationID { get; set; }

        public DateTime? ProcedureWhen { get; set; }

        public int SaleID { get; set; }

        /// <summary>
        /// Nullable, unlike the other ID links, so "no linked procedure" is stored as null rather
        /// than 0.
        /// </summary>
        public int? LinkedProcedureID { get; set; }

        /// <summary>
        /// Unique system-generated identifier for the entity that allows records entered across different mobile
        /// devices to be safely merged by web api server.
        /// </summary>
        public Guid EntityGuid { get; set; }

        public int ProcedureSequence { get; set; }

        public bool RequiresConfirmation { get; set; }

        public int HorseSaleID { get; set; }

        /// <summary>
        /// Stored as decimal to match the entity property type that the mapper copies.
        /// </summary>
        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }


        /// <summary>
        /// Internal generic function that grants defines the uniform means for the sync
        /// framework to read the primary key from this class.
        /// </summary>
        int ISyncEntity.PrimaryKey { get => ProcedurePendingID; set => ProcedurePendingID = value; }
    }
}
