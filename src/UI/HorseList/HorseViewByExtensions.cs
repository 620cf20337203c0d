/*
 * Provides null-tolerant accessors for optional related records on the model interfaces. Each one
 * returns an empty string, zero or DateTime.MinValue when the related object is missing. The
 * string helpers below are used to build list titles and labels.
 */
using System;
using AldeTro.Models;

namespace AldeTro.UI.HorseList
{
    public static class IHaveStallionBookingCategoryExtensions
    {
        /// <summary>
        /// Returns an empty string rather than null when no stallion is linked, so callers can
        /// display or compare the result directly; obj itself must not be null.
        /// </summary>
        public static string GetStallionName(this IHaveStallionBooking obj)
        {
            if (obj.Stallion == null)
            {
                return string.Empty;
            }

            return obj.Stallion.Name;
        }
    }

    public static class IHaveHorseSaleExtensions
    {
        /// <summary>
        /// Returns 0 when no sale is linked, so callers can't tell that case apart from a sale
        /// whose lot number is 0.
        /// </summary>
        public static int GetHorseSaleLot(this IHaveHorseSale obj)
        {
            if (obj.HorseSale == null)
            {
                return 0;
            }

            return obj.HorseSale.LotNumber;
        }
    }

    public static class IHaveLocationStatusExtensions
    {
        public static string GetLocationStatusDescription(this IHaveLocationStatus obj)
        {
            if (obj.LocationStatus == null)
            {
                return string.Empty;
            }

            return obj.LocationStatus.Description;
        }
    }

    public static class IHaveManagingOwnerExtensions
    {
        public static string GetManagingOwnerName(this IHaveManagingOwner obj)
        {
            if (obj.ManagingOwner == null)
            {
                return string.Empty;
            }

            return obj.ManagingOwner.DisplayName;
        }
    }

    public static class IHavePaddockExtensions
    {
        public static string GetPaddockName(this IHavePaddock obj)
        {
            if (obj.Paddock == null)
            {
                return string.Empty;
            }

            return obj.Paddock.PaddockName;
        }
    }

    public static class IHaveProcedureExtensions
    {
        public static string GetProcedureDescription(this IHaveProcedure obj)
        {
            if (obj.Procedure == null)
            {
                return string.Empty;
            }

            return obj.Procedure.Description;
        }
    }

    public static class IHaveProcedureHistoryExtensions
    {
        /// <summary>
        /// Unlike the other accessors in this file, this one also accepts a null obj. Both that
        /// case and a missing history give DateTime.MinValue, which sorts before any real date.
        /// </summary>
        public static DateTime GetProcedureDate(this IHaveProcedureHistory obj)
        {
            if (obj == null || obj.ProcedureHistory == null)
            {
                return DateTime.MinValue;
            }

            return obj.ProcedureHistory.ProcedureDate;
        }
    }

    public static class IHavePropertyExtensions
    {
        public static string GetPropertyName(this IHaveProperty obj)
        {
            if (obj.Property == null)
            {
                return string.Empty;
            }

            return obj.Property.DisplayName;
        }
    }

    public static class IHaveStudCategoryExtensions
    {
        public static string GetStudCategoryDescription(this IHaveStudCategory obj)
        {
            if (obj.StudCategory == null)
            {
                return string.Empty;
            }

            return obj.StudCategory.Description;
        }
    }

    public static class IHaveTrainerExtensions
    {
        public static string GetTrainerName(this IHaveTrainer obj)
        {
            if (obj.Trainer == null)
            {
                return string.Empty;
            }

            return obj.Trainer.DisplayName;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Null or empty input comes back unchanged. A final "y", matched case-insensitively,
        /// becomes "ies", as in "filly" to "fillies"; anything else gets an "s", as in "mare" to
        /// "mares". The added suffix is always lower case.
        /// </summary>
        public static string Pluralise( this string str )
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            if (str.ToLower().EndsWith("y"))
            {
                return str.Substring(0, str.Length - 1) + "ies";
            }
            else
            {
                return str + "s";
            }
        }

        /// <summary>
        /// Only the first character is upper-cased, using the invariant culture, and the rest is
        /// left as it is: "horses in work" gives "Horses in work".
        /// </summary>
        public static string CapitaliseFirstLetter(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            char[] letters = str.ToCharArray();
            letters[0] = char.ToUpperInvariant(letters[0]);
            return new string(letters);
        }

        /// <summary>
        /// Returns the first character upper-cased with the current culture, or "-" as a
        /// placeholder for null or empty input.
        /// </summary>
        public static string GetFirstLetter(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var firstChar = str[0];

                firstChar = char.ToUpper(firstChar);

                return firstChar.ToString();
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Both null and empty count as empty, but a whitespace-only string is returned as it is.
        /// </summary>
        public static string IfEmpty(this string str, string replacement)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return str;
            }
            else 
            {
                return replacement;
            }
        }

        /// <summary>
        /// Cuts the string to at most maxLength characters, and null or empty is returned
        /// unchanged. A negative maxLength on non-empty text reaches Substring and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }

            return value;
        }
    }
}
