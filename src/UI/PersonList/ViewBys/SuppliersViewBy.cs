/*
 * Lists people holding the Supplier role, matched case-insensitively, with "Suppliers" as both the
 * alias and the title.
 */
namespace AldeTro.UI.PersonList.ViewBys
{
    public sealed class SuppliersViewBy : RoleBasedPersonViewBy
    {
        public override string Alias => "Suppliers";
        public override string Title => "Suppliers";
        protected override string RoleDescription => "Supplier";

        public SuppliersViewBy(Data.DataContext.TalrotoSqlEntityContext context) : base(context) { }
    }
}
