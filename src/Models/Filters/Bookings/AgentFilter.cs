/*
 * Keeps the stallion bookings whose AgentID equals the agent ID given at construction; Filter
 * never reads the stored context, and the comparison runs lazily as the result is enumerated.
 */
using Talroto.Linq;
using AldeTro.Data.DataContext;
using System.Collections.Generic;
using System.Linq;

namespace AldeTro.Models.Filters.Bookings
{
    public sealed class AgentFilter : ICollectionFilter<StallionBooking>
    {
        public TalrotoSqlEntityContext TalrotoSql { get; }

        public int AgentID { get; }

        public AgentFilter(TalrotoSqlEntityContext talrotoSql, int agentID)
        {
            TalrotoSql = talrotoSql;
            AgentID = agentID;
        }

        public IEnumerable<StallionBooking> Filter(IEnumerable<StallionBooking> entities)
        {
            return entities.Where(sb => sb.AgentID == AgentID);
        }
    }
}
