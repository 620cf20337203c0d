/*
 * Describes a row of the ProcedureTypes SQLite table and provides string helpers for its name and
 * Behaviour text. CleanProcedureTypeName trims leading non-letters, TryParseBehaviour splits a
 * behaviour string at its first colon, and BelongsToBuyerAcknowledgement classifies the instance's
 * own Behaviour.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [DataContract]
    [Table("ProcedureTypes")]
    public class ProcedureType
    {
        [DataMember(EmitDefaultValue = false)] [PrimaryKey]
        public int ProcedureTypeID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ProcedureTypeName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool BatchEntry { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Mandatory { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Maximum { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int WorkProfileID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Behaviour { get; set; }  
        [DataMember(EmitDefaultValue = false)]
        public string ProcedureTypeDetails { get; set; }

        /// <summary>
        /// Returns the name from its first letter on, so "12. Foaling" becomes "Foaling"; a name
        /// with no letters, including an empty string, comes back unchanged, and null throws
        /// ArgumentNullException.
        /// </summary>
        public static string CleanProcedureTypeName(string procedureTypeName)
        {
            if (procedureTypeName == null)
                throw new ArgumentNullException("procedureTypeName");

            int i = -1;
            for (int x = 0; x < procedureTypeName.Length; x++)
            {
                // Find the first letter in the name
                if (char.IsLetter(procedureTypeName[x]))
                {
                    i = x;
                    break;
                }
            }

            return i != -1 ? procedureTypeName.Substring(i) : procedureTypeName;
        }

        public static bool TryParseBehaviour(string value, out string behaviour, out string format)
        {
            if (string.IsNullOrEmpty(value))
            {
                behaviour = null;
                format = null;
                return false;
            }

            // Splits at the first colon only: "A:B:C" gives behaviour "A" and format "B:C", and
            // "A:" gives an empty format rather than null. Any non-empty value returns true.
            int num = value.IndexOf(':');
            if (num != -1)
            {
                behaviour = value.Substring(0, num);
                format = value.Substring(num + 1);
            }
            else
            {
                behaviour = value;
                format = null;
            }

            return true;
        }

        public bool BelongsToBuyerAcknowledgement()
        {
            // True when Behaviour starts with "BuyerAck" ignoring case, except the exact value
            // "BuyerAck - Approved"; a null Behaviour gives false. The whole string is compared,
            // not the part TryParseBehaviour would split off.
            return Behaviour?.StartsWith("BuyerAck", StringComparison.OrdinalIgnoreCase) == true
                && !string.Equals(Behaviour, "BuyerAck - Approved", StringComparison.OrdinalIgnoreCase);
        }
    }
}
