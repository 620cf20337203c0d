/*
 * Lists horses whose current location belongs to a person holding the our-property role.
 * GetAllScrollListItems reads the current season and the active our-property person IDs, runs one
 * SQL query for candidate horses and filters each through TestEntity. It yields the items from
 * GetListItem lazily, checking for cancellation and reporting progress per horse.
 * CreateScrollListItem builds a single item without season or property IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AldeTro.UI.HorseList.ListItems;
using AldeTro.Data.DataContext;

namespace AldeTro.UI.HorseList.ViewBys
{
    /// <summary>
    /// Horses on farm, marked by our property.
    /// </summary>
    public partial class HorsesOnFarmViewBy : HorseViewBy
    {
        public const string CONSTANT_ALIAS = "HorsesOnFarm";

        public HorsesOnFarmViewBy(TalrotoSqlEntityContext context) : base(context)
        {
        }

        #region Descendants

        public override string Alias => CONSTANT_ALIAS;

        /// <summary>
        /// The title mentions the selected property whenever App.Settings.PropertyID is nonzero.
        /// </summary>
        public override string Title
        {
            get
            {
                if (App.Settings.PropertyID != 0)
                    return $"{App.Data.Config.AnimalTypePlural()} on farm (selected property)";
                else
					return $"{App.Data.Config.AnimalTypePlural()} on farm";
			}
        }

        public override HorseOrderBy[] OrderByOptions => new[]
        {
            HorseOrderBy.Name,
            HorseOrderBy.CurrentStatus,
            HorseOrderBy.CurrentStatusDate,
            HorseOrderBy.StudCategory,
            HorseOrderBy.TypeOfHorse,
            HorseOrderBy.Age,
            HorseOrderBy.Paddock,
        };

        /// <summary>
        /// Prepares Horse for presentation and searching in list
        /// </summary>
        /// <param name="horse">Horse to prepare for list</param>
        /// <returns></returns>
        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            // A single item gets season -1, no property IDs and false, unlike the bulk load, which
            // passes the real season, the IDs and true.
            return GetListItem(horse, -1, null, false);
        }

        /// <summary>
        /// Prepares and loads all horses in list view
        /// </summary>
        /// <param name="cancellationToken">Cancellation</param>
        /// <param name="progress">Progress reporting</param>
        /// <returns></returns>
        public override IEnumerable<HorseListItemTemplate> GetAllScrollListItems(CancellationToken cancellationToken, IProgress<int> progress)
        {
            // The season comes from the first Parms row with a nonzero season, and is 0 when there
            // is none.
            var currentSeasonParm = Context.Parms.FirstOrDefault(p => p.Season != 0);
            int season = 0;
            if (currentSeasonParm != null)
            {
                season = currentSeasonParm.Season;
            }
            var ourPropertyIDs = GetOurPropertyIDs();

            // The role description matches ignoring case through COLLATE NOCASE; a horse whose
            // CurrentLocationID matches no Location row drops out of the join and is not listed.
            const string sql = @"SELECT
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

            var horseItems = Context.Query<Horse>(sql);
            // Materialising the array gives the total needed for percentages before any item is
            // yielded.
            var horses = horseItems.ToArray();

            int count = 0;
            int total = horses.Length;

            int lastReportedProgress = -1;

            foreach (var horse in horses)
            {
                // Checked once per horse; cancelling stops the enumeration with an
                // OperationCanceledException at the next horse.
                cancellationToken.ThrowIfCancellationRequested();

                if (TestEntity(horse))
                {
                    var listItem = GetListItem(horse, season, ourPropertyIDs, true);
                    if (listItem != null)
                    {
                        yield return listItem;
                    }
                }

                // Every horse counts toward progress, including ones TestEntity rejects or
                // GetListItem turns into null, so the count reaches the total. A percentage is
                // reported only when it differs from the last one reported.
                if (progress != null)
                {
                    var currentProgress = Talroto.Percentage.Calculate(++count, total);
                    if (currentProgress != lastReportedProgress)
                    {
                        progress.Report(currentProgress);
                        lastReportedProgress = currentProgress;
                    }
                }
            }
        }

        /// <summary>
        /// Function to find the property ids that relate to "Our Property"
        /// </summary>
        /// <returns>Array of property IDs</returns>
        private int[] GetOurPropertyIDs()
        {
            // Takes the first role described "Our Property", ignoring case; if there is none, the
            // ID stays 0 and only person roles with RoleID 0 would match.
            int ourPropertyRoleID = 0;
            foreach (var role in Context.Roles)
            {
                if (role.RoleDescription.Equals("Our Property", StringComparison.InvariantCultureIgnoreCase))
                {
                    ourPropertyRoleID = role.RoleID;
                    break;
                }
            }

            // Only unexpired links count, marked by DateExpired equal to DateTime.MinValue.
            return Context.PersonRoles.Where(pr => pr.RoleID == ourPropertyRoleID)
                   .Where(pr => pr.DateExpired == DateTime.MinValue)
                   .Select(pr => pr.PersonID)
                   .ToArray();
        }

        #endregion
    }
}
