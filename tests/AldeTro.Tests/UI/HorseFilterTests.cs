/*
 * Each test gets a cache database in a fresh temp file and four six-year-old northern-hemisphere
 * mares, with horses 1 to 4 in paddocks 5, 6, 7 and 5. Each test adds its own rows and checks
 * which HorseIDs a filter keeps, in input order. The cache rows and the horses' own fields
 * together decide the result.
 */
using System;
using System.IO;
using System.Linq;
using AldeTro.Composites;
using AldeTro.Data.DataContext;
using AldeTro.Models.Filters.Horses;
using Xunit;

namespace AldeTro.Tests.UI
{
    public class HorseFilterTests : IDisposable
    {
        readonly string DatabasePath = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid() + ".db");
        readonly TalrotoSqlEntityContext Cache;
        readonly Horse[] Horses;

        public HorseFilterTests()
        {
            Cache = new TalrotoSqlEntityContext(DatabasePath);
            // The shared defaults let every horse pass unless a test changes the one field it
            // checks.
            Horses = Enumerable.Range(1, 4).Select(id => new Horse { HorseID = id, Hemisphere = "N", Sex = "Mare", DOB = DateTime.Today.AddYears(-6) }).ToArray();

            Cache.HorsePaddocks.Insert(new HorsePaddock { HorseID = 1, PaddockID = 5 });
            Cache.HorsePaddocks.Insert(new HorsePaddock { HorseID = 2, PaddockID = 6 });
            Cache.HorsePaddocks.Insert(new HorsePaddock { HorseID = 3, PaddockID = 7 });
            Cache.HorsePaddocks.Insert(new HorsePaddock { HorseID = 4, PaddockID = 5 });
        }

        public void Dispose()
        {
            Cache.Dispose();
            File.Delete(DatabasePath);
        }

        /// <summary>
        /// Order is kept so the assertions compare exact sequences.
        /// </summary>
        static int[] IDs(System.Collections.Generic.IEnumerable<Horse> horses) => horses.Select(h => h.HorseID).ToArray();

        [Fact]
        public void MeetingKeepsHorsesWithAnUnexpiredNominationAtTheMeeting()
        {
            Cache.Races.Insert(new Race { RaceID = 31, MeetingID = 10 });
            Cache.Races.Insert(new Race { RaceID = 32, MeetingID = 10 });
            Cache.Races.Insert(new Race { RaceID = 41, MeetingID = 11 });
            Cache.Nominations.Insert(new Nomination { NominationID = 1, RaceID = 31, HorseID = 1 });
            Cache.Nominations.Insert(new Nomination { NominationID = 2, RaceID = 32, HorseID = 2, Expired = true });
            Cache.Nominations.Insert(new Nomination { NominationID = 3, RaceID = 41, HorseID = 3 });
            Cache.Nominations.Insert(new Nomination { NominationID = 4, RaceID = 32, HorseID = 4 });

            // Meeting 10 holds races 31 and 32. Horse 1 is nominated through race 31 and horse 4
            // through race 32. Horse 2's nomination is expired, and horse 3 is nominated only at
            // meeting 11.
            Assert.Equal(new[] { 1, 4 }, IDs(new MeetingFilter(Cache, 10).Filter(Horses)));
        }

        [Fact]
        public void PaddockKeepsHorsesInTheListedPaddocks()
        {
            // The comma-and-space list is read as paddocks 5 and 7: horses 1 and 4 are in 5, and
            // horse 3 is in 7.
            Assert.Equal(new[] { 1, 3, 4 }, IDs(new PaddockFilter(Cache, "5, 7").Filter(Horses)));
        }

        [Fact]
        public void LedgerKeepsHorsesAtItsLocationsAndHorsesWithoutOne()
        {
            Cache.Locations.Insert(new Location { LocationID = 100, HorseID = 1, FromID = 900 });
            Cache.Locations.Insert(new Location { LocationID = 101, HorseID = 2, FromID = 901 });
            Horses[0].CurrentLocationID = 100;
            Horses[1].CurrentLocationID = 101;
            Horses[2].CurrentLocationID = 102;

            // Trace: horse 1's location 100 comes from 900, so it is kept. Horse 2's location
            // comes from 901, so it is dropped. Horse 3 points at location 102, which has no row,
            // so it is dropped. Horse 4 has no current location, so it is kept.
            Assert.Equal(new[] { 1, 4 }, IDs(new LedgerFilter(Cache, 900).Filter(Horses)));
        }

        [Fact]
        public void SecurityAppliesEachNonEmptyAllowedList()
        {
            Horses[1].Sex = "GELDING";
            Horses[3].DOB = DateTime.Today.AddYears(-1).AddDays(-1);
            // The empty breed and type lists impose nothing. Lowercase "mare" still admits Sex
            // "Mare", and the barn IDs are matched against paddocks.
            App.Data.Config = new AldeTroUserSettings
            {
                AllowedBarnIDs = new[] { 5, 6 },
                AllowedHorseAges = new[] { "3 y/o and over" },
                AllowedHorseSexes = new[] { "mare" },
                AllowedHorseBreeds = new string[0],
                AllowedHorseTypes = new string[0],
            };

            // 2 is a gelding, 3 is in paddock 7, 4 is a yearling.
            Assert.Equal(new[] { 1 }, IDs(new SecurityFilter(Cache).Filter(Horses)));
        }
    }
}
