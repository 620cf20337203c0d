/*
 * Profile value row keyed by nullable profile, sale and person IDs, with typed value slots, an
 * Expired flag and an Error string.
 */
using System;

namespace AldeTro.Composites
{
    public class ProfilePersonData
    {
        #region Properties

        public int? ProfilePersonID { get; set; }

        public int? ProfileID { get; set; }

        public int? SaleID { get; set; }

        public int? PersonID { get; set; }

        /// <summary>
        /// PBit through PDate are each nullable, so any typed slot that was never set reads as
        /// null.
        /// </summary>
        public bool? PBit { get; set; }

        public int? PInt { get; set; }

        public string PVarChar { get; set; }

        public decimal? PMoney { get; set; }

        public float? PFloat { get; set; }

        public DateTime? PDate { get; set; }

        public bool Expired { get; set; }

        public string Error { get; set; }

        #endregion
    }
}
