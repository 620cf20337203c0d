/*
 * Person view that hands the role description "Property" to RoleBasedPersonViewBy, under both the
 * alias and the title "Properties".
 */
using AldeTro.Data.DataContext;

namespace AldeTro.UI.PersonList.ViewBys
{
    public sealed class PropertiesViewBy : RoleBasedPersonViewBy
    {
        public override string Alias { get { return "Properties"; } }

        public override string Title { get { return "Properties"; } }

        protected override string RoleDescription { get { return "Property"; } }

        public PropertiesViewBy(TalrotoSqlEntityContext context)
            : base(context)
        {
        }
    }
}
