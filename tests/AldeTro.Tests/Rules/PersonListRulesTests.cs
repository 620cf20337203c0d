/*
 * Each test gets a cache database in a fresh temp file, deleted in Dispose. The tests check three
 * things: AccountManagerFilter against rows in that database, the default filter from
 * PersonFilterBuilder, and the surname comparer and first-letter grouping. The grouping tests wrap
 * each person in a list item.
 */
using System;
using System.IO;
using System.Linq;
using AldeTro.Composites;
using AldeTro.Data.DataContext;
using AldeTro.Models.Filters.People;
using AldeTro.UI.PersonList;
using Xunit;

namespace AldeTro.Tests.Rules
{
    /// <summary>
    /// The rules the people list rests on: which people pass its filter and how a sort orders and
    /// groups them.
    /// </summary>
    public class PersonListRulesTests : IDisposable
    {
        /// <summary>
        /// A Guid in the file name keeps each test's database apart.
        /// </summary>
        readonly string DatabasePath = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid() + ".db");
        readonly TalrotoSqlEntityContext Cache;

        public PersonListRulesTests()
        {
            Cache = new TalrotoSqlEntityContext(DatabasePath);
        }

        public void Dispose()
        {
            Cache.Dispose();
            File.Delete(DatabasePath);
        }

        /// <summary>
        /// The minimal subclass lets the surname comparer and letter selector, which work on list
        /// items, be applied to plain Person objects.
        /// </summary>
        sealed class Item : PersonListItemTemplate
        {
            public Item(Person person) : base(person)
            {
            }
        }

        /// <summary>
        /// Every person made here is current and unexpired, so only the field a test changes
        /// decides the outcome.
        /// </summary>
        static Person P(int id, string displayName, string surname = null) => new Person { PersonID = id, DisplayName = displayName, Surname = surname, CurrentPerson = true };

        [Fact]
        public void AccountManagerKeepsOnlyThatManagersClients()
        {
            Cache.AccountManagerClients.Insert(new AccountManagerClient { AccountManager = "Jane Smith", ClientID = 1 });
            Cache.AccountManagerClients.Insert(new AccountManagerClient { AccountManager = "Alan Reid", ClientID = 2 });
            Cache.AccountManagerClients.Insert(new AccountManagerClient { AccountManager = "Jane Smith", ClientID = 3 });

            // Clients 1 and 3 belong to Jane Smith, 2 belongs to another manager, and 4 has no
            // manager row, so only 1 and 3 are kept.
            var kept = new AccountManagerFilter(Cache, "Jane Smith").Filter(new[] { P(1, "A"), P(2, "B"), P(3, "C"), P(4, "D") });

            Assert.Equal(new[] { 1, 3 }, kept.Select(p => p.PersonID));
        }

        [Fact]
        public void WithoutAManagerTheFilterStillDropsExpiredAndFormerPeople()
        {
            var people = new[] { P(1, "A"), P(2, "B"), P(3, "C") };
            people[1].Expired = true;
            people[2].CurrentPerson = false;

            // The builder runs with no manager set, yet person 2 (expired) and person 3 (not
            // current) are dropped.
            var kept = new PersonFilterBuilder(App.Data).Build().Filter(people);

            Assert.Equal(new[] { 1 }, kept.Select(p => p.PersonID));
        }

        [Fact]
        public void SurnameSortPutsFirmsFirstUnderADashAndBreaksTiesByDisplayName()
        {
            var items = new[] { P(1, "Zoe Lee", "Lee"), P(2, "Oakdale Farm"), P(3, "Amy Lee", "Lee"), P(4, "Tom Baxter", "Baxter") }
                .Select(p => new Item(p)).ToArray();

            // Trace: Oakdale Farm has no surname, so it comes first under "-". Baxter comes before
            // Lee, and the two Lees fall back to display name, Amy before Zoe, giving 2, 4, 3, 1.
            var sorted = items.OrderBy(i => i, PersonOrderBy.Surname.Comparer).ToArray();

            Assert.Equal(new[] { 2, 4, 3, 1 }, sorted.Select(i => i.Entity.PersonID));
            Assert.Equal(new[] { "-", "B", "L", "L" }, sorted.Select(PersonOrderBy.Surname.FirstLetterSelector));
        }
    }
}
