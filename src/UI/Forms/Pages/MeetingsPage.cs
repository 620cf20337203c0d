/*
 * Lists race meetings from the last six months, newest date first and by track name within a date,
 * with one table section per date. The table is rebuilt each time the page appears, and tapping a
 * meeting pushes its entries page.
 */
using System;
using System.Linq;
using System.Text;
using AldeTro.Models.Meetings;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    public class MeetingsPage : ContentPage
    {
        TableView TableView { get; }

        public MeetingsPage()
        {
            TableView = new TableView {
                BackgroundColor = Color.White
            };
            Content = TableView;
            Title   = "Meetings";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            FillTable();
        }

        void FillTable()
        {
            var models = new MeetingModel(App.Data);
            // The cut-off is today minus six months; AddMonths clamps the day to the length of the
            // target month.
            DateTime since = DateTime.Today.AddMonths(-6);
            
            // Query
            var meetings = models
                .GetMeetings(since)
                .OrderByDescending(i => i.Meeting.MeetingDate)
                .ThenBy(i => i.Track.PlaceName);

            // Build table
            var table = new TableRoot();
            // Holds the current date section. Meetings arrive sorted by date, so a new section
            // starts only when the date string changes, and meetings on the same day share one
            // section.
            TableSection section = null;
            // One builder is reused for both lines and cleared before each.
            StringBuilder detailBuffer = new StringBuilder();

            foreach (var info in meetings) {
                string dateString = info.Meeting.MeetingDate.ToShortDateString();
                if (section == null || !string.Equals(section.Title, dateString)) {
                    table.Add(section = new TableSection(dateString));
                }

                detailBuffer.Clear();
                // Main text is the track name, followed by " - " and the meeting type when a type
                // is present.
                detailBuffer.Append(info.Track.PlaceName);
                if (!string.IsNullOrEmpty(info.Meeting.MeetingType)) {
                    detailBuffer.Append(" - ");
                    detailBuffer.Append(info.Meeting.MeetingType);
                }

                string text = detailBuffer.ToString();

                detailBuffer.Clear();
                // Detail is the state, followed by " (location)" when a location is present.
                detailBuffer.Append(info.Meeting.State);
                if (!string.IsNullOrEmpty(info.Meeting.MeetingLocation)) {
                    detailBuffer.Append(' ');
                    detailBuffer.Append('(');
                    detailBuffer.Append(info.Meeting.MeetingLocation);
                    detailBuffer.Append(')');
                }

                var cell = new TextCell {
                    Text        = text,
                    TextColor   = Color.Black,
                    Detail      = detailBuffer.ToString(),
                    DetailColor = UIConstants.SlateGrayForms
                };

                // Each handler captures its own meeting info, because the foreach variable is new
                // on every iteration.
                cell.Tapped += async (s, e) => {
                    await Navigation.PushAsync(new MeetingEntriesPage(info));
                };

                section.Add(cell);
            }

            // The whole root is replaced on each fill, so older rows never linger.
            TableView.Root = table;
        }
    }
}
