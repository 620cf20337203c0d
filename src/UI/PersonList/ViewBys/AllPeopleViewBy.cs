/*
 * Unrestricted person view, titled "All people and firms", that keeps the base PersonViewBy
 * filtering unchanged.
 */
using AldeTro.Data.DataContext;

namespace AldeTro.UI.PersonList.ViewBys
{
    public class AllPeopleViewBy : PersonViewBy
    {
        public AllPeopleViewBy(TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => "AllPeopleAndFirms";

        public override string Title => "All people and firms";
    }
}
