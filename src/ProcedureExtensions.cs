/*
 * Decides how procedures behave on mobile: whether they are offered at all, whether they carry a
 * time, and whether one counts toward a work profile's done total. These decisions read procedure
 * flags and descriptions plus the current provider in App.Config.
 */
using System;

namespace AldeTro
{
    internal static class ProcedureExtensions
    {
        /// <summary>
        /// Non-current procedures are excluded before the provider check, so even under FenteNo an
        /// old procedure is hidden.
        /// </summary>
        public static bool IsSupportedOnMobile(this Procedure procedure)
        {
            if (!procedure.CurrentProcedure)
            {
                return false;
            }

            if (App.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
            {
                return true;
            }

            // No system procedure means user generated.
            if (string.IsNullOrEmpty(procedure.SystemProcedure))
            {
                return true;
            }

            return procedure.IsAgistmentChanged ||
                   procedure.IsArrival ||
                   procedure.IsDeparture ||
                   procedure.IsPg ||
                   procedure.IsMareFoaled ||
                   procedure.IsMareServed ||
                   procedure.IsMovement ||
                   procedure.IsScan ||
                   procedure.IsWeight;
        }

        /// <summary>
        /// Needs an exact, case-sensitive match on the internal description, so "supports time"
        /// would not match.
        /// </summary>
        public static bool SupportsTime(this Procedure procedure)
        {
            return string.Equals(procedure.InternalProcedureDescription, "Supports Time");
        }

        /// <summary>
        /// Profile descriptions must match whole, ignoring case. Under "Blood Testing" only
        /// "Collected" and "Horse not willing" count, and under "ID Check" only "ID Checked"
        /// counts. Under "Sale Departures" everything but "Departure Failed" counts, and a null or
        /// other profile counts every procedure.
        /// </summary>
        public static bool CountsTowardsDoneInWorkItems(this Procedure procedure, WorkProfile workProfile)
        {
            if (workProfile != null)
            {
                if (string.Equals(workProfile.Description, "Sale Departures", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(procedure.Description, "Departure Failed", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                if (string.Equals(workProfile.Description, "Blood Testing", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(procedure.Description, "Collected", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(procedure.Description, "Horse not willing", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    return false;
                }

                if (string.Equals(workProfile.Description, "ID Check", StringComparison.OrdinalIgnoreCase))
                {
                    return string.Equals(procedure.Description, "ID Checked", StringComparison.OrdinalIgnoreCase);
                }
            }

            return true;
        }
    }
}
