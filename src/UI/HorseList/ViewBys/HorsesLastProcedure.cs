/*
 * Lists every horse that passes the shared filter with its most recent procedure, if it has one.
 */
using System.Linq;
using AldeTro.UI.HorseList.ListItems;

namespace AldeTro.UI.HorseList.ViewBys
{
    using Talroto.Collections.Generic;


    class HorsesLastProcedure : HorseViewBy
    {
        public HorsesLastProcedure(AldeTro.Data.DataContext.TalrotoSqlEntityContext context)
                    : base(context)
        {
        }

        public override string Alias => "LastProcedure";

        public override string Title
        {
            get
            {
                if (App.Settings.TrainerID != 0)
                {
                    return "Trainer's " + App.Data.Config.AnimalTypePlural().ToLower() + ", last procedure";
                }
                else
                {
                    return "All " + App.Data.Config.AnimalTypePlural().ToLower() + ", last procedure"; ;
                }
            }
        }

        public override HorseOrderBy[] OrderByOptions => new[]
        {
                HorseOrderBy.Name,
                HorseOrderBy.Sire,
                HorseOrderBy.Dam,
                HorseOrderBy.Age
            };

        public override HorseListItemTemplate CreateScrollListItem(Horse horse)
        {
            // The ? placeholder is bound to the horse's ID as a query parameter.
            var query = 
                    @"SELECT * 
                            FROM ProcedureHistory
                           WHERE HorseId = ?";

            // All of the horse's history is loaded and then sorted in memory: the latest procedure
            // date comes first, and for equal dates the record with the latest Created value wins.
            var lastProc = Context.Query<ProcedureHistory>(query, horse.HorseID)
                                                .OrderByDescending(ph => ph.ProcedureDate)
                                                .ThenByDescending(ph => ph.Created)
                                                .FirstOrDefault();

            if (lastProc != null)
            {
                // The procedure is looked up in the app-wide data rather than in Context.
                var proc = App.Data.TalrotoSql.Procedures.FirstOrDefault(p => p.ProcedureID == lastProc.ProcedureID);
                if (proc != null)
                {
                    return new HorseListItemLastProcedure(horse, lastProc, proc);
                }
            }

            // A horse with no history, or whose history points to no known procedure, still gets a
            // row, with both history and procedure null.
            return new HorseListItemLastProcedure(horse, null, null);
        }
    }
}
