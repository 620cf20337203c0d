/*
 * Defines the four sort options for person lists, each pairing a title, a comparer and a
 * first-letter selector for section headers. Every comparer except the display-name one sorts by
 * its own field first and then breaks ties by DisplayName. string.Compare is culture-sensitive and
 * places null before any non-null string.
 */
using System.Collections.Generic;
using AldeTro.UI.ViewBy;

namespace AldeTro.UI.PersonList
{
    public class PersonOrderBy : OrderBy<Person, PersonListItemTemplate>
    {
        /// <summary>
        /// Only this selector upper-cases the letter, so "alice" is grouped under "A"; an empty or
        /// null DisplayName is grouped under "-".
        /// </summary>
        public static readonly PersonOrderBy DisplayName = new PersonOrderBy()
        {
            Title = "Display name",
            FirstLetterSelector = (i) => string.IsNullOrEmpty(i.Entity.DisplayName) ? "-" : char.ToUpper(i.Entity.DisplayName[0]).ToString(),
            Comparer = new DisplayNameComparer(),
        };

        /// <summary>
        /// Takes the first character as it is, so "ann" and "Ann" give different header letters
        /// ("a" and "A").
        /// </summary>
        public static readonly PersonOrderBy FirstName = new PersonOrderBy()
        {
            Title = "First name",
            FirstLetterSelector = (i) => string.IsNullOrEmpty(i.Entity.FirstName) ? "-" : i.Entity.FirstName[0].ToString(),
            Comparer = new FirstNameComparer(),
        };

        public static readonly PersonOrderBy Surname = new PersonOrderBy()
        {
            Title = "Surname",
            FirstLetterSelector = (i) => string.IsNullOrEmpty(i.Entity.Surname) ? "-" : i.Entity.Surname[0].ToString(),
            Comparer = new SurnameComparer(),
        };

        public static readonly PersonOrderBy Organisation = new PersonOrderBy()
        {
            Title = "Organisation",
            FirstLetterSelector = (i) => string.IsNullOrEmpty(i.Entity.Organisation) ? "-" : i.Entity.Organisation[0].ToString(),
            Comparer = new OrganisationComparer(),
        };

        private class DisplayNameComparer : IComparer<PersonListItemTemplate>
        {
            public int Compare(PersonListItemTemplate x, PersonListItemTemplate y)
            {
                return string.Compare(x.Entity.DisplayName, y.Entity.DisplayName);
            }
        }

        private class FirstNameComparer : IComparer<PersonListItemTemplate>
        {
            public int Compare(PersonListItemTemplate x, PersonListItemTemplate y)
            {
                // Equal first names fall back to DisplayName, so two people named "Sam" are then
                // ordered by their display names.
                var c = string.Compare(x.Entity.FirstName, y.Entity.FirstName);
                if (c == 0)
                    c = string.Compare(x.Entity.DisplayName, y.Entity.DisplayName);

                return c;
            }
        }

        private class SurnameComparer : IComparer<PersonListItemTemplate>
        {
            public int Compare(PersonListItemTemplate x, PersonListItemTemplate y)
            {
                // Equal surnames, including two null surnames, fall back to DisplayName.
                var c = string.Compare(x.Entity.Surname, y.Entity.Surname);
                if (c == 0)
                    c = string.Compare(x.Entity.DisplayName, y.Entity.DisplayName);

                return c;
            }
        }

        private class OrganisationComparer : IComparer<PersonListItemTemplate>
        {
            public int Compare(PersonListItemTemplate x, PersonListItemTemplate y)
            {
                // People with no organisation compare as equal here and so end up ordered by
                // DisplayName.
                var c = string.Compare(x.Entity.Organisation, y.Entity.Organisation);
                if (c == 0)
                    c = string.Compare(x.Entity.DisplayName, y.Entity.DisplayName);

                return c;
            }
        }
    }
}
