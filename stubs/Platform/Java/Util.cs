// Stand-in for Java (Mono.Android's Java.Util): the calendar, with Java's 0-based months.
namespace Java.Util
{
	public enum CalendarField
	{
		Year = 1,
		Month = 2,
		DayOfMonth = 5
	}

	/// <summary>
	/// A date; Month is 0-based as in Java.
	/// </summary>
	public abstract class Calendar : Java.Lang.Object, Java.IO.ISerializable
	{
		int Year = System.DateTime.Today.Year, Month = System.DateTime.Today.Month - 1, Day = System.DateTime.Today.Day;

		/// <summary>
		/// Reads a field of the date the set fields make; out-of-range fields roll over, as in a
		/// lenient Java calendar.
		/// </summary>
		public virtual int Get(CalendarField field)
		{
			var date = new System.DateTime(Year, 1, 1).AddMonths(Month).AddDays(Day - 1);
			switch (field)
			{
				case CalendarField.Year:
					return date.Year;
				case CalendarField.Month:
					return date.Month - 1;
				default:
					return date.Day;
			}
		}

		public virtual void Set(CalendarField field, int value)
		{
			switch (field)
			{
				case CalendarField.Year:
					Year = value;
					break;
				case CalendarField.Month:
					Month = value;
					break;
				default:
					Day = value;
					break;
			}
		}
	}

	public class GregorianCalendar : Calendar
	{
		public GregorianCalendar()
		{
		}
	}
}
