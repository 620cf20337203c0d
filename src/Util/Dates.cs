using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace AldeTro.Util
{
	/// <summary>
	/// Date helpers for combining, re-kinding and bucketing values into calendar ranges; all range
	/// helpers return local Kind-unspecified values.
	/// </summary>
	public static class Dates
	{
		/// <summary>Combines two dates using a combinator.</summary>
		/// <param name="dateTime1">The first date.</param>
		/// <param name="dateTime2">The second date.</param>
		/// <param name="combinator">A function that will combine the dates.</param>
		/// <returns>The combined date.</returns>
		public static DateTime Combine(DateTime dateTime1, DateTime dateTime2, Func<DateTime, DateTime, DateTime> combinator)
		{
			return combinator(dateTime1, dateTime2);
		}

		/// <summary>Concatenates the date and time portions of two date/time structs.</summary>
		/// <param name="datePortion">The date to supply the date portion of the returned value.</param>
		/// <param name="timePortion">The date to supply the time portion of the returned value.</param>
		/// <param name="kind">The <see cref="DateTimeKind"/> of the new date.</param>
		/// <returns>The concatenated date/time value.</returns>
		public static DateTime ConcatDateAndTime(DateTime datePortion, DateTime timePortion, DateTimeKind kind = DateTimeKind.Unspecified)
		{
			// Only the Y/M/D of datePortion and the H/M/S/ms of timePortion are used; both input
			// Kinds are dropped in favour of the kind argument.
			return new DateTime(
				datePortion.Year,
				datePortion.Month,
				datePortion.Day,
				timePortion.Hour,
				timePortion.Minute,
				timePortion.Second,
				timePortion.Millisecond,
				kind);
		}

		/// <summary>Creates a <see cref="DateTime"/> identical to the one given but whose
		/// <see cref="DateTime.Kind"/> is <see cref="DateTimeKind.Utc"/>.</summary>
		/// <param name="date">The date to make UTC.</param>
		/// <returns>The date, but an UTC date.</returns>
		public static DateTime MakeUtc(DateTime date)
		{
			// SpecifyKind relabels without converting, so 09:00 local stays 09:00 and is then read
			// as 09:00 UTC.
			return DateTime.SpecifyKind(date, DateTimeKind.Utc);
		}

		/// <summary>Recursively walks through all <see cref="DateTime"/> and nullable <see cref="DateTime"/>
		/// properties in an object graph and makes each of them UTC.</summary>
		/// <param name="obj">The object containing properties to make UTC.</param>
		public static void MakeUtc(object obj)
		{
			MakeUtc(obj, new HashSet<object>(ReferenceEqualityComparer.Instance));
		}

		private static void MakeUtc(object obj, HashSet<object> visited)
		{
			if (obj == null || !visited.Add(obj))
			{
				return;
			}

			// A string is IEnumerable, so it is walked as chars and returns with no change;
			// collections are walked per element, not per property.
			IEnumerable enumerable = obj as IEnumerable;
			if (enumerable != null)
			{
				foreach (object entity in enumerable)
				{
					MakeUtc(entity, visited);
				}

				return;
			}

			PropertyInfo[] properties = obj.GetType().GetProperties();
			foreach (PropertyInfo property in properties)
			{
				// Read-only or write-only DateTime properties are not relabelled; they fall
				// through to the IsClass check, which DateTime fails.
				if (property.CanWrite && property.CanRead)
				{
					if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
					{
						object value = property.GetValue(obj, null);
						if (value != null)
						{
							// Only the Kind changes; the clock value is kept as is.
							DateTime utcValue = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
							property.SetValue(obj, utcValue, null);
						}

						continue;
					}
				}

				// Objects already visited are skipped, so an object graph that refers back to
				// itself is walked only once.
				if (property.PropertyType.IsClass)
				{
					MakeUtc(property.GetValue(obj, null), visited);
				}
			}
		}

		public static DateRange ThisYear(DateTime date)
		{
			return new DateRange
			{
				Start = new DateTime(date.Year, 1, 1),
				End = new DateTime(date.Year, 1, 1).AddYears(1).AddSeconds(-1),
			};
		}

		public static DateRange LastYear(DateTime date)
		{
			return new DateRange
			{
				Start = new DateTime(date.Year - 1, 1, 1),
				End = new DateTime(date.Year - 1, 1, 1).AddYears(1).AddSeconds(-1),
			};
		}

		public static DateRange ThisMonth(DateTime date)
		{
			return new DateRange
			{
				Start = new DateTime(date.Year, date.Month, 1),
				End = new DateTime(date.Year, date.Month, 1).AddMonths(1).AddSeconds(-1),
			};
		}

		public static DateRange LastMonth(DateTime date)
		{
			return new DateRange()
			{
				Start = new DateTime(date.Year, date.Month, 1).AddMonths(-1),
				End = new DateTime(date.Year, date.Month, 1).AddMonths(-1).AddMonths(1).AddSeconds(-1),
			};
		}

		/// <summary>
		/// Weeks start on Sunday because DayOfWeek.Sunday is 0; a Wednesday, 10 May, gives Start 7
		/// May and End 13 May 23:59:59.
		/// </summary>
		public static DateRange ThisWeek(DateTime date)
		{
			return new DateRange()
			{
				Start = date.Date.AddDays(-(int)date.DayOfWeek),
				End = date.Date.AddDays(-(int)date.DayOfWeek).AddDays(7).AddSeconds(-1),
			};
		}

		public static DateRange LastWeek(DateTime date)
		{
			DateRange thisWeek = ThisWeek(date);
			return new DateRange()
			{
				Start = thisWeek.Start.AddDays(-7),
				End = thisWeek.End.AddDays(-7),
			};
		}

		public static DateRange NextWeek(DateTime date)
		{
			DateRange thisWeek = ThisWeek(date);

			return new DateRange()
			{
				Start = thisWeek.Start.AddDays(7),
				End = thisWeek.End.AddDays(7),
			};
		}
	}

	public struct DateRange
	{
		public DateTime Start { get; set; }

		public DateTime End { get; set; }

		/// <summary>
		/// End with its time of day dropped, e.g. 13 May 23:59:59 becomes 13 May 00:00.
		/// </summary>
		public DateTime EndDate
		{
			get { return new DateTime(this.End.Year, this.End.Month, this.End.Day); }
		}
	}
}
