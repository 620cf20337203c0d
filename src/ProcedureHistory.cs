/*
 * Defines the record of a procedure carried out on a horse, stored in the ProcedureHistory SQLite
 * table and exchanged through data-contract serialization. Every member is marked EmitDefaultValue
 * = false, so zero ids, false flags, null strings, default dates and an empty Guid are left out of
 * the serialized form rather than sent. The explicit ISyncEntity.PrimaryKey maps the sync layer's
 * generic key onto ProcedureHistoryID.
 */
using System;
using System.Runtime.Serialization;
using SQLite;
using AldeTro.Sync;

namespace AldeTro
{
    [DataContract]
    [Table("ProcedureHistory")]
    public class ProcedureHistory : ISyncEntity
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int ProcedureHistoryID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int HorseID { get; set; }
        /// <summary>
        /// ProcedureID, Season and Expired carry SQLite indexes, so queries filtering on these
        /// columns can use an index; HorseID has none.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int ProcedureID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int ProviderID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int Season { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ProcedureDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Complete { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Comments { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal Fee { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double Weight { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string UserID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime Created { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public bool Expired { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PhotoID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal Quantity { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int TrainerID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PersonID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NominationID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int SaleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int ProcedurePendingID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PerformedByID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Guid EntityGuid { get; set; }

        /// <summary>
        /// Implemented explicitly, so it is only reachable through an ISyncEntity reference; reads
        /// and writes pass straight to ProcedureHistoryID.
        /// </summary>
        int ISyncEntity.PrimaryKey
        {
            get { return ProcedureHistoryID; }
            set { ProcedureHistoryID = value; }
        }
    }
}
