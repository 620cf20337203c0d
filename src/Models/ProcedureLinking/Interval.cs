/*
 * Models a follow-up date as Count repeats of an IntervalType (a days part and a months part)
 * counted from BaseDate, inherited from Occurence. ToDate and Description read only Count and
 * IntervalType, and both ignore anything assigned to Description. Equality treats every zero-count
 * interval as "Same day", and GetHashCode returns 0 for those so that equal intervals share a
 * hash.
 */
using System;
namespace AldeTro.Models.ProcedureLinking
{
    public class Interval : Occurence, IEquatable<Interval>
    {
        public IntervalType IntervalType { get; set; }
        public int Count { get; set; } 
        public int ProcedureID { get; set; }

        public override string Description
        {
            get
            {
                if(Count != 0)
                {
                    return string.Format("After {0} {1}", Count, IntervalType.Name);
                }
                else
                {
                    return "Same day";
                }
            }
            set
            {
                // The text is derived from Count and IntervalType; an assigned value is not stored.
            }
        }

        public Interval(IntervalType intervalType, int count)
        {
            // If intervalType is null nothing is set, so Count stays 0 and the interval reads as
            // "Same day".
            if (intervalType != null)
            {
                Count = count;
                IntervalType = intervalType;
            }
        }

        public Interval(IntervalType intervalType, int count, int procedureid)
        {
            if (intervalType != null)
            {
                Count = count;
                IntervalType = intervalType;
                ProcedureID = procedureid;
            }
        }

        public Interval(IntervalType intervalType, int count, DateTime baseDate) : this(intervalType, count)
        {
            BaseDate = baseDate;
        }

        public Interval(IntervalType intervalType, int count, int procedureid, DateTime baseDate) : this(intervalType, count, procedureid)
        {
            BaseDate = baseDate;
            ProcedureID = procedureid;
        }

        public Interval() : this(new IntervalType(), 0)
        {

        }

        public Interval(DateTime procedureDate) : this(new IntervalType(), 0, procedureDate)
        {
        }

        public override DateTime ToDate()
        {
            // Example: Days 7, Months 0, Count 2 gives 14 days and 0 months, so the result is
            // BaseDate plus 14 days.
            var days = IntervalType.Days * Count;
            var months = IntervalType.Months * Count;
            // Days are added before months, which can matter at the end of a month.
            return BaseDate.AddDays(days).AddMonths(months);
        }

        public bool Equals(Interval other)
        {
            return ((IEquatable<Interval>)this).Equals(other);
        }

        bool IEquatable<Interval>.Equals(Interval other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (ReferenceEquals(other, null)) return false;
            // Two zero-count intervals are equal whatever their IntervalType, because both mean
            // the same day.
            if (Count == 0 && other.Count == 0) return true;
            // IntervalType is compared with ==, not Equals.
            return (this.Count == other.Count && this.IntervalType == other.IntervalType);
        }

        public override int GetHashCode()
        {
            if (Count == 0) return 0;
            return Description.GetHashCode();
        }

        public static bool operator ==(Interval a, Interval b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(Interval a, Interval b)
        {
            return !(a == b);
        }
    }
}
