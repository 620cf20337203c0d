/*
 * Holds a person's postal and email address as a SQLite row and formats it for display.
 * GetAddressString joins the non-blank address lines, the suburb, a combined state-and-postcode
 * part and the country with a separator the caller chooses.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace AldeTro
{
    [Table("Address")]
    [DataContract]
    public class Address
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int AddressID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int PersonID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool PrimaryAddress { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int AddressType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Email { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Address1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Address2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Address3 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Suburb { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string State { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Country { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string PostCode { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Contact { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime LastModified { get; set; }

        public string GetAddressString(string separator)
        {
            // State is trimmed but PostCode is not, and a single space joins them only when both
            // are present, so State "X" with PostCode "123" gives "X 123".
            var s = string.Empty;
            if (!string.IsNullOrWhiteSpace(State))
                s = State.Trim();
            if (!string.IsNullOrWhiteSpace(PostCode))
            {
                if (!string.IsNullOrEmpty(s))
                    s += " ";
                s += PostCode;
            }

            var lineItems = new[] { Address1, Address2, Address3, Suburb, s, Country };
            // Blank or whitespace-only parts are dropped so no empty segment sits between
            // separators; with lines "A", "", null, suburb "B" and separator ", ", the result is
            // "A, B, X 123". All-blank input yields an empty string.
            lineItems = lineItems.Where(z => !string.IsNullOrWhiteSpace(z)).ToArray();

            return string.Join(separator, lineItems);
        }
    }
}
