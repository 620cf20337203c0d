/*
 * Creates one instance of each horse list view over a shared data context and exposes them both as
 * named properties and as the All sequence. Every view receives the same context, so their lookups
 * read the same data. All yields the twelve views in a fixed order, with the non-current view
 * last.
 */
using System;
using System.Collections.Generic;
using AldeTro.UI.HorseList.ViewBys;

namespace AldeTro.UI.HorseList
{
    using ViewBys;

    public class HorseViewByFactory
    {
        public HorseViewBy AllHorsesOwners { get; }
        public HorseViewBy AllHorsesLocations { get; }
        public HorseViewBy HorsesInWork { get; }
        public HorseViewBy HorsesOnFarm { get; }
        public HorseViewBy HorsesSpellingOrTraining { get; }
        public HorseViewBy HorsesAndBrands { get; }
        public HorseViewBy OurHorses { get; }
        public HorseViewBy HorsesBookedThisSeason { get; }
        public HorseViewBy HorsesByLot { get; }
        public HorseViewBy HorsesNickname { get; }
        public HorseViewBy HorsesLastProcedure { get; }

        /// <summary>
        /// This is the only view with a setter. Whatever is assigned to it, including null, is what
        /// All yields last.
        /// </summary>
        public HorseViewBy NonCurrentHorses { get; set; }

        /// <summary>
        /// The sequence is lazy and reads the properties again on each enumeration, so a replaced
        /// NonCurrentHorses appears on the next pass.
        /// </summary>
        public IEnumerable<HorseViewBy> All
        {
            get
            {
                yield return AllHorsesOwners;
                yield return AllHorsesLocations;
                yield return HorsesInWork;
                yield return HorsesOnFarm;
                yield return HorsesSpellingOrTraining;
                yield return HorsesAndBrands;
                yield return OurHorses;
                yield return HorsesBookedThisSeason;
                yield return HorsesByLot;
                yield return HorsesNickname;
                yield return HorsesLastProcedure;
                yield return NonCurrentHorses;
            }
        }

        public HorseViewByFactory(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
        {
            // Checking here makes a null context fail before any view is constructed.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            AllHorsesOwners = new HorsesAndManagingOwnersViewBy(context);
            AllHorsesLocations = new HorsesLocationsViewBy(context);
            HorsesInWork = new HorsesInWorkViewBy(context);
            HorsesOnFarm = new HorsesOnFarmViewBy(context);
            HorsesSpellingOrTraining = new HorsesSpellingOrTrainingViewBy(context);
            HorsesAndBrands = new HorsesAndBrandsViewBy(context);
            OurHorses = new OurHorsesViewBy(context);
            HorsesBookedThisSeason = new HorsesBookedThisSeasonViewBy(context);
            HorsesByLot = new HorsesByLotViewBy(context);
            HorsesNickname = new HorsesNickname(context);
            HorsesLastProcedure = new HorsesLastProcedure(context);
            NonCurrentHorses = new NonCurrentHorsesViewBy(context);
        }
    }
}
