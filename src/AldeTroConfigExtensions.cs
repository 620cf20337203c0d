/*
 * Derives the app's feature switches from an AldeTroUserSettings instance. Most methods match
 * ServiceProviderID against a fixed list of IDs; the rest read flags and strings on the same
 * settings object. PerformStudbookLookupAfterMicrochipRead calls SalesSupported, so changing the
 * sales list also changes studbook lookup. SupportsFeature and SupportsMovementProcedures also
 * read local app data through App.Data.TalrotoSql.
 */
using System;
using System.Linq;
using AldeTro.Composites;

namespace AldeTro
{
    public static class AldeTroConfigExtensions
    {
        /// <summary>
        /// Only provider 836 gets "Camel", and every other ID falls through to "Horse".
        /// AnimalTypePlural repeats the same test, so the two must change together.
        /// </summary>
        public static string AnimalType(this AldeTroUserSettings config)
        {
            return config.ServiceProviderID == 836
                       ? "Camel"
                       : "Horse";
        }

        public static string AnimalTypePlural(this AldeTroUserSettings config)
        {
            return config.ServiceProviderID == 836
                       ? "Camels"
                       : "Horses";
        }

        /// <summary>
        /// Breeds apply to exactly three provider IDs, 56, 551 and 836, and any other value returns
        /// false.
        /// </summary>
        public static bool BreedsSupported(this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 56:
                case 551:
                case 836:
                    return true;
                default:
                    return false;
            }
        }

        public static bool NeedsLocalRacingData(this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 10:
                case 452:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stud tables are needed when any HorseViewBys entry equals "HorsesOnFarm" ignoring case,
        /// or when bookings show on either screen. For example, "horsesonfarm" matches but
        /// "HorsesOnFarmList" does not. A null list is skipped, and then only the two booking flags
        /// decide.
        /// </summary>
        public static bool NeedsStudTables(this AldeTroUserSettings config)
        {
            if (config.HorseViewBys != null)
            {
                foreach (string viewBy in config.HorseViewBys)
                {
                    if (string.Equals(viewBy, "HorsesOnFarm", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            if (config.PersonScreenShowBookings || config.MainScreenShowBookings)
            {
                return true;
            }

            return false;
        }

        public static bool AdHocReportsSupported(this AldeTroUserSettings config)
        {
            // A colon anywhere in UserID enables ad hoc reports, so "abc:def" gives true and
            // "abcdef" gives false.
            return config.UserID.IndexOf (':') != -1;
        }

        /// <summary>
        /// Sales apply to the listed IDs, several of which appear in both positive and negative
        /// form.
        /// </summary>
        public static bool SalesSupported (this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 333:
                case -333:
                case 2:
                case -2:
                case 500:
                case -500:
                case 399:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks run in order and any match disables the lookup: a UK country (compared ignoring
        /// case, so "uk" counts), a sales provider, or provider 889, FenteNo or 993. Only when none
        /// match does it return true, for example country "NZ" with provider 56.
        /// </summary>
        public static bool PerformStudbookLookupAfterMicrochipRead(this AldeTroUserSettings config)
        {
            if (String.Compare (config.Country, "UK", StringComparison.OrdinalIgnoreCase) == 0)
                return false;

            if (SalesSupported(config))
            {
                return false;
            }

            if (config.ServiceProviderID == 889)
            {
                return false;
            }

            if (config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
            {
                return false;
            }
            
            if (config.ServiceProviderID == 993)
            {
                return false;
            }

            return true;
        }

        public static bool SupportsInteractiveSyncModeSelection (this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 2:
                case -2:
                case 333:
                case -333:
                case 399:
                case -490:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// PIN support is on by default and is switched off only for providers 668, 2 and 399.
        /// </summary>
        public static bool SupportsPin (this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 668:
                case 2:
                case 399:
                    return false;
                default:
                    return true;
            }
        }

        public static bool SupportsPersonEdit (this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 668:
                    return false;
                default:
                    return true;
            }
        }

        public static bool TrackworkProceduresStatusDefaultsToCompleted(this AldeTroUserSettings config)
        {
            switch (config.ServiceProviderID)
            {
                case 668:
                case 452:
                case 874:
                case 936:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The answer comes from the AppVersion of the first App.Data.TalrotoSql.Parms row, checked
        /// by Feature.VersionSupportsFeature. First throws if that table has no rows.
        /// </summary>
        public static bool SupportsFeature(this AldeTroUserSettings config, Feature feature)
        {
            var parms = App.Data.TalrotoSql.Parms.First();

            string appVersion = parms.AppVersion;

            return feature.VersionSupportsFeature(appVersion);
        }

        public static bool ShouldFilterLedgers(this AldeTroUserSettings config)
        {
            return config.HorseLedgerFiltering || config.ProcedureLedgerFiltering;
        }

        /// <summary>
        /// Returns true only if procedures are shown on the main screen and at least one procedure
        /// of a permitted type has IsMovement set.
        /// </summary>
        public static bool SupportsMovementProcedures(this AldeTroUserSettings config)
        {
            if (!config.MainScreenShowProcedures)
            {
                return false;
            }

            var procedureTypes = App.Data.TalrotoSql.ProcedureTypes.ToList();

            if (!string.IsNullOrEmpty(config.AllowedProcedureTypeIDs))
            {
                // The list is split on commas with empty entries dropped, so "3,,7," yields {3,
                // 7}. A non-integer entry makes int.Parse throw FormatException.
                var allowedProcedureTypeList =
                    App.Config.AllowedProcedureTypeIDs.Split(
                        new[] { ',' },
                        StringSplitOptions.RemoveEmptyEntries)
                        .Select(int.Parse)
                        .ToHashSet();

                // Remove items not permitted EXPLICITLY by the settings.
                // E.g. if the settings don't exist then everything is permitted.
                procedureTypes = procedureTypes.Where(pt => allowedProcedureTypeList.Contains(pt.ProcedureTypeID)).ToList();
            }

            // The join on ProcedureTypeID keeps only procedures whose type survived the filter,
            // and Any stops at the first movement found.
            return procedureTypes
                .Join(App.Data.TalrotoSql.Procedures,
                    procedureType => procedureType.ProcedureTypeID,
                    procedure => procedure.ProcedureTypeID
                    , (procedureType, procedure) => procedure)
                .Any(p => p.IsMovement);
        }

        /// <summary>
        /// Unlike its neighbours, this method rejects a null config up front. The result needs edit
        /// permission without the completed-only restriction.
        /// </summary>
        public static bool SupportsFullServeScheduleEdit(this AldeTroUserSettings config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            return config.ServeScheduleAllowEdit && !config.ServeScheduleMarkCompletedOnly;
        }
    }
}
