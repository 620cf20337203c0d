/*
 * Models an on/off flag for whether a horse has a procedure under a nomination. The flag is backed
 * by pending procedure records read from App.Data plus a caller-supplied array of procedure
 * history. Reading Value collects all non-expired matching items once and caches them. Turning the
 * flag on inserts a pending record, and turning it off expires the matching pending ones; each
 * write then invalidates the cache so the next read queries again. Subclasses supply only the
 * matching rule and how a new record is filled in. Any matching history item makes Editable false,
 * which blocks switching the flag off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talroto.Caching;
using AldeTro.Composites;
using AldeTro.Models.Procedures;

namespace AldeTro.Models.Vetting
{
    public abstract class ProcedureItemToggle
    {
        /// <summary>
        /// Supplied by the caller and searched as given on every cache rebuild; it is never
        /// reloaded here.
        /// </summary>
        private readonly ProcedureHistory[] ProcedureHistoryCache;
        /// <summary>
        /// Holds the matching items. After any Insert or Update it must be invalidated, or Value
        /// would keep reporting the old state.
        /// </summary>
        private readonly ICache<ProcedureItem[]> LazyProcedureItems;

        protected abstract void PrepareForInsert(ProcedurePending procedurePending);
        protected abstract bool MatchesThisToggle(ProcedureItem procedureItem);

        public static ProcedureItemToggle ForNomination(int horseID, int procedureID, int nominationID,
                                                        ProcedureHistory[] procedureHistoryCache)
        {
            return new NominationProcedureItemToggle(horseID, procedureID, nominationID, procedureHistoryCache);
        }

        /// <summary>
        /// This toggle matches any procedure ID in the set but cannot be switched on, because its
        /// PrepareForInsert throws NotSupportedException. The set is stored by reference, so later
        /// changes to it change what matches.
        /// </summary>
        public static ProcedureItemToggle ForNominationMulti(int horseID, HashSet<int> procedureIDs, int nominationID,
                                        ProcedureHistory[] procedureHistoryCache)
        {
            return new NominationMultiProcedureItemToggle(horseID, procedureIDs, nominationID, procedureHistoryCache);
        }

        public bool Value
        {
            get
            {
                return LazyProcedureItems.Value.Length > 0;
            }
            set
            {
                // Assigning the current value does nothing. Turning the flag on never adds a
                // second record, and turning it off with no matches writes nothing.
                if (value == Value)
                    return;

                if (value)
                    EnsureOn();
                else
                    EnsureOff();
            }
        }

        public bool Editable
        {
            // only true if there's no matching history item, otherwise can't be nuked
            get { return !LazyProcedureItems.Value.Any(i => i is ProcedureHistoryItem); }
        }

        protected ProcedureItemToggle(ProcedureHistory[] procedureHistoryCache)
        {
            ProcedureHistoryCache = procedureHistoryCache;
            LazyProcedureItems = Cache.Create(() => FindProcedureItems().ToArray());
        }

        /// <summary>
        /// Returns false without changing anything when a history item matches. In that state Value
        /// is already true, so in practice only switching off is refused.
        /// </summary>
        public bool TrySetValue(bool newValue)
        {
            if (!Editable)
                return false;

            Value = newValue;
            return true;
        }

        private void ResetLazyProcedureItems()
        {
            LazyProcedureItems.Invalidate();
        }

        private void EnsureOn()
        {
            // Checks the cache again, so a call made while matching items exist inserts nothing.
            if (LazyProcedureItems.Value.Length == 0)
            {
                var pp = ProcedurePending.CreateWithAmbientSettings();

                PrepareForInsert(pp);

                // The record takes ambient settings first and the subclass's values second. The
                // horse, procedure and nomination IDs set by the subclass therefore override any
                // ambient values for those fields.
                var updatedPP = App.Data.ProcedurePendingManager.Insert(pp);

                new ProcedurePendingItem(updatedPP);

                ResetLazyProcedureItems();
            }
        }

        private void EnsureOff()
        {
            if (!Editable)
                throw new InvalidOperationException("Toggle cannot be unticked.");

            // The cast to ProcedurePendingItem holds because the Editable check above rules out
            // history items in this list. Expiring a record, rather than deleting it, is what
            // drops it from later searches, since FindProcedureItems skips expired records.
            foreach (ProcedurePendingItem item in LazyProcedureItems.Value)
            {
                App.Data.ProcedurePendingManager.Update(item.ProcedurePending,
                    pp => pp.Expired = true);
            }

            ResetLazyProcedureItems();
        }

        /// <summary>
        /// Runs lazily on each cache rebuild, yielding pending records before history records and
        /// skipping expired ones in both. The ToArray call in the constructor's cache factory
        /// forces the full pass.
        /// </summary>
        private IEnumerable<ProcedureItem> FindProcedureItems()
        {
            foreach (var pp in App.Data.TalrotoSql.ProceduresPending)
            {
                var item = new ProcedurePendingItem(pp);

                if (!pp.Expired && MatchesThisToggle(item))
                    yield return item;
            }

            // note: history items are used as we don't ever allow fiddling with existing PP for the current user (see: Editable)
            foreach (var ph in ProcedureHistoryCache)
            {
                var phi = new ProcedureHistoryItem(ph);

                if (!ph.Expired && MatchesThisToggle(phi))
                    yield return phi;
            }
        }

        private sealed class NominationProcedureItemToggle : ProcedureItemToggle
        {
            public int HorseID { get; }
            public int ProcedureID { get; }
            public int NominationID { get; }

            internal NominationProcedureItemToggle(int horseID, int procedureID, int nominationID,
                                                   ProcedureHistory[] procedureHistoryCache)
                : base(procedureHistoryCache)
            {
                HorseID = horseID;
                ProcedureID = procedureID;
                NominationID = nominationID;
            }

            protected override void PrepareForInsert(ProcedurePending procedurePending)
            {
                procedurePending.HorseID = HorseID;
                procedurePending.ProcedureID = ProcedureID;
                procedurePending.NominationID = NominationID;
            }

            /// <summary>
            /// A match requires all three IDs to be equal.
            /// </summary>
            protected override bool MatchesThisToggle(ProcedureItem procedureItem)
            {
                return procedureItem.HorseID == HorseID &&
                        procedureItem.ProcedureID == ProcedureID &&
                          procedureItem.NominationID == NominationID;
            }
        }

        private sealed class NominationMultiProcedureItemToggle : ProcedureItemToggle
        {
            public int HorseID { get; }
            public HashSet<int> ProcedureIDs { get; }
            public int NominationID { get; }

            internal NominationMultiProcedureItemToggle(int horseID, HashSet<int> procedureIDs, int nominationID,
                                                   ProcedureHistory[] procedureHistoryCache) : base(procedureHistoryCache)
            {
                HorseID = horseID;
                ProcedureIDs = procedureIDs;
                NominationID = nominationID;
            }

            protected override void PrepareForInsert(ProcedurePending procedurePending)
            {
                throw new NotSupportedException("Multi-procedure toggle cannot create new procedures.");
            }

            protected override bool MatchesThisToggle(ProcedureItem procedureItem)
            {
                return procedureItem.HorseID == HorseID &&
                        this.ProcedureIDs.Contains(procedureItem.ProcedureID) &&
                          procedureItem.NominationID == NominationID;
            }
        }
    }
}
