/*
 * Seeds a throwaway database through LocalData with horses, tracks and nine one-race meetings. It
 * then runs the local refresh and checks which meetings MeetingModel.GetMeetings returns from a
 * start date. Meetings 1 and 2 are the two the test expects back; each other meeting fails one
 * condition that the model must reject.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AldeTro.Composites;
using AldeTro.Models.Meetings;
using Xunit;

namespace AldeTro.Tests.Data
{
    /// <summary>
    /// Rows stored the way the web refresh stores them, then loaded by the local refresh of
    /// AldeTroData, and read by the model that rests on them.
    /// </summary>
    public class DataRefreshTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own LocalData
        /// folder, and Dispose removes it.
        /// </summary>
        readonly LocalData Local = new LocalData();

        public void Dispose() => Local.Dispose();

        [Fact]
        public async Task MeetingsAreThoseFromTheStartDateWithALiveNominationOfACurrentHorseAtARisaTrack()
        {
            var start = new DateTime(2025, 3, 1);
            var data = await Local.RefreshAsync(context =>
            {
                // Horse 3 is current but expired, and horse 4 is not current, so meeting 7, raced
                // only by them, has no qualifying nomination.
                context.Horses.Cache.SetDatabaseAndMemory(new[]
                {
                    new Horse { HorseID = 1, Name = "Alpha", CurrentHorse = true },
                    new Horse { HorseID = 2, Name = "Bravo", CurrentHorse = true },
                    new Horse { HorseID = 3, Name = "Gone", CurrentHorse = true, Expired = true },
                    new Horse { HorseID = 4, Name = "Spelling" },
                });
                // Place 101 is expired and place 102 lacks RisaImport, which rules out meetings 5
                // and 6.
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
                // Race IDs are the meeting ID times 10, and nomination IDs add the horse ID. For
                // example, meeting 2's race is 20 and horse 2's nomination in it is 22, so with
                // horse IDs below 10 no keys collide.
                foreach (var m in meetings)
                {
                    context.Meetings.Insert(new Meeting { MeetingID = m.id, MeetingDate = m.date, TrackID = m.track, State = m.stage });
                    context.Races.Insert(new Race { RaceID = m.id * 10, MeetingID = m.id, RaceNumber = 1 });
                    foreach (var horseID in m.horses)
                        context.Nominations.Insert(new Nomination { NominationID = m.id * 10 + horseID, RaceID = m.id * 10, HorseID = horseID, Expired = m.expiredNomination });
                }
            });

            // Meeting 4 is a day before the start, 3 is at the Nominations stage, 8's nomination
            // is expired and 9 has an empty stage. Meeting 2 is three days on and its stage is
            // "finalfields" in lower case, yet the test expects it kept.
            var found = new MeetingModel(data).GetMeetings(start).ToArray();

            Assert.Equal(new[] { 1, 2 }, found.Select(i => i.Meeting.MeetingID).OrderBy(id => id));
            // Both kept meetings are at track 100, so every result's Track must resolve to
            // Flemington.
            Assert.All(found, i => Assert.Equal("Flemington", i.Track.PlaceName));
        }
    }
}
