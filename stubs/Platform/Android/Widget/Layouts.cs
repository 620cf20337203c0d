// Stand-in for Android (Mono.Android's Android.Widget layouts and bars): containers, seek bars and the calendar.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public virtual Orientation Orientation { get; set; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public class ProgressBar : View
	{
		int ProgressValue;

		public ProgressBar(Context context) : base(context)
		{
		}

		public virtual int Max { get; set; } = 100;

		/// <summary>
		/// The progress, kept between 0 and Max.
		/// </summary>
		public virtual int Progress
		{
			get { return ProgressValue; }
			set { SetProgress(value, false); }
		}

		internal virtual void SetProgress(int value, bool fromUser)
		{
			ProgressValue = Math.Max(0, Math.Min(Max, value));
		}
	}

	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context)
		{
		}
	}

	/// <summary>
	/// A bar the user drags; the Phone sets it by typing a number.
	/// </summary>
	public class SeekBar : AbsSeekBar
	{
		public SeekBar(Context context) : base(context)
		{
		}

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		internal override void SetProgress(int value, bool fromUser)
		{
			var before = Progress;
			base.SetProgress(value, fromUser);
			if (Progress != before)
				ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(Progress, fromUser));
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(int progress, bool fromUser)
			{
				Progress = progress;
			}

			public int Progress { get; }
		}
	}

	/// <summary>
	/// A month calendar; the Phone picks a day by typing it as yyyy-MM-dd.
	/// </summary>
	public class CalendarView : FrameLayout
	{
		DateTime Day = DateTime.Today;

		public CalendarView(Context context) : base(context)
		{
		}

		/// <summary>
		/// The selected day in milliseconds since 1970 (UTC).
		/// </summary>
		public virtual long Date => (long)(Day - new DateTime(1970, 1, 1)).TotalMilliseconds;

		internal DateTime SelectedDay => Day;

		public event EventHandler<DateChangeEventArgs> DateChange;

		internal void SelectDay(DateTime day)
		{
			Day = day.Date;
			DateChange?.Invoke(this, new DateChangeEventArgs(Day.Year, Day.Month - 1, Day.Day));
		}

		public class DateChangeEventArgs : EventArgs
		{
			public DateChangeEventArgs(int year, int month, int dayOfMonth)
			{
				Year = year;
				Month = month;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; }

			/// <summary>
			/// The month, 0-based.
			/// </summary>
			public int Month { get; }

			public int DayOfMonth { get; }
		}
	}
}
