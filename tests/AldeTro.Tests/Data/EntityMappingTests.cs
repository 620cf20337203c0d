/*
 * Writes four people and their roles to a database file in a temporary folder for each instance.
 * It then checks that PersonRoleFilter keeps only the people holding an unexpired row of the
 * requested role. The folder name carries a new GUID, and Dispose deletes the folder with all it
 * holds.
 */
using System;
using System.IO;
using System.Linq;
using AldeTro.Composites;
using AldeTro.Data.DataContext;
using AldeTro.Models.Filters.People;
using Xunit;

namespace AldeTro.Tests.Data
{
    /// <summary>
    /// The app's entities written through its data contexts into temporary database files and read
    /// back the way the app reads them.
    /// </summary>
    public class EntityMappingTests : IDisposable
    {
        const int Trainer = 3;
        const int Owner = 4;

        readonly string Folder = Path.Combine(Path.GetTempPath(), "aldetro-data-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        /// <summary>
        /// The caller owns the returned context and disposes it. Person 1 has an unexpired trainer
        /// row and an owner row, and person 2 has one unexpired and one expired trainer row. Person
        /// 3 has only an expired trainer row, and person 4 has no roles.
        /// </summary>
        TalrotoSqlEntityContext PeopleWithRoles()
        {
            var context = new TalrotoSqlEntityContext(Path.Combine(Folder, "EntityCache.db"));
            context.People.Insert(new Person { PersonID = 1, DisplayName = "Zed", CurrentPerson = true });
            context.People.Insert(new Person { PersonID = 2, DisplayName = "Amy", CurrentPerson = true });
            context.People.Insert(new Person { PersonID = 3, DisplayName = "Bob", CurrentPerson = true });
            context.People.Insert(new Person { PersonID = 4, DisplayName = "Cy", CurrentPerson = true });
            // Rows as the server sends them, without a local key.
            context.PersonRoles.InsertAll(new[]
            {
                new PersonRole { PersonID = 1, RoleID = Trainer, DateEffective = new DateTime(2020, 1, 1) },
                new PersonRole { PersonID = 1, RoleID = Owner },
                new PersonRole { PersonID = 2, RoleID = Trainer },
                new PersonRole { PersonID = 2, RoleID = Trainer, DateExpired = new DateTime(2019, 6, 30) },
                new PersonRole { PersonID = 3, RoleID = Trainer, DateExpired = new DateTime(2021, 5, 1) },
            });
            return context;
        }

        [Fact]
        public void PersonRoleFilterKeepsPeopleWithAnUnexpiredRole()
        {
            using (var context = PeopleWithRoles())
            {
                // The people passed to the filter carry only PersonID, so whether they are kept
                // can rest only on that ID.
                var people = Enumerable.Range(1, 4).Select(id => new Person { PersonID = id }).ToArray();

                var trainers = new PersonRoleFilter(context, Trainer).Filter(people);
                var owners = new PersonRoleFilter(context, Owner).Filter(people);

                // Person 2 stays despite an expired trainer row because another of its rows is
                // unexpired. Person 3 drops because its only row expired, and person 4 has no role
                // at all.
                Assert.Equal(new[] { 1, 2 }, trainers.Select(p => p.PersonID).OrderBy(id => id));
                Assert.Equal(new[] { 1 }, owners.Select(p => p.PersonID));
            }
        }
    }
}
