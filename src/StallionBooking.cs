/*
 * Stores a stallion booking for a mare in the StallionBookings SQLite table, with fees, contract
 * dates, status text and season. Members are serialized as a data contract with defaults omitted,
 * so zero fees and unset dates are not sent.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("StallionBookings")]
    public class StallionBooking
    {
        [DataMember(EmitDefaultValue = false)] 
        [PrimaryKey]
        public int BookingID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int StallionID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int MareID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MareName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int OwnerID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int AgentID { get; set; }
        /// <summary>
        /// ServiceFeeInc, ServiceFeeGst and ServiceFeeNet are separately stored decimals; nothing
        /// here derives one from the others, so changing one leaves the others as they were.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal ServiceFeeInc { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal ServiceFeeGst { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal ServiceFeeNet { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int BookingTypeID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int Season { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ContractPrinted { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ContractReceived { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int ProviderID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime BookingDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Comment { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CurrentStatus { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime CurrentStatusDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string BookingStatus { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [Indexed]
        public int? EmployeeID { get; set; }
    }
}
