/*
 * Builds a horse list entry whose extra line describes the horse's last procedure: its date,
 * description, days since and, when known, who performed it. That line is built only when both the
 * history entry and the procedure are supplied; otherwise it stays empty. Both objects are kept on
 * the item through the procedure interfaces.
 */
using System;

using Talroto;


namespace AldeTro.UI.HorseList.ListItems
{
    /// <summary>
    /// List item for horse and the last procedure it had.
    /// Template for 'HorsesNotWormedViewBy' view.
    /// </summary>
    public class HorseListItemLastProcedure : HorseListItemTemplate, IHaveProcedureHistory, IHaveProcedure
    {
        public ProcedureHistory ProcedureHistory { get; private set; }
        public Procedure Procedure { get; private set; }

        /// <param name="horse">Horse the procedure was applied to.</param>
        /// <param name="lastProcedure">Procedure history entry.</param>
        /// <param name="procedure">Procedure details.</param>
        public HorseListItemLastProcedure(Horse horse, ProcedureHistory lastProcedure, Procedure procedure) : base(horse)
        {
            this.ProcedureHistory = lastProcedure;
            this.Procedure = procedure;

            string secondaryText1 = Talroto.StringExtensions.IfEmpty(this.Entity.Sire, "-") + " / " + Talroto.StringExtensions.IfEmpty(this.Entity.Dam, "-");
            string secondaryText2 = this.Entity.GetAgeColourSex();
            string secondaryText3 = "";

            if ((lastProcedure != null) && (procedure != null))
            {
                var procedureDate = lastProcedure.ProcedureDate.ToShortDateString();
                var procedureName = procedure.Description;
                // Whole days since the procedure, counted from the current time, so a procedure 36
                // hours ago gives 1 and "1 day", while 0 gives "0 days".
                var days = (DateTime.Now - lastProcedure.ProcedureDate).Days;
                var daysText = days == 1 ? "day" : "days";
                secondaryText3 = $"{procedureDate} {procedureName} ({days} {daysText} ago)";
                // A PerformedByID of 0 means no performer is recorded; a nonzero ID that finds no
                // person adds nothing to the line.
                if (lastProcedure.PerformedByID != 0)
                {
                    var person = App.Data.TalrotoSql.People.Find(lastProcedure.PerformedByID);
                    if (person != null)
                    {
                        secondaryText3 += $" performed by {person.DisplayName}";
                    }
                }
            }
            this.PrimaryText = horse.Name;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, secondaryText3);
        }
    }
}
