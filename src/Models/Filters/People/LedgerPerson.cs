/*
 * Lists the unexpired people linked from unexpired Parms rows. When ledger filtering is on, only
 * people in the configured allowed ledgers are kept.
 */
using Talroto;
using AldeTro.Services;
using AldeTro.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace AldeTro.Models.Filters.People
{
    public class LedgerPerson
    {
        public static IEnumerable<Person> GetPersonsInAllowedLedgers()
        {
            // Each Parms row gives at most one person, so two rows with the same PersonID yield
            // that person twice; the lookups run lazily as the result is enumerated.
            foreach (var parmsRow in App.Data.TalrotoSql.Parms.Where(p => !p.Expired))
            {
                var person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == parmsRow.PersonID && !p.Expired);
                if (person != null)
                {
                    if (App.Data.Config.ShouldFilterLedgers())
                    {
                        if (App.Data.Config.AllowedLedgers.Contains(person.PersonID))
                        {
                            yield return person;
                        }
                    }
                    else
                    {
                        yield return person;
                    }
                }
            }
        }
    }
}
