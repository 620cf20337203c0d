/*
 * Keeps the horses that are broodmares or whose dam is one, checking against every horse in the
 * store rather than only the input. A broodmare is a horse whose TypeOfHorse is "Brood Mare" or
 * "Broodmare", ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using Talroto.Text;
using AldeTro.Data;
using AldeTro.Data.DataContext;
using AldeTro.Services;
using AldeTro.Settings;
using Xamarin.Forms;

namespace AldeTro.Models.Filters.Horses
{
    public sealed class BroodmaresAndProgenyFilter : ICollectionFilter<Horse>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }

        public BroodmaresAndProgenyFilter(TalrotoSqlEntityContext talrotoSql)
        {
            TalrotoSql = talrotoSql;
        }

        public IEnumerable<Horse> Filter(IEnumerable<Horse> entities)
        {
            // All horses are read into memory before the type test, and the lookup sets are
            // rebuilt each time the result is enumerated.
            Horse[] broodmares = TalrotoSql.Horses.AsEnumerable().Where(h => string.Equals(h.TypeOfHorse, "Brood Mare", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(h.TypeOfHorse, "Broodmare", StringComparison.OrdinalIgnoreCase)).ToArray();
            HashSet<int> broodmareHorseIDs = new HashSet<int>(broodmares.Select(b => b.HorseID));
            HashSet<string> broodmareStrippedNames = new HashSet<string>(broodmares.Select(b => b.Name)
                .Where(n => !string.IsNullOrEmpty(n))
                .Select(TextUtil.StripNameProper));

            foreach (Horse horse in entities)
            {
                // A horse matches by its own HorseID, or when its Dam name after
                // TextUtil.StripNameProper equals a broodmare name stripped the same way; an empty
                // dam never matches.
                if (broodmareHorseIDs.Contains(horse.HorseID) || (!string.IsNullOrEmpty(horse.Dam) && broodmareStrippedNames.Contains(TextUtil.StripNameProper(horse.Dam))))
                {
                    yield return horse;
                }
            }
        }
    }
}
