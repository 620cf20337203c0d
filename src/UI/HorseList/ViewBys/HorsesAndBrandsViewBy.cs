/*
 * Lists horses whose current location belongs to a person holding the "our property" role, each
 * shown as a brands row. Instead of the base path, it loads those horses with raw SQL. It then
 * applies the shared cached filter to each horse and reports percentage progress as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talroto.Collections.Generic;
using AldeTro.UI.HorseList.ListItems;

namespace AldeTro.UI.HorseList.ViewBys
{
    class HorsesAndBrandsViewBy : HorseViewBy
    {
        public HorsesAndBrandsViewBy(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => "HorsesAndBrands";

        public override string Title => App.Data.Config.AnimalTypePlural() + " on farm and brands";

        public override HorseOrderBy[] OrderByOptions => new[]
        {
            HorseOrderBy.Name,
            HorseOrderBy.Sire,
            HorseOrderBy.Dam,
            HorseOrderBy.Age
        };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            return new HorseListItemBrands(horse);
        }

        public override IEnumerable<HorseListItemTemplate> GetAllScrollListItems(
            System.Threading.CancellationToken cancellationToken,
            IProgress<int> progress)
        {
            // The role description is compared with NOCASE, so "Our Property" in any casing
            // matches. The join chain runs horse to location, location owner to roles, and roles
            // to role description.
            var sql =
                @"SELECT
                    Horse.*
                  FROM
                    Horse
                  JOIN Location
                    ON Horse.CurrentLocationID = Location.LocationID
                  JOIN PersonRole
                    ON Location.PersonID = PersonRole.PersonID
                  JOIN Role
                    ON PersonRole.RoleID = Role.RoleID
                  WHERE
                    Role.RoleDescription = 'our property' COLLATE NOCASE";

            // The result is materialised so that the total is known up front for progress
            // percentages.
            var theHorses = Context.Query<Horse>(sql).ToArray();

            int count = 0;
            int total = theHorses.Length;
            int lastReportedProgress = -1;

            foreach (var horse in theHorses)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // This uses the base TestEntity, so the filter cached there is applied and
                // ResetHorseFilter affects this view.
                if (TestEntity(horse))
                {
                    var item = CreateScrollListItem(horse);

                    if ( item != null )
                    {
                        yield return item;
                    }
                }

                // Every loaded horse advances the count, including ones filtered out, so progress
                // reaches the end of the list. A value is reported only when the computed
                // percentage changes, which keeps a large list from flooding the handler.
                if (progress != null)
                {
                    var percComplete = Talroto.Percentage.Calculate(++count, total);
                    if (percComplete != lastReportedProgress)
                    {
                        progress.Report(percComplete);
                        lastReportedProgress = percComplete;
                    }
                }
            }
        }
    }
}
