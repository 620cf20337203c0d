/*
 * Person view that hands the role description "Owner" to RoleBasedPersonViewBy, under both the
 * alias and the title "Owners".
 */
using AldeTro.Data.DataContext;

namespace AldeTro.UI.PersonList.ViewBys
{
    public sealed class OwnersViewBy : RoleBasedPersonViewBy
    {
        public override string Alias { get { return "Owners"; } }

        public override string Title { get { return "Owners"; } }

        protected override string RoleDescription { get { return "Owner"; } }

        public OwnersViewBy(TalrotoSqlEntityContext context)
            : base(context)
        {
        }
    }
}
