/*
 * Lists horses that have current share holders in the related-entity role, each shown with its
 * location and ownership percentages. The constructor resolves the "Related Entity" role once.
 * CreateScrollListItem then queries the horse's shares and returns null for a horse with none, so
 * that horse gets no entry. For a horse with shares it looks up the current location, its status
 * and the property person, and builds a HorseListItemLocationOwnershipPercentage.
 */
using System;
using System.Linq;

using AldeTro.UI.HorseList.ListItems;
using AldeTro.Data.DataContext;

namespace AldeTro.UI.HorseList.ViewBys
{
    /// <summary>
    /// Horses owned by our stable (wholly or in part).
    /// Lists horses where RoleDescription == "Related entity"
    /// </summary>
    public class OurHorsesViewBy : HorseViewBy
    {
        private readonly Role RelatedEntityRole;

        public override string Alias => "OurHorses";
        public override string Title => "Our " + App.Data.Config.AnimalTypePlural().ToLower();

        public override HorseOrderBy[] OrderByOptions => new[]
        {
            HorseOrderBy.Name,
            HorseOrderBy.Sire,
            HorseOrderBy.Dam,
            HorseOrderBy.Location,
            HorseOrderBy.PropertyName,
            HorseOrderBy.Age
        };

        public OurHorsesViewBy(TalrotoSqlEntityContext context) : base(context)
        {
            // The role comes from App.Data.TalrotoSql rather than this view's Context and is
            // matched ignoring case. It stays null when no such role exists, and every item
            // request then throws.
            this.RelatedEntityRole = App.Data.TalrotoSql.Roles
                .FirstOrDefault(
                    r => string.Equals(r.RoleDescription, "Related Entity", StringComparison.InvariantCultureIgnoreCase)
                );
        }

        /// <summary>
        /// Prepares Hrse for presentation and searching in list
        /// </summary>
        /// <param name="horse">Horse to prepare for list</param>
        /// <returns></returns>
        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            if (this.RelatedEntityRole == null)
                throw new InvalidOperationException("Related entity role cannot be resolved.");

            // Only shares whose DOS equals DateTime.MinValue count, held by non-expired current
            // people whose related-entity role has DateExpired at DateTime.MinValue. Parameters
            // bind in order: horse ID, DOS, role ID, role expiry.
            const string sql = @"SELECT Person.DisplayName
                       , Share.TheShare
                    FROM Share 
                    JOIN PersonRole ON Share.OID = PersonRole.PersonID
                    JOIN Person ON PersonRole.PersonID = Person.PersonID
                   WHERE Share.HID = ?
                     AND Share.DOS = ?
                     AND Person.Expired = 0
                     AND Person.CurrentPerson = 1
                     AND PersonRole.RoleID = ?
                     AND PersonRole.DateExpired = ?";

            // Largest share first, with ties ordered by holder name, so the percentage lines read
            // from the biggest holder down.
            var shareStubs = App.Data.TalrotoSql.Query<ShareStub>(sql, horse.HorseID, DateTime.MinValue, this.RelatedEntityRole.RoleID, DateTime.MinValue)
                .OrderByDescending(s => s.TheShare)
                .ThenBy(s => s.DisplayName)
                .ToArray();

            if (shareStubs.Length == 0)
                return null;

            Location location = this.Context.Locations.Where(l => l.LocationID == horse.CurrentLocationID)
                .FirstOrDefault();

            LocationStatus locationStatus = null;
            Person property = null;

            // With no current location, status and property stay null and the item shows the
            // no-location text; a StatusID or PersonID of 0 skips the matching scan.
            if (location != null)
            {
                if (location.StatusID != 0)
                {
                foreach (var status in Context.LocationStatuses)
                {
                    if (status.StatusID == location.StatusID)
                    {
                        locationStatus = status;
                        break;
                    }
                }
            }

            if (location.PersonID != 0)
            {
                foreach (var personOrProperty in Context.People)
                {
                    if (personOrProperty.PersonID == location.PersonID)
                    {
                        property = personOrProperty;
                        break;
                    }
                }
            }
            }

            return new HorseListItemLocationOwnershipPercentage(horse, location, locationStatus, property, shareStubs);
        }
    }
}
