using AldeTro.Models.Vetting;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// A page to list lameness procedures
    /// </summary>
    public class SelectLamenessProcedurePage : SelectProcedurePage
    {
        // This is slightly unnecessary because the parent SelectProcedurePage
        // class will act on the integer passed to it's base constructor, but
        // we throw an exception here just to make it more clear to the deveoper what's wrong
        protected override IEnumerable<Procedure> EnumerateProcedures()
        {
            // Lists every lameness procedure regardless of type, so a type filter would have no
            // meaning here.
            if (ProcedureTypeID != 0)
                throw new NotSupportedException("Non-zero ProcedureTypeID.");

            // Unlike the base enumeration, this skips the mobile-support and work-profile filters.
            foreach (var p in App.Data.TalrotoSql.Procedures)
            {
                if (VetCheck.IsLamenessProcedure(p))
                    yield return p;
            }
        }

        public SelectLamenessProcedurePage() : base(0, true) { }
    }
}
