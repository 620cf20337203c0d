/*
 * Lists the people who currently hold the role that a subclass names. GetAllScrollListItems looks
 * up that role's ID once and caches it. It then queries matching people, filters them through
 * TestEntity, builds list items and reports progress as a percentage. CreateScrollListItem turns a
 * single person into an item only if that person has the role.
 */
using Talroto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AldeTro.UI.PersonList.ViewBys
{
    public abstract class RoleBasedPersonViewBy : PersonViewBy
    {
        protected abstract string RoleDescription { get; }

        /// <summary>
        /// -1 means the role ID is not resolved yet. It stays -1 while no role matches, so each
        /// later call scans the roles again and throws.
        /// </summary>
        private int _roleID = -1;

        protected RoleBasedPersonViewBy(Data.DataContext.TalrotoSqlEntityContext context) : base(context) { }

        /// <summary>
        /// Because this is an iterator, none of the body runs until enumeration starts. The role
        /// lookup, the exception and the query all happen then, not when the method is called.
        /// </summary>
        public override IEnumerable<PersonListItemTemplate> GetAllScrollListItems(CancellationToken cancellationToken, IProgress<int> progress)
        {
            if (this._roleID == -1)
            {
                foreach (var r in this.Context.Roles)
                {
                    // The match ignores case, and the first matching role wins if several share
                    // the description.
                    if (r.RoleDescription.Equals(RoleDescription, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this._roleID = r.RoleID;
                        break;
                    }
                }
            }

            if (this._roleID == -1)
            {
                throw new InvalidOperationException($"{RoleDescription} role not found.");
            }

            // Only person-role links whose DateExpired equals DateTime.MinValue are selected.
            string sql = @"SELECT Person.*
                    FROM Person
                    JOIN PersonRole ON Person.PersonID = PersonRole.PersonID
                   WHERE PersonRole.RoleID = ?
                     AND PersonRole.DateExpired = ?";
            var persons = this.Context.Query<Person>(sql, this._roleID, DateTime.MinValue)
                .ToArray();

            int personI = 0;
            int personCount = persons.Count();
            int previousProgress = -1;

            // Current shares, used to display % shares in the list items.
            IEnumerable<Share> currentShares = App.Data.TalrotoSql.Shares.Where(s => s.DOS == DateTime.MinValue);

            foreach (var person in persons)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (this.TestEntity(person))
                {
                    // Both branches call the base implementation directly, so this class's own
                    // role check is skipped here. The SQL query has already restricted the people
                    // to the role.
                    if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.EvlaRia)
                    {
                        var newItem = base.CreateScrollListItem(person, currentShares);
                        if (newItem != null)
                        {
                            yield return newItem;
                        }
                    }
                    else
                    {
                        var newItem = base.CreateScrollListItem(person);
                        if (newItem != null)
                        {
                            yield return newItem;
                        }
                    }
                }

                // Report progress.
                if (progress != null)
                {
                    // Progress is reported only when the percentage changes, so repeated equal
                    // values are not sent again.
                    int thisProgress = Percentage.Calculate(++personI, personCount);
                    if (thisProgress != previousProgress)
                    {
                        progress.Report(thisProgress);
                        previousProgress = thisProgress;
                    }
                }
            }
        }

        public override PersonListItemTemplate CreateScrollListItem(Person person)
        {
            if (this._roleID == -1)
            {
                foreach (var r in this.Context.Roles)
                {
                    if (r.RoleDescription.Equals(RoleDescription, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this._roleID = r.RoleID;
                        break;
                    }
                }
            }

            if (this._roleID == -1)
            {
                throw new InvalidOperationException($"{RoleDescription} role not found.");
            }

            // Any PersonRole row for this person and role counts, whatever its DateExpired.
            // Returning null tells callers to skip the person.
            if (this.Context.PersonRoles.Where(pr => pr.PersonID == person.PersonID && pr.RoleID == _roleID).FirstOrDefault() != null)
            {
                return base.CreateScrollListItem(person);
            }
            else
            {
                return null;
            }
        }
    }
}
