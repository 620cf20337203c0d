using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Paddock on a property; LocationID is the PersonID of the property it belongs to. Horses are
    /// placed in paddocks through HorsePaddock.
    /// </summary>
    [DataContract]
    [Table("Paddock")]
    public class Paddock
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int PaddockID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string PaddockName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int LocationID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }
    }
}
