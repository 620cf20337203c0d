/*
 * Represents a work profile that is stored in SQLite and exchanged as a data contract. It decides
 * which profiles the logged-in user may open by matching descriptions against permission names
 * from App.Data.Config. The Is… helpers classify a profile by description prefix, ignoring case,
 * and return false for a null description.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using AldeTro.Composites;
using SQLite;

namespace AldeTro
{
    [Table ("WorkProfile")]
    [DataContract]
    public class WorkProfile
    {
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int WorkProfileID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool HasWorkDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool HasPurchaseSlip { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool ShowSaleButtons { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AllowProcedureLinking { get; set; }

        /// <summary>
        ///     Returns a list of <see cref="WorkProfile" /> instances which this logged in user
        ///     has the permission to open.
        ///
        ///     The permissions come from App.Data.Config.WorkProfiles, a list of
        ///     <see cref="WorkProfile.Description" /> values with camel case converted to title case.
        ///     E.g. TrackworkProcedures matches the description "Trackwork Procedures" with a space between
        ///     the words.
        /// </summary>
        public static IEnumerable<WorkProfile> EnumerateWorkProfilesPermittedUnderLogin(AldeTroUserSettings config)
        {
            // The set ignores case, so a description stored as "Trackwork procedures" still
            // matches its permission.
            var workProfilePermissions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (App.Data.Config.WorkProfiles != null)
            {
                foreach (var wp in App.Data.Config.WorkProfiles)
                {
                    // Inserts a space after a lowercase letter followed by a capital, and after a
                    // capital followed by a capital and a lowercase letter. So
                    // "TrackworkProcedures" becomes "Trackwork Procedures" and "IDCheck" becomes
                    // "ID Check".
                    workProfilePermissions.Add(Regex.Replace(wp, "([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", "$1 "));
                }
            }

            // Runs lazily as the caller enumerates and yields profiles in table order. A null
            // permission list leaves the set empty, so nothing is yielded.
            foreach (WorkProfile wp in App.Data.TalrotoSql.WorkProfiles)
            {
                if (workProfilePermissions.Contains(wp.Description))
                {
                    yield return wp;
                }
            }
        }

        /// <summary>
        /// This is a prefix match, so "Sale Arrivals" also counts.
        /// </summary>
        public bool IsSaleArrival()
        {
            return Description?.StartsWith("Sale Arrival", StringComparison.OrdinalIgnoreCase) ?? false;
        }

        public bool IsSaleDeparture()
        {
            return Description?.StartsWith("Sale Departure", StringComparison.OrdinalIgnoreCase) ?? false;
        }

        public bool IsIdCheck()
        {
            return Description?.StartsWith("ID Check", StringComparison.OrdinalIgnoreCase) ?? false;
        }

        public bool IsBloodTesting()
        {
            return Description?.StartsWith("Blood Testing", StringComparison.OrdinalIgnoreCase) ?? false;
        }
    }
}
