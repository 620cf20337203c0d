using System;
using System.Collections.Generic;

namespace AldeTro.UI.HorseList
{
    /// <summary>
    /// Each static instance pairs a list title, a comparer and a FirstLetterSelector that gives the
    /// group header text for an item; the comparers break ties on name so the order is stable among
    /// equal keys.
    /// </summary>
    public sealed class HorseOrderBy : UI.ViewBy.OrderBy<Horse, HorseListItemTemplate>
    {
        private sealed class AgeComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int xAge = x.Entity.GetAgeNumeric();
                int yAge = y.Entity.GetAgeNumeric();

                if (xAge > yAge) return 1;
                if (xAge < yAge) return -1;

                // Horse names don't need to be unique, so we must sort by name as well if the ages are the same.
                return string.Compare(x.Entity.Name, y.Entity.Name, true);
            }
        }

        private sealed class CurrentStatusComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare(x.Entity.CurrentStatus, y.Entity.CurrentStatus, true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class CurrentStatusDateComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = DateTime.Compare(x.Entity.CurrentStatusDate, y.Entity.CurrentStatusDate);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class DamComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare(x.Entity.Dam, y.Entity.Dam, true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class LocationStatusComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                // Items without IHaveLocationStatus give null, and string.Compare sorts null
                // before any string, so those items group first.
                compareResult = string.Compare((x as IHaveLocationStatus)?.GetLocationStatusDescription(), (y as IHaveLocationStatus)?.GetLocationStatusDescription(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class LotComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                // Items that do not implement IHaveHorseSale get a null lot, and Nullable.Compare
                // sorts a null lot before any lot, so those items group first.
                int? xKey = (x as IHaveHorseSale)?.GetHorseSaleLot();
                int? yKey = (y as IHaveHorseSale)?.GetHorseSaleLot();

                // For example lots 12 and 7 return 1, and lot 12 against a null lot also
                // returns 1, so null lots are kept at the start consistently.
                int lotCompare = Nullable.Compare(xKey, yKey);
                if (lotCompare != 0) return lotCompare;

                // The lots might be the same, so sort by name as well.
                return string.Compare(x.Entity.Name, y.Entity.Name, true);
            }
        }

        private sealed class ManagingOwnerComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare((x as IHaveManagingOwner)?.GetManagingOwnerName(), (y as IHaveManagingOwner)?.GetManagingOwnerName(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class NameComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y) => string.Compare(x.Entity.Name, y.Entity.Name, true);
        }

        private sealed class PaddockComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare((x as IHavePaddock)?.GetPaddockName(), (y as IHavePaddock)?.GetPaddockName(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class ProcedureDateComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                // A missing procedure history or date is treated as DateTime.MinValue, so those
                // items sort before every dated item.
                compareResult = DateTime.Compare((x as IHaveProcedureHistory)?.GetProcedureDate() ?? DateTime.MinValue, (y as IHaveProcedureHistory)?.GetProcedureDate() ?? DateTime.MinValue);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }


        private class ProcedureDescriptionComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare((x as IHaveProcedure)?.GetProcedureDescription(), (y as IHaveProcedure)?.GetProcedureDescription(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class PropertyComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare((x as IHaveProperty)?.GetPropertyName(), (y as IHaveProperty)?.GetPropertyName(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class SireComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare(x.Entity.Sire, y.Entity.Sire, true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class StallionComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult; compareResult = string.Compare((x as IHaveStallionBooking)?.GetStallionName(), (y as IHaveStallionBooking)?.GetStallionName(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class StudCategoryComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare((x as IHaveStudCategory)?.GetStudCategoryDescription(), (y as IHaveStudCategory)?.GetStudCategoryDescription(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class TrainerComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare((x as IHaveTrainer)?.GetTrainerName(), (y as IHaveTrainer)?.GetTrainerName(), true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private sealed class TypeOfHorseComparer : IComparer<HorseListItemTemplate>
        {
            public int Compare(HorseListItemTemplate x, HorseListItemTemplate y)
            {
                int compareResult;
                compareResult = string.Compare(x.Entity.TypeOfHorse, y.Entity.TypeOfHorse, true);

                if (compareResult == 0)
                {
                    // Horse names don't need to be unique, so we must sort by name as well if the first condition is the same.
                    compareResult = string.Compare(x.Entity.Name, y.Entity.Name, true);
                }

                return compareResult;
            }
        }

        private HorseOrderBy() { }

        /// <summary>
        /// Age groups use the age text while the comparer uses the numeric age, so headers follow
        /// the numeric order.
        /// </summary>
        public static readonly HorseOrderBy Age = new HorseOrderBy { Title = "Age", Comparer = new AgeComparer(), FirstLetterSelector = i => i.Entity.GetAgeText() };
        public static readonly HorseOrderBy CurrentStatus = new HorseOrderBy { Title = "Current status", Comparer = new CurrentStatusComparer(), FirstLetterSelector = i => i.Entity.CurrentStatus.IfEmpty("-") };
        public static readonly HorseOrderBy CurrentStatusDate = new HorseOrderBy { Title = "Status date", Comparer = new CurrentStatusDateComparer(), FirstLetterSelector = i => i.Entity.CurrentStatusDate.ToYYMM().IfEmpty("-") };
        public static readonly HorseOrderBy Dam = new HorseOrderBy { Title = "Dam", Comparer = new DamComparer(), FirstLetterSelector = i => i.Entity.Dam.GetFirstLetter() };
        /// <summary>
        /// GetFirstLetter is called on the description itself, so a null description reaches it
        /// even when the item implements the interface.
        /// </summary>
        public static readonly HorseOrderBy Location = new HorseOrderBy { Title = "Location", Comparer = new LocationStatusComparer(), FirstLetterSelector = i => (i as IHaveLocationStatus)?.GetLocationStatusDescription().GetFirstLetter() };
        /// <summary>
        /// Every lot item shares the single header "-", so the lot order gives no group breaks.
        /// </summary>
        public static readonly HorseOrderBy Lot = new HorseOrderBy { Title = "Lot", Comparer = new LotComparer(), FirstLetterSelector = _ => "-" };
        public static readonly HorseOrderBy ManagingOwner = new HorseOrderBy { Title = "Owner", Comparer = new ManagingOwnerComparer(), FirstLetterSelector = i => (i as IHaveManagingOwner)?.GetManagingOwnerName().GetFirstLetter() };
        /// <summary>
        /// The title is built when the class is first touched, so App.Data.Config must already be
        /// loaded by then.
        /// </summary>
        public static readonly HorseOrderBy Name = new HorseOrderBy { Title = App.Data.Config.AnimalType() + " name", Comparer = new NameComparer(), FirstLetterSelector = i => i.Entity.Name.GetFirstLetter() };
        public static readonly HorseOrderBy Paddock = new HorseOrderBy { Title = "Paddock", Comparer = new PaddockComparer(), FirstLetterSelector = i => (i as IHavePaddock)?.GetPaddockName().GetFirstLetter() };
        public static readonly HorseOrderBy ProcedureDate = new HorseOrderBy { Title = "Procedure date", Comparer = new ProcedureDateComparer(), FirstLetterSelector = i => (i as IHaveProcedureHistory)?.GetProcedureDate().ToYYMM().IfEmpty("-") };
        /// <summary>
        /// The full procedure description is the header here rather than its first letter, so each
        /// distinct description gets its own group.
        /// </summary>
        public static readonly HorseOrderBy ProcedureDescription = new HorseOrderBy { Title = "Procedure", Comparer = new ProcedureDescriptionComparer(), FirstLetterSelector = i => (i as IHaveProcedure)?.GetProcedureDescription() };
        public static readonly HorseOrderBy PropertyName = new HorseOrderBy { Title = "Property", Comparer = new PropertyComparer(), FirstLetterSelector = i => (i as IHaveProperty)?.GetPropertyName().GetFirstLetter() };
        public static readonly HorseOrderBy Sire = new HorseOrderBy { Title = "Sire", Comparer = new SireComparer(), FirstLetterSelector = i => i.Entity.Sire.GetFirstLetter() };
        /// <summary>
        /// As with procedures, each distinct stallion name is its own group header.
        /// </summary>
        public static readonly HorseOrderBy Stallion = new HorseOrderBy { Title = "Stallion", Comparer = new StallionComparer(), FirstLetterSelector = i => (i as IHaveStallionBooking)?.GetStallionName() };
        public static readonly HorseOrderBy StudCategory = new HorseOrderBy { Title = "Stud category", Comparer = new StudCategoryComparer(), FirstLetterSelector = i => (i as IHaveStudCategory)?.GetStudCategoryDescription().IfEmpty("-") };
        public static readonly HorseOrderBy Trainer = new HorseOrderBy { Title = "Trainer", Comparer = new TrainerComparer(), FirstLetterSelector = i => (i as IHaveTrainer)?.GetTrainerName().GetFirstLetter() };
        public static readonly HorseOrderBy TypeOfHorse = new HorseOrderBy { Title = "Type", Comparer = new TypeOfHorseComparer(), FirstLetterSelector = i => i.Entity.TypeOfHorse.IfEmpty("-") };
    }
}
