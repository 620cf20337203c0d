/*
 * Keeps the people whose PersonID appears as a ClientID for the given account manager.
 */
using System.Collections.Generic;
using System.Linq;
using Talroto.Linq;
using AldeTro.Composites;
using AldeTro.Data.DataContext;

namespace AldeTro.Models.Filters.People
{
    public sealed class AccountManagerFilter : ICollectionFilter<Person>
    {
        private readonly HashSet<int> ClientIDs;

        public TalrotoSqlEntityContext TalrotoSql { get; }
        public string AccountManager { get; }

        public AccountManagerFilter(TalrotoSqlEntityContext talrotoSql, string accountManager)
        {
            TalrotoSql = talrotoSql;
            AccountManager = accountManager;

            // The client IDs are read once, here, so later changes to AccountManagerClients do not
            // affect a filter that already exists; ToHashSet drops duplicate IDs.
            ClientIDs = TalrotoSql.AccountManagerClients
                .Where(accountManagers => accountManagers.AccountManager == AccountManager)
                .Select(accountManagers => accountManagers.ClientID)
                .ToHashSet();
        }

        public IEnumerable<Person> Filter(IEnumerable<Person> entities)
        {
            return entities.Where(p => ClientIDs.Contains(p.PersonID));
        }
    }
}
