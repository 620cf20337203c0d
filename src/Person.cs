using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Person or business, keyed by PersonID. The raw SQL in the list screens reads the Person
    /// table by these column names. Default values are left out when serialized.
    /// </summary>
    [DataContract]
    [Table("Person")]
    public class Person
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int PersonID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string DisplayName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Salutation { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Title { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string FirstName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MiddleName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Surname { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Organisation { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Comments { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ABN { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Email { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string emailAlternate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Mobile { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool ReceiveStmtFromTalroto { get; set; }
        /// <summary>
        /// Nullable, so "no preference" is stored as NULL and left out when serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? PreferredCommID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string eRacingKeyword { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool gstRegistered { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool EmailPreference { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool CurrentPerson { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
