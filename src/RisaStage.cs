/*
 * Models the stages a race moves through as a closed set of singleton values around a private
 * enum. Stages can be parsed from text, compared by order and tested for equality. Parse maps a
 * name onto the matching static instance. Ordering, equality and hashing all use the underlying
 * enum value, so they never depend on instance identity.
 */
using System;

namespace AldeTro
{
    /// <summary>
    ///     Std. implementation of a stage with operations e.g. IComparable.
    /// </summary>
    public sealed class RisaStage : IEquatable<RisaStage>, IComparable<RisaStage>
    {
        // Sorted into stage order.
        private enum InternalRisaStage
        {
            /// <summary>
            /// These numeric values set the stage order used by CompareTo and the comparison
            /// operators, so renumbering or inserting a member changes every ordering result.
            /// Undefined has no public instance.
            /// </summary>
            Undefined    = 0,
            Nominations  = 1,
            Weights      = 2,
            Acceptances  = 3,
            FinalFields  = 4,
            InterimResults = 5,
            Results = 6,
            Cancelled = 7,
            Abandoned = 8
        }

        /// <summary>
        /// This is the only state, and it fixes both equality and position in the ordering.
        /// </summary>
        private InternalRisaStage InternalStage { get; }

        /// <summary>
        /// Each stage is created once here, and Parse hands back these same instances.
        /// </summary>
        public static RisaStage Nominations { get; } = new RisaStage(InternalRisaStage.Nominations);

        public static RisaStage Weights { get; } = new RisaStage(InternalRisaStage.Weights);

        public static RisaStage Acceptances { get; } = new RisaStage(InternalRisaStage.Acceptances);

        public static RisaStage FinalFields { get; } = new RisaStage(InternalRisaStage.FinalFields);

        public static RisaStage InterimResults { get; } = new RisaStage(InternalRisaStage.InterimResults);

        public static RisaStage Results { get; } = new RisaStage(InternalRisaStage.Results);

        public static RisaStage Cancelled { get; } = new RisaStage(InternalRisaStage.Cancelled);

        public static RisaStage Abandoned { get; } = new RisaStage(InternalRisaStage.Abandoned);

        public bool IsAcceptancesOrFinalFields
        {
            get { return this.InternalStage == InternalRisaStage.Acceptances || this.InternalStage == InternalRisaStage.FinalFields; }
        }

        public bool IsInterimResultsOrResults
        {
            get { return this.InternalStage == InternalRisaStage.InterimResults || this.InternalStage == InternalRisaStage.Results; }
        }


        // Hidden constructor forces callers to use the above enumerators.
        private RisaStage(InternalRisaStage stage)
        {
            this.InternalStage = stage;
        }


        /// <summary>
        /// Accepts a stage name ignoring case, so "finalfields" yields FinalFields. Null or empty
        /// input throws InvalidOperationException. Other unmatched input, including "Undefined",
        /// throws ArgumentException.
        /// </summary>
        public static RisaStage Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException("value");
            }

            InternalRisaStage stage = InternalRisaStage.Undefined;
            // Enum.TryParse also accepts numeric strings. "3" yields Acceptances, while "0" or
            // "42" parse but match no case, so they reach the ArgumentException.
            if (Enum.TryParse<InternalRisaStage>(value, true, out stage))
            {
                switch (stage)
                {
                    case InternalRisaStage.Nominations:
                        return RisaStage.Nominations;

                    case InternalRisaStage.Weights:
                        return RisaStage.Weights;

                    case InternalRisaStage.Acceptances:
                        return RisaStage.Acceptances;

                    case InternalRisaStage.FinalFields:
                        return RisaStage.FinalFields;

                    case InternalRisaStage.InterimResults:
                        return RisaStage.InterimResults;

                    case InternalRisaStage.Results:
                        return RisaStage.Results;

                    case InternalRisaStage.Cancelled:
                        return RisaStage.Cancelled;

                    case InternalRisaStage.Abandoned:
                        return RisaStage.Abandoned;
                }
            }

            throw new ArgumentException("'" + value + "' is not a valid RISA stage.");
        }

        /// <summary>
        /// A null other sorts first, so any stage compares greater than null. Otherwise the enum
        /// values decide, so Weights against Results gives a negative result.
        /// </summary>
        public int CompareTo(RisaStage other)
        {
            if (other == null)
            {
                return 1;
            }

            int x = (int) this.InternalStage;
            int y = (int) other.InternalStage;

            return x.CompareTo(y);
        }

        /// <summary>
        /// This null check uses the overloaded == operator, which handles a null right side through
        /// ReferenceEquals.
        /// </summary>
        public bool Equals(RisaStage other)
        {
            if (other == null)
            {
                return false;
            }

            return this.InternalStage == other.InternalStage;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RisaStage);
        }

        /// <summary>
        /// Hashes the enum value, which matches Equals, so equal stages land in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.InternalStage.GetHashCode();
        }

        public override string ToString()
        {
            // Returns the enum member name, such as "InterimResults", which Parse accepts back.
            return this.InternalStage.ToString();
        }

        /// <summary>
        /// The ordering operators throw ArgumentNullException for a null side, whereas CompareTo
        /// and == accept null.
        /// </summary>
        public static bool operator >(RisaStage x, RisaStage y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            if (y == null)
            {
                throw new ArgumentNullException("y");
            }

            return (int)x.InternalStage > (int)y.InternalStage;
        }

        public static bool operator <(RisaStage x, RisaStage y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            if (y == null)
            {
                throw new ArgumentNullException("y");
            }

            return (int)x.InternalStage < (int)y.InternalStage;
        }

        public static bool operator >=(RisaStage x, RisaStage y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            if (y == null)
            {
                throw new ArgumentNullException("y");
            }

            return (int)x.InternalStage >= (int)y.InternalStage;
        }

        public static bool operator <=(RisaStage x, RisaStage y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            if (y == null)
            {
                throw new ArgumentNullException("y");
            }

            return (int)x.InternalStage <= (int)y.InternalStage;
        }

        /// <summary>
        /// ReferenceEquals avoids calling this operator recursively. Two nulls are equal, and one
        /// null against a stage is not.
        /// </summary>
        public static bool operator ==(RisaStage x, RisaStage y)
        {
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }

            if (ReferenceEquals(y, null))
            {
                return false;
            }

            return x.InternalStage == y.InternalStage;
        }

        public static bool operator !=(RisaStage x, RisaStage y)
        {
            return !(x == y);
        }
    }
}
