/*
 * Shows a calendar with counts of pending and recorded procedures for the month of the chosen
 * date, and opens the day view for that date from the menu. OnCreate finds the count labels, hides
 * them when the config turns counts off, hooks the calendar and seeds the selection with today.
 * CalendarOnDateChange and OnResume both pass SelectedDate to UpdateCountLabels, which gets its
 * numbers from the two month counters over the local data. The menu hands SelectedDate to
 * DiaryDayActivity.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Diary", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DiaryActivity : AldeTroActivity
    {
        private TextView UnapprovedCountText;
        private TextView ProceduresCountText;
        private TextView TotalCountText;

        /// <summary>
        /// Date that the counts and the day view refer to; set to today in OnCreate and replaced on
        /// each calendar pick.
        /// </summary>
        private DateTime SelectedDate;

        public static void Start(Context context)
        {
            var i = new Intent(context, typeof(DiaryActivity));
            context.StartActivity(i);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Recounts for the last chosen date each time the screen returns to the foreground, so
            // the labels match the local data as it is now.
            UpdateCountLabels(SelectedDate);
        }

        private void CalendarOnDateChange(object sender, global::Android.Widget.CalendarView.DateChangeEventArgs args)
        {
            // The calendar reports months from 0, hence the +1: a pick in January arrives as Month
            // 0 and becomes month 1.
            SelectedDate = new DateTime(args.Year, args.Month + 1, args.DayOfMonth);
            UpdateCountLabels(SelectedDate);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.DiaryScreen);

            UnapprovedCountText = FindViewById<TextView>(Resource.Id.unapprovedCountText);
            ProceduresCountText = FindViewById<TextView>(Resource.Id.proceduresCountText);
            TotalCountText = FindViewById<TextView>(Resource.Id.totalCountText);
            TextView TotalHeader = FindViewById<TextView>(Resource.Id.totalHeader);
            TextView UnApprovedHeader = FindViewById<TextView>(Resource.Id.unApprovedHeader);
            TextView ProceduresHeader = FindViewById<TextView>(Resource.Id.proceduresHeader);

            // Only visibility changes here; UpdateCountLabels still writes text into the hidden
            // labels.
            if (!App.Data.Config.DiaryScreenShowCounts)
            {
                UnapprovedCountText.Visibility = ViewStates.Invisible;
                ProceduresCountText.Visibility = ViewStates.Invisible;
                TotalCountText.Visibility = ViewStates.Invisible;
                TotalHeader.Visibility = ViewStates.Invisible;
                UnApprovedHeader.Visibility = ViewStates.Invisible;
                ProceduresHeader.Visibility = ViewStates.Invisible;
            }

            var calendar = FindViewById<CalendarView>(Resource.Id.calendar);

            var today = calendar.Date;
            calendar.DateChange += CalendarOnDateChange;

            SelectedDate = DateTime.Today;
            UpdateCountLabels(SelectedDate);
        }

        private void UpdateCountLabels(DateTime selectedDate)
        {
            int Unapproved = ProcedurePendingsInMonth(selectedDate.Year, selectedDate.Month);
            int Procedures = ProcedureHistoriesInMonth(selectedDate.Year, selectedDate.Month);
            // Total is shown only when the procedure count is shown, below.
            int Total = Unapproved + Procedures;

            // if the current selected month is only from the last talroto update onwards we don't know how many Procedures existed in that month
            DateTime lastDataReload = App.Settings.LastDataReload == DateTime.MinValue
                ? new DateTime(2015, 01, 01)
                : App.Settings.LastDataReload.AddMonths(-1); // if user reloads on September 1st, Procedure History of August was also reloaded
            // Truncates the cutoff to the first of its month, so any day in that month passes the
            // check below; a reload in month 9 gives a cutoff of the 1st of month 8, and with no
            // reload recorded (MinValue) the fixed start date above is used.
            var lastReloadMonth = new DateTime(lastDataReload.Year, lastDataReload.Month, 1);

            UnapprovedCountText.Text = Unapproved.ToString();
            // The unapproved count is always shown; dates before the cutoff show N/A for
            // procedures and total.
            if (selectedDate >= lastReloadMonth)
            {
                ProceduresCountText.Text = Procedures.ToString();
                TotalCountText.Text = Total.ToString();
            }
            else
            {
               ProceduresCountText.Text = "N/A";
               TotalCountText.Text = "N/A";
            }
        }

        /// <summary>
        /// Counts pending procedures dated in the given year and month that are not expired, not
        /// yet linked to a history record (ProcedureHistoryID 0), and have both a horse and a
        /// procedure set; a BusinessID or PractitionerID setting of 0 switches that filter off.
        /// </summary>
        private int ProcedurePendingsInMonth(int year, int month)
        {
            var pId = App.Settings.PractitionerID;
            var bId = App.Settings.BusinessID;
            return App.Data.TalrotoSql.ProceduresPending.Where(pp => !pp.Expired && pp.ProcedureHistoryID == 0 && pp.HorseID != 0 && pp.ProcedureID != 0)
              .Where(pp => pp.ProviderID == bId || bId == 0)
              .Where(pp => pp.PerformedByID == pId || pId == 0)
              .Where(pp => pp.ProcedureDate.Year == year && pp.ProcedureDate.Month == month)
              .Count();
        }

        /// <summary>
        /// Same month and validity filters as ProcedurePendingsInMonth, applied to procedure
        /// history, but filtered by business only, not by practitioner.
        /// </summary>
        private int ProcedureHistoriesInMonth(int year, int month)
        {
            var bId = App.Settings.BusinessID;
            return App.Data.TalrotoSql.ProcedureHistory.Where(pp => pp.Expired == false && pp.HorseID != 0 && pp.ProcedureID != 0)
              .Where(pp => pp.ProviderID == bId || bId == 0)
              .Where(pp => pp.ProcedureDate.Year == year && pp.ProcedureDate.Month == month)
              .Count();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.DiaryScreenMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_show)
            {
                // Opens the day list for the selected date, which is today until the calendar is
                // touched.
                DiaryDayActivity.Start(this, SelectedDate.Year, SelectedDate.Month, SelectedDate.Day);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
