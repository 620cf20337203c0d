/*
 * Keeps the people who hold a given role through a role row whose DateExpired is
 * DateTime.MinValue.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.People
{
    public sealed class PersonRoleFilter : ICollectionFilter<Person>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }
        public int RoleID { get; }

        public PersonRoleFilter(TalrotoSqlEntityContext talrotoSql, int roleID)
        {
            TalrotoSql = talrotoSql;
            RoleID = roleID;
        }

        public IEnumerable<Person> Filter(IEnumerable<Person> entities)
        {
            // The join follows PersonRoles order and yields a person once for each matching role
            // row; input people with no such row are dropped.
            return TalrotoSql.PersonRoles
                .Where(pr => pr.RoleID == RoleID)
                .AsEnumerable()
                .Where(pr => pr.DateExpired == System.DateTime.MinValue)
                .Join(entities, pr => pr.PersonID, p => p.PersonID, (pr, p) => p);
        }
    }
}
