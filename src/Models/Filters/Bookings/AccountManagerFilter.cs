/*
 * Keeps the stallion bookings tied to one account manager's clients, reading that manager's client
 * IDs from AccountManagerClients each time Filter runs.
 */
using Talroto.Linq;
using AldeTro.Data.DataContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.Models.Filters.Bookings
{
    public sealed class AccountManagerFilter : ICollectionFilter<StallionBooking>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }

        public string AccountManager { get; }

        public AccountManagerFilter(TalrotoSqlEntityContext talrotoSql, string accountManager)
        {
            TalrotoSql = talrotoSql;
            AccountManager = accountManager;
        }

        public IEnumerable<StallionBooking> Filter(IEnumerable<StallionBooking> entities)
        {
            var clients = TalrotoSql.AccountManagerClients.Where(accountManagers => accountManagers.AccountManager == AccountManager).Select(accountManagers => accountManagers.ClientID).ToHashSet();
            // A booking passes if its owner or its agent is one of those clients, so a manager
            // with no clients passes none.
            return entities.Where(sb => clients.Contains(sb.OwnerID) || clients.Contains(sb.AgentID));
        }
    }
}
