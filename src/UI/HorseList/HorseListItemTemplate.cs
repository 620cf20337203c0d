/*
 * Formats dates as yy-MM, with DateTime.MinValue giving an empty string, and gives horse list
 * items a flag that is true whenever the horse's red-flag text is non-empty.
 */
using System;

namespace AldeTro.UI.HorseList
{
    public static class DateExtensions
    {
        public static string ToYYMM(this DateTime d)
        {
            return d == DateTime.MinValue ? string.Empty : d.ToString("yy-MM");
        }
    }

    public abstract class HorseListItemTemplate : ListItemTemplate<Horse>
    {
        public HorseListItemTemplate(Horse horse) : base(horse) { }

        public bool RedFlag => !string.IsNullOrEmpty(Entity.RedFlag);
    }
}
