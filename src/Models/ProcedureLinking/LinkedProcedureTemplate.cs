/*
 * Turns linked procedure records into templates, each carrying an occurrence that says when the
 * linked procedure falls due. OccurenceFactory picks the kind of occurrence: an interval when a
 * known interval type is given, otherwise a fixed day of the year, otherwise a plain interval on
 * the procedure date. DayOfYear.ToDate rolls its month and day forward to the next date on or
 * after its base date.
 */
using AldeTro.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.Models.ProcedureLinking
{
    /// <summary>
    /// Flat view of one procedure link, holding the source procedure, the linked procedure and its
    /// default service provider.
    /// </summary>
    public class LinkedProcedureTemplate
    {
        public int ID { get; set; }
        public int ProcedureID { get; set; }
        public string ProcedureDescription { get; set; }
        public int LinkedProcedureID { get; set; }
        public string LinkedProcedureDescription { get; set; }
        public string HorseType { get; set; }
        public Occurence Occurence { get; set; }
        public string Comments { get; set; }
        public int ProviderID { get; set; }
    }

    public class LinkedProcedureTemplateFactory
    {
        private OccurenceFactory OccurenceFactory { get; set; }

        /// <summary>
        /// The parameterless form loads the interval types from App.Data.
        /// </summary>
        public LinkedProcedureTemplateFactory() : this(GetIntervalTypes())
        {
        }

        public LinkedProcedureTemplateFactory(IEnumerable<IntervalType> intervalTypes)
        {
            OccurenceFactory = new OccurenceFactory(intervalTypes);
        }

        public IEnumerable<LinkedProcedureTemplate> CreateFrom(IEnumerable<LinkedProcedureItems> linkedProcedureItems, DateTime procedureDate)
        {
            // ToList copies the input, but the Select stays lazy, so each enumeration of the
            // result builds new templates and new occurrences.
            return linkedProcedureItems.ToList().Select(l => new LinkedProcedureTemplate()
            {
                ID = l.ProcedureLinks.ProcedureLinkID,
                ProcedureID = l.Procedure.ProcedureID,
                ProcedureDescription = l.Procedure.Description,
                LinkedProcedureID = l.LinkedProcedure.ProcedureID,
                LinkedProcedureDescription = l.LinkedProcedure.Description,
                HorseType = l.ProcedureLinks.TypeOfHorse,
                Comments = l.ProcedureLinks.Comments,
                ProviderID = l.LinkedProcedure.DefaultServiceProviderID,
                Occurence = OccurenceFactory.Create(l.ProcedureLinks, procedureDate)
            });
        }

        public static IEnumerable<IntervalType> GetIntervalTypes()
        {
            // The query is returned without being materialized, so each lookup by OccurenceFactory
            // enumerates it again.
            return (from pl in App.Data.TalrotoSql.ProcedureLinkIntervals
                    select new IntervalType()
                    {
                        Days = pl.Days,
                        ID = pl.ProcedureLinkIntervalId,
                        Months = pl.Months,
                        Name = pl.Name
                    });
        }
    }

    /// <summary>
    /// An occurrence on a fixed month and day that repeats every year. Equality and hashing use
    /// only Day and Month and ignore BaseDate and Description.
    /// </summary>
    public class DayOfYear : Occurence, IEquatable<DayOfYear>
    {
        public override string Description { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }

        public DayOfYear(int month, int day)
        {
            // Year 4 is a leap year, so 29 February can be built here for the description; an
            // invalid month or day throws ArgumentOutOfRangeException.
            var date = new DateTime(4, month, day);
            Day = day;
            Month = month;
            Description = $"On {date:dd MMMM}";
        }

        public DayOfYear(int month, int day, DateTime baseDate) : this(month, day)
        {
            BaseDate = baseDate;
        }

        public override DateTime ToDate()
        {
            // 29 Feb cannot be built in a common year, so the day is taken as 28 before the date
            // is built. For example, a base of 10 Mar 2023 gives 28 Feb 2023, which rolls to 28
            // Feb 2024 and then moves to 29 Feb 2024 because 2024 is a leap year.
            var isLeapYear23FebCase = Day == 29 && Month == 2;
            var day = Day;
            if (isLeapYear23FebCase)
            {
                day = 28;
            }

            // The comparison includes the time of day. With month 3, day 1 and a base of 1 Mar
            // 2023 at midnight, the date stays in 2023, but a base of 1 Mar 2023 at noon rolls it
            // to 1 Mar 2024.
            var adjustedDate = new DateTime(BaseDate.Year, Month, day);
            if (adjustedDate < BaseDate)
            {
                adjustedDate = adjustedDate.AddYears(1);
            }

            if (isLeapYear23FebCase && DateTime.IsLeapYear(adjustedDate.Year))
            {
                adjustedDate = adjustedDate.AddDays(1);
            }

            return adjustedDate;
        }

        /// <summary>
        /// Routes through the interface method; an argument that is not a DayOfYear becomes null
        /// and compares unequal.
        /// </summary>
        public override bool Equals(object obj) => ((IEquatable<DayOfYear>)this).Equals(obj as DayOfYear);

        bool IEquatable<DayOfYear>.Equals(DayOfYear other)
        {
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if ((object)other == null)
            {
                return false;
            }

            return Day.Equals(other.Day) &&
                Month.Equals(other.Month);
        }

        public override int GetHashCode()
        {
            // Equal Day and Month give equal hashes; for example, 1 March gives 1 + 3 * 3 = 10.
            return Day + Month * Month;
        }

        public static bool operator ==(DayOfYear a, DayOfYear b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(DayOfYear a, DayOfYear b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// A named interval unit with a day count and a month count, keyed by ID.
    /// </summary>
    public class IntervalType : IEquatable<IntervalType>
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Days { get; set; }
        public int Months { get; set; }

        public override bool Equals(object obj) => base.Equals(obj as IntervalType);

        /// <summary>
        /// Two instances are equal when ID, Name, Days and Months all match.
        /// </summary>
        public bool Equals(IntervalType other)
        {
            if ((object)other == (object)this)
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            return ID == other.ID && Name == other.Name && Days == other.Days && Months == other.Months;
        }

        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Base for all occurrences: ToDate computes a due date from BaseDate, and ToString shows the
    /// description.
    /// </summary>
    public abstract class Occurence
    {
        /// <summary>
        /// Set to the current date, with no time part, when the object is built; DayOfYear's base
        /// date constructor overwrites it.
        /// </summary>
        public DateTime BaseDate = DateTime.Today;
        public abstract string Description { get; set; }
        public abstract DateTime ToDate();

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy of the same runtime type, so a DayOfYear clones to
        /// a DayOfYear with the same fields and BaseDate.
        /// </summary>
        public virtual Occurence Clone()
        {
            return DirectCast<Occurence>(MemberwiseClone(), typeof(Occurence));
        }

        /// <summary>
        /// Throws ArgumentException when o is not an instance of type, which includes a null o, and
        /// InvalidCastException when a non-null o is not a T.
        /// </summary>
        private static T DirectCast<T>(object o, Type type) where T : class
        {
            if (!type.IsInstanceOfType(o))
            {
                throw new ArgumentException();
            }

            var value = o as T;
            if (value == null && o != null)
            {
                throw new InvalidCastException();
            }

            return value;
        }
    }

    public class OccurenceFactory
    {
        public IEnumerable<IntervalType> IntervalTypes { get; set; }
        public OccurenceFactory(IEnumerable<IntervalType> intervalTypes)
        {
            if (intervalTypes == null)
            {
                throw new ArgumentNullException(nameof(intervalTypes));
            }
            IntervalTypes = intervalTypes;
        }

        /// <summary>
        /// An interval is chosen only when OccursAfterIntervalID and OccursAfterIntervalCount are
        /// both above zero and the ID is found in IntervalTypes. Otherwise a set OccursOnDayMonth,
        /// where null counts as unset, gives a DayOfYear. A procedureDate of DateTime.MinValue
        /// means there is no base date, so the constructors without one are used.
        /// </summary>
        public Occurence Create(ProcedureLinks procedureLinking, DateTime procedureDate)
        {
            var intervalTypeID = procedureLinking.OccursAfterIntervalID ?? 0;
            var intervalCount = procedureLinking.OccursAfterIntervalCount ?? 0;
            if (intervalTypeID > 0 && intervalCount > 0)
            {
                var intervalType = IntervalTypes.FirstOrDefault(i => i.ID == intervalTypeID);
                if (intervalType != null)
                {
                    return procedureDate == DateTime.MinValue
                        ? new Interval(intervalType, intervalCount)
                        : new Interval(intervalType, intervalCount, procedureDate);
                }
            }

            var occursOnDayMonth = procedureLinking.OccursOnDayMonth ?? DateTime.MinValue;
            if (occursOnDayMonth != DateTime.MinValue)
            {
                return procedureDate == DateTime.MinValue
                    ? new DayOfYear(occursOnDayMonth.Month, occursOnDayMonth.Day)
                    : new DayOfYear(occursOnDayMonth.Month, occursOnDayMonth.Day, procedureDate);
            }

            return new Interval(procedureDate);
        }

        /// <summary>
        /// Makes the same choice as the other overload, but the interval branch checks only
        /// intervalTypeID, so a zero or negative intervalCount still produces an Interval.
        /// </summary>
        public Occurence Create(int intervalTypeID, int intervalCount, DateTime occursOnDayMonth, DateTime procedureDate)
        {
            if (intervalTypeID > 0)
            {
                var intervalType = IntervalTypes.FirstOrDefault(i => i.ID == intervalTypeID);
                if (intervalType != null)
                {
                    return procedureDate == DateTime.MinValue
                        ? new Interval(intervalType, intervalCount)
                        : new Interval(intervalType, intervalCount, procedureDate);
                }
            }

            if (occursOnDayMonth != DateTime.MinValue)
            {
                return procedureDate == DateTime.MinValue
                    ? new DayOfYear(occursOnDayMonth.Month, occursOnDayMonth.Day)
                    : new DayOfYear(occursOnDayMonth.Month, occursOnDayMonth.Day, procedureDate);
            }

            return new Interval(procedureDate);
        }
    }
}
