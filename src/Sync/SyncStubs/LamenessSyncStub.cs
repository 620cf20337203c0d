using System;
using SQLite;

namespace AldeTro.Sync.SyncStubs
{

    /// <summary>
    /// Entity Mapping: This property defines how this data entity is mapped to its stub.
    /// You can map this entity to another synchronisation stub by updating this code as required.
    /// </summary>
    public sealed class LamenessSyncStub : ISyncEntity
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
        public int LamenessID { get; set; }

        /// <summary>
        /// Foreign key copied as-is from the entity. It is not touched by ID generation.
        /// </summary>
        public int ProcedureHistoryID { get; set; }

        public string Joint { get; set; }

        public decimal? Grade { get; set; }

        public decimal? Flexion { get; set; }

        public decimal? Effusion { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Mapped onto the stub like every other source property. The mapper copies all properties
        /// of the entity.
        /// </summary>
        public bool Expired { get; set; }

        /// <summary>
        /// Unique system-generated identifier for the entity that allows records entered across different mobile
        /// devices to be safely merged by web api server.
        /// </summary>
        public Guid EntityGuid { get; set; }

        /// <summary>
        /// Internal generic function that grants defines the uniform means for the sync
        /// framework to read the primary key from this class.
        /// </summary>
        int ISyncEntity.PrimaryKey { get => LamenessID; set => LamenessID = value; }
    }
}
