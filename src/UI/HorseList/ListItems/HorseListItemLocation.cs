/*
 * Builds a horse list entry showing where the horse is: the location status description and the
 * property name joined by " - ", followed by the time since arrival in weeks and days. With no
 * location the line reads "** no location **" instead.
 */
using System;

using AldeTro.Data.DataContext;
using AldeTro.Util;

namespace AldeTro.UI.HorseList.ListItems
{
    /// <summary>
    /// Describes a horse together with its current location.
    /// </summary>
    public class HorseListItemLocation : HorseListItemTemplate, IHaveLocationStatus, IHaveProperty
    {
        #region Descendants

        /// <summary>Gets a <see cref="LocationStatus"/> object for this item.</summary>
        public LocationStatus LocationStatus { get; }
        /// <summary>Gets a <see cref="Person"/> (property) object for this item.</summary>
        public Person Property { get; }

        public HorseListItemLocation(Horse horse, Location location, LocationStatus locationStatus, Person property) : base(horse)
        {
            this.LocationStatus = locationStatus;
            this.Property = property;

            string secondaryText1 = Talroto.StringExtensions.IfEmpty(this.Entity.Sire, "-") + " / " + Talroto.StringExtensions.IfEmpty(this.Entity.Dam, "-");
            string secondaryText2 = this.Entity.GetAgeColourSex();
            string secondaryText3 = null;

            if (location != null)
            {
                var statusText = this.GetLocationStatusDescription();
                var propertyText = this.GetPropertyName();
                var text = statusText;
                // The separator is added only when both parts are present, so a status alone or a
                // property alone appears without " - ".
                if (!string.IsNullOrEmpty(propertyText))
                {
                    if (!string.IsNullOrEmpty(text))
                        text += " - ";
                    text += propertyText;
                }


                // Elapsed days are split into weeks and leftover days: 17 days gives "(2w 3d)", 14
                // days gives "(2w)", 5 days gives "(5d)" and arrival today gives "()".
                var timeSinceArrival = DateTime.Now.Date.Subtract(location.DateOfArrival);
                text += " (";
                var weeks = timeSinceArrival.Days / 7;
                var days = timeSinceArrival.Days - (weeks * 7);
                if (weeks > 0)
                    text += weeks.ToString() + "w";
                if(days > 0)
                {
                    if (weeks > 0)
                        text += " ";
					text += days.ToString() + "d";
                }
				text += ")";

                secondaryText3 = text;
            }
            else
            {
                secondaryText3 = "** no location **";
            }
            this.PrimaryText = horse.Name;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, secondaryText3);
        }

        #endregion
    }
}
