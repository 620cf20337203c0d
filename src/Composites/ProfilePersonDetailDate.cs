/*
 * Adds a nullable DateTime ProfileValue that hides the object-typed one in the base class.
 */
using System;

namespace AldeTro.Composites
{
    public class ProfilePersonDetailDate : ProfilePersonDetail
    {
        #region Properties

        public DateTime? ProfileValue { get; set; }

        #endregion
    }
}
