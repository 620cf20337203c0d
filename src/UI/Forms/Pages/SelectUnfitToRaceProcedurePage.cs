using AldeTro.Models.Vetting;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// A page to list unfit to race procedures
    /// </summary>
    public class SelectUnfitToRaceProcedurePage : SelectProcedurePage
    {
        // This is slightly unnecessary because the parent SelectProcedurePage
        // class will act on the integer passed to it's base constructor, but
        // we throw an exception here just to make it more clear to the deveoper what's wrong
        protected override IEnumerable<Procedure> EnumerateProcedures()
        {
            // This list is not limited by procedure type, so only the unfiltered constructor value
            // is valid.
            if (ProcedureTypeID != 0)
                throw new NotSupportedException("Non-zero ProcedureTypeID.");

            foreach (var p in App.Data.TalrotoSql.Procedures)
            {
                // Lameness procedures are excluded so they appear only on their own page.
                if (VetCheck.IsUnfitToRaceProcedure(p) && !VetCheck.IsLamenessProcedure(p))
                    yield return p;
            }
        }

        public SelectUnfitToRaceProcedurePage() : base(0, true) { }
    }
}
