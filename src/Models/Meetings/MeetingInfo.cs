/*
 * Pairs a meeting with its track place and formats them as one display line. The nested Finder
 * looks up a meeting by ID and then its track by the meeting's TrackID, and builds a MeetingInfo
 * only when both are found.
 */
using AldeTro.Data;
using System;
using System.Text;

namespace AldeTro.Models.Meetings
{
    public class MeetingInfo
    {
        public Meeting Meeting { get; }
        public Place Track { get; }

        /// <summary>
        /// Both parts are required; a null meeting or track throws ArgumentNullException.
        /// </summary>
        public MeetingInfo(Meeting meeting, Place track)
        {
            if (meeting == null)
            {
                throw new ArgumentNullException(nameof(meeting));
            }

            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }

            Meeting = meeting;
            Track = track;
        }

        /// <summary>
        /// The format is the date, " - " and the track name, then " (State)" and ", MeetingType"
        /// only when each is non-empty; for example, a State of S and no type gives "&lt;date&gt; -
        /// &lt;track&gt; (S)". The date uses the current culture's short date format.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Meeting.MeetingDate.ToShortDateString());
            sb.Append(" - ");
            sb.Append(Track.PlaceName);

            if (!string.IsNullOrEmpty(Meeting.State))
            {
                sb.Append(" (");
                sb.Append(Meeting.State);
                sb.Append(')');
            }

            if (!string.IsNullOrEmpty(Meeting.MeetingType))
            {
                sb.Append(", ");
                sb.Append(Meeting.MeetingType);
            }

            return sb.ToString();
        }

        public struct Finder
        {
            private readonly AldeTroData Data;

            public Finder(AldeTroData data)
            {
                Data = data;
            }

            /// <summary>
            /// Returns false with a null result when either the meeting or its track is missing.
            /// </summary>
            public bool TryFind(int meetingID, out MeetingInfo meetingInfo)
            {
                var meeting = Data.TalrotoSql.Meetings.FirstOrDefault(m => m.MeetingID == meetingID);
                if (meeting != null)
                {
                    var track = Data.TalrotoSql.Places.FirstOrDefault(p => p.PlaceID == meeting.TrackID);
                    if (track != null)
                    {
                        meetingInfo = new MeetingInfo(meeting, track);
                        return true;
                    }
                }

                meetingInfo = null;
                return false;
            }
        }
    }
}
