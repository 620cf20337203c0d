/*
 * sqlite-net row in table ProcedureLinks that links a ProcedureID to a LinkedProcedureId for a
 * horse type and provider, with timing fields, comments and an Expired flag.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro.Entities
{
    [Table("ProcedureLinks")]
    public class ProcedureLinks
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int ProcedureLinkID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int ProcedureID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int LinkedProcedureId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string TypeOfHorse { get; set; }

        /// <summary>
        /// The interval ID, its count and OccursOnDayMonth are all nullable, so a row may leave any
        /// of them unset. Nothing here requires that exactly one timing form is used.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? OccursAfterIntervalID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int? OccursAfterIntervalCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? OccursOnDayMonth { get; set; }

        /// <summary>
        /// ProviderId is a plain int that reads 0 when unset.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int ProviderId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Comments { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
