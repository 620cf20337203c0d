/*
 * Builds one person row for a list. The primary line is the display name, and the secondary line
 * joins first name, surname and organisation. For the EvlaRia service provider, the primary line
 * also gets the person's total current share as a percentage.
 */
using Talroto;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AldeTro.UI.PersonList.ListItems
{
    public class PersonListItemNameOrganisation : PersonListItemTemplate
    {

        public PersonListItemNameOrganisation(Person person, IEnumerable<Share> currentShares)
            : base(person)
        {
            this.PrimaryText = person.DisplayName;

            // Each part is added only when non-empty, and a separator goes in only if text already
            // exists. For example, first name "Ann", no surname and organisation "Stud Co" give
            // "Ann", a newline, then "Stud Co".
            this.SecondaryText = "";
            if (!string.IsNullOrEmpty(person.FirstName))
            {
                this.SecondaryText += person.FirstName;
            }
            if (!string.IsNullOrEmpty(person.Surname))
            {
                if (string.IsNullOrEmpty(this.SecondaryText))
                {
                    this.SecondaryText = person.Surname;
                }
                else
                {
                    this.SecondaryText += ' ' + person.Surname;
                }
            }
            if (!string.IsNullOrEmpty(person.Organisation))
            {
                if (string.IsNullOrEmpty(this.SecondaryText))
                {
                    this.SecondaryText = person.Organisation;
                }
                else
                {
                    this.SecondaryText += Environment.NewLine + person.Organisation;
                }
            }

            if (App.Config.ServiceProviderID == (int)ServiceProviderType.EvlaRia)
            {
                // Only shares owned by this person whose DOS equals DateTime.MinValue are counted,
                // even though the caller may pass a wider set.
                decimal decCurrentShareTotal = currentShares.Where(s => s.OID == person.PersonID && s.DOS == DateTime.MinValue).Sum(s => s.TheShare);
                if (decCurrentShareTotal > 0)
                {
                    // The 0.### format keeps up to three decimals and drops trailing zeros, so a
                    // total of 12.5 appends " 12.5%". A zero total appends nothing.
                    this.PrimaryText += string.Format(" {0:0.###}%", decCurrentShareTotal);
                }
            }
        }
    }
}
