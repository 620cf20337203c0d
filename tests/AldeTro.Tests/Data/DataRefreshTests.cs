using System;
using System.Linq;
using System.Threading.Tasks;
using AldeTro.Composites;
using AldeTro.Models.Filters.People;
using AldeTro.Models.Meetings;
using Xunit;

namespace AldeTro.Tests.Data
{
    /// <summary>
    /// Rows stored the way the web refresh stores them, then loaded by the local refresh of
    /// AldeTroData, and read by the models and filters that rest on them.
    /// </summary>
    public class DataRefreshTests : IDisposable
    {
        readonly LocalData Local = new LocalData();

        public void Dispose() => Local.Dispose();

        [Fact]
        public async Task LocalRefreshLoadsTheCachedTablesTheWebRefreshStored()
        {
            var data = await Local.RefreshAsync(context =>
            {
                context.People.Cache.SetDatabaseAndMemory(new[] { new Person { PersonID = 7, DisplayName = "Lee, Ann", PreferredCommID = 2, CurrentPerson = true } });
                context.Parms.Cache.SetDatabaseAndMemory(new[] { new Parm { PersonID = 7, Season = 2024, SouthernHemisphere = true, AppVersion = "5.1" } });
                context.Paddocks.Cache.SetDatabaseAndMemory(new[] { new Paddock { PaddockID = 4, PaddockName = "Back", LocationID = 7 } });
                context.Procedures.Cache.SetDatabaseAndMemory(new[]
                {
                    new Procedure { ProcedureID = 30, Description = "Float", IsMovement = true },
                    new Procedure { ProcedureID = 31, Description = "Float back", LinkedProcedureID = 30, Amount = 12.5m },
                });
            });

            var sql = data.TalrotoSql;
            Assert.Equal("Lee, Ann", sql.People.Find(7).DisplayName);
            Assert.Equal(2, sql.People.Find(7).PreferredCommID);
            Assert.Equal(2024, sql.Parms.Find(7).Season);
            Assert.True(sql.Parms.Find(7).SouthernHemisphere);
            Assert.Equal(7, sql.Paddocks.Find(4).LocationID);
            Assert.True(sql.Procedures.Find(30).IsMovement);
            Assert.Null(sql.Procedures.Find(30).LinkedProcedureID);
            Assert.Equal(30, sql.Procedures.Find(31).LinkedProcedureID);
            Assert.Equal(12.5m, sql.Procedures.Find(31).Amount);
        }

        [Fact]
        public async Task MeetingsAreThoseFromTheStartDateWithALiveNominationOfACurrentHorseAtARisaTrack()
        {
            var start = new DateTime(2025, 3, 1);
            var data = await Local.RefreshAsync(context =>
            {
                context.Horses.Cache.SetDatabaseAndMemory(new[]
                {
                    new Horse { HorseID = 1, Name = "Alpha", CurrentHorse = true },
                    new Horse { HorseID = 2, Name = "Bravo", CurrentHorse = true },
                    new Horse { HorseID = 3, Name = "Gone", CurrentHorse = true, Expired = true },
                    new Horse { HorseID = 4, Name = "Spelling" },
                });
                context.Places.InsertAll(new[]
                {
                    new Place { PlaceID = 100, PlaceName = "Flemington", RisaImport = true },
                    new Place { PlaceID = 101, PlaceName = "Old track", RisaImport = true, Expired = true },
                    new Place { PlaceID = 102, PlaceName = "Picnic", },
                });
                // Meeting ID, date, track, stage; one race each, raced by the horses given.
                var meetings = new (int id, DateTime date, int track, string stage, int[] horses, bool expiredNomination)[]
                {
                    (1, start, 100, "Acceptances", new[] { 1, 2 }, false),
                    (2, start.AddDays(3), 100, "finalfields", new[] { 2 }, false),
                    (3, start, 100, "Nominations", new[] { 1 }, false),
                    (4, start.AddDays(-1), 100, "Acceptances", new[] { 1 }, false),
                    (5, start, 101, "Acceptances", new[] { 1 }, false),
                    (6, start, 102, "Acceptances", new[] { 1 }, false),
                    (7, start, 100, "Acceptances", new[] { 3, 4 }, false),
                    (8, start, 100, "Acceptances", new[] { 1 }, true),
                    (9, start, 100, "", new[] { 1 }, false),
                };
                foreach (var m in meetings)
                {
                    context.Meetings.Insert(new Meeting { MeetingID = m.id, MeetingDate = m.date, TrackID = m.track, State = m.stage });
                    context.Races.Insert(new Race { RaceID = m.id * 10, MeetingID = m.id, RaceNumber = 1 });
                    foreach (var horseID in m.horses)
                        context.Nominations.Insert(new Nomination { NominationID = m.id * 10 + horseID, RaceID = m.id * 10, HorseID = horseID, Expired = m.expiredNomination });
                }
            });

            var found = new MeetingModel(data).GetMeetings(start).ToArray();

            Assert.Equal(new[] { 1, 2 }, found.Select(i => i.Meeting.MeetingID).OrderBy(id => id));
            Assert.All(found, i => Assert.Equal("Flemington", i.Track.PlaceName));
        }

        [Fact]
        public async Task PersonFilterKeepsCurrentUnexpiredClientsOfTheAccountManager()
        {
            var data = await Local.RefreshAsync(context =>
            {
                context.AccountManagerClients.InsertAll(new[]
                {
                    new AccountManagerClient { AccountManager = "Kim", ClientID = 1 },
                    new AccountManagerClient { AccountManager = "Kim", ClientID = 2 },
                    new AccountManagerClient { AccountManager = "Kim", ClientID = 3 },
                    new AccountManagerClient { AccountManager = "Lou", ClientID = 4 },
                });
            });
            var people = new[]
            {
                new Person { PersonID = 1, CurrentPerson = true },
                new Person { PersonID = 2, CurrentPerson = true, Expired = true },
                new Person { PersonID = 3 },
                new Person { PersonID = 4, CurrentPerson = true },
                new Person { PersonID = 5, CurrentPerson = true },
            };

            var forKim = new PersonFilterBuilder(data) { AccountManager = "Kim" }.Build().Filter(people);
            var forAnyone = new PersonFilterBuilder(data).Build().Filter(people);

            Assert.Equal(new[] { 1 }, forKim.Select(p => p.PersonID));
            Assert.Equal(new[] { 1, 4, 5 }, forAnyone.Select(p => p.PersonID));
        }
    }
}
