/*
 * Shows every horse that passes the shared filter as a nickname row. Sorting is offered by name,
 * status, status date, stud category, type and age.
 */
using AldeTro.UI.HorseList.ListItems;
using Xamarin.Forms;

namespace AldeTro.UI.HorseList.ViewBys
{
    public class HorsesNickname : HorseViewBy
    {
        /// <summary>
        /// This constant lets other code refer to this view's alias without needing an instance.
        /// </summary>
        public const string CONSTANT_ALIAS = "HorsesNickname";
        public HorsesNickname(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
            : base(context)
        {
        }

        public override string Alias => CONSTANT_ALIAS;

        public override string Title => App.Data.Config.AnimalTypePlural() + " with Nicknames";

        public override HorseOrderBy[] OrderByOptions => new[]
        {
            HorseOrderBy.Name,
            HorseOrderBy.CurrentStatus,
            HorseOrderBy.CurrentStatusDate,
            HorseOrderBy.StudCategory,
            HorseOrderBy.TypeOfHorse,
            HorseOrderBy.Age
        };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            return new HorseListItemNickname(horse);
        }
    }
}
