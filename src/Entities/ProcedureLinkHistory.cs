/*
 * sqlite-net row in table ProcedureLinkHistory that holds pending, history and linked pending
 * procedure IDs plus an Expired flag.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro.Entities
{
    [Table("ProcedureLinkHistory")]
    public class ProcedureLinkHistory
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int ProcedureLinkHistoryID { get; set; }

        /// <summary>
        /// [Indexed] makes sqlite-net create an index on this column when it creates the table, as
        /// it also does for LinkedProcedurePendingID and Expired.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int? ProcedurePendingID { get; set; }

        /// <summary>
        /// Nullable, like ProcedurePendingID, so either ID may be absent from a row.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? ProcedureHistoryID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int LinkedProcedurePendingID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public bool Expired { get; set; }
    }
}
