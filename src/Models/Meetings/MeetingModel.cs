/*
 * Reads race meetings and their runners for display. GetMeetings finds meetings on or after a date
 * that have at least one live nomination of a current horse, keeps those at or past the
 * Acceptances stage, and attaches their track. GetRunners expands one meeting into race,
 * nomination and horse triples.
 */
using Talroto;
using AldeTro.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.Models.Meetings
{
    public class MeetingModel 
    {
        private AldeTroData Data { get; }

        public MeetingModel(AldeTroData data)
        {
            Data = data;
        }

        public IEnumerable<MeetingInfo> GetMeetings(DateTime startDate)
        {
            // DISTINCT is needed because the joins return one row for each qualifying nomination.
            // Meetings with an empty State are dropped before RisaStage.Parse sees them.
            var meetings =
                Data.TalrotoSql.Query<Meeting>(@"SELECT DISTINCT Meet.*
                    FROM Meet
                    JOIN Race ON Meet.MeetingID = Race.MeetingID
                    JOIN Noms ON Race.RaceID = Noms.RaceID
                    JOIN Horse ON Noms.HorseID = Horse.HorseID
                   WHERE Meet.MeetingDate >= ?
                     AND Noms.Expired = 0
                     AND Horse.Expired = 0
                     AND Horse.CurrentHorse = 1", startDate)
                    .Where(m => !string.IsNullOrEmpty(m.State) && RisaStage.Parse(m.State) >= RisaStage.Acceptances);

            // The join drops any meeting whose track is not an unexpired place marked RisaImport.
            return meetings.Join
            (
                Data.TalrotoSql.Places.Where(p => !p.Expired && p.RisaImport),
                m => m.TrackID,
                p => p.PlaceID,
                (m, p) => new MeetingInfo(m, p)
            ); 
        }

        /// <summary>
        /// Returns one runner for each unexpired nomination in the meeting's races whose horse is
        /// current and unexpired, the same entries GetMeetings counts.
        /// </summary>
        public IEnumerable<RaceRunner> GetRunners(int meetingID)
        {
            // Races are keyed by RaceID so that each nomination finds its race without another
            // query.
            var races = Data.TalrotoSql.Races.Where(r => r.MeetingID == meetingID).ToDictionary(r => r.RaceID);

            var nominations = Data.TalrotoSql.Query<Nomination>(@"SELECT Noms.*
                    FROM Noms
                    JOIN Race ON Noms.RaceID = Race.RaceID
                    JOIN Horse ON Noms.HorseID = Horse.HorseID
                   WHERE Race.MeetingID = ?
                     AND Noms.Expired = 0
                     AND Horse.Expired = 0
                     AND Horse.CurrentHorse = 1", meetingID);

            foreach (var nomination in nominations)
            {
                // A nomination is skipped when its race is missing from the dictionary or its
                // horse is not found.
                if (races.TryGetValue(nomination.RaceID, out var race) && Data.TalrotoSql.Horses.TryFind(nomination.HorseID, out var horse))
                {
                    yield return new RaceRunner(race, nomination, horse);
                }
            }
        }
    }

    /// <summary>
    /// A runner tagged with the race it is nominated for.
    /// </summary>
    public class RaceRunner : Runner
    {
        public Race Race { get; }

        public RaceRunner(Race race, Nomination nomination, Horse horse) : base(nomination, horse)
        {
            Race = race;
        }
    }

    /// <summary>
    /// Pairs a nomination with its horse.
    /// </summary>
    public class Runner
    {
        public Nomination Nomination { get; }
        public Horse Horse { get; }

        public Runner(Nomination nomination, Horse horse)
        {
            Nomination = nomination;
            Horse = horse;
        }
    }
}
