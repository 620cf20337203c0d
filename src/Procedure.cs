using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// A procedure that can be recorded against a horse, grouped under a ProcedureType. The IsX
    /// flags come from the server and mark the system procedures the app treats specially.
    /// Default values are left out when serialized.
    /// </summary>
    [DataContract]
    [Table("Procedures")]
    public class Procedure
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int ProcedureID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int ProcedureTypeID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string InternalProcedureDescription { get; set; }
        /// <summary>
        /// Empty for procedures the user created; otherwise names the system procedure.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string SystemProcedure { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool CurrentProcedure { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool ShowOnShortlist { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int DaysToClear { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int FromDays { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int ToDays { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int DefaultServiceProviderID { get; set; }
        /// <summary>
        /// Nullable, so a procedure with no linked procedure is stored as NULL.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? LinkedProcedureID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal Amount { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal DispensingFee { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string FormattedWorksheetMessage { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsAgistmentChanged { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsArrival { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsBleederList { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsDeparture { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsLame { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsMareFoaled { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsMareServed { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsMovement { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsPg { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsScan { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsVetList { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsWeight { get; set; }
    }
}
