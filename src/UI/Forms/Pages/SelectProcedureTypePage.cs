/*
 * First step of a two-step procedure picker. It lists an "Any procedure type" row, then one row
 * for each procedure type without a work profile that has mobile-supported procedures, showing
 * their count. Tapping a row pushes a SelectProcedurePage for that type ID (0 for any) and passes
 * that page's ProcedureSelected on to this page's own event. Subscribers here therefore receive
 * the final choice made on the second page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// On the new Vetting Check page, this selects the type of procedure containing the items
    /// you want to check off
    /// </summary>
    public class SelectProcedureTypePage : ContentPage
    {
        private readonly TableView TableView;

        /// <summary>
        /// A lazy iterator that queries the procedure list again on every enumeration.
        /// </summary>
        public static IEnumerable<Procedure> SupportedProcedures
        {
            get
            {
                foreach (var p in App.Data.TalrotoSql.Procedures)
                {
                    if (p.IsSupportedOnMobile())
                    {
                        yield return p;
                    }
                }
            }
        }

        public SelectProcedureTypePage()
        {
            BackgroundColor = Color.White;
            Title = "Select Procedure Type";
            Content = TableView = new TableView();
            FillTable();
        }

        public event Action<Procedure> ProcedureSelected;

        private void FillTable()
        {
            var section = new TableSection();
            var anyProcedureCell = new TextCell
            {
                Text = "Any procedure type",
                TextColor = Color.Black,
                Command = new Command(() =>
                {
                    ShowSelectProcedurePage(0);
                })
            };
            section.Add(anyProcedureCell);
            // Taken into an array once, so counting for each type does not enumerate the source
            // again.
            var procedures = SupportedProcedures.ToArray();
            // Types are ordered by name with the default string comparer, not the alphanumeric
            // comparer used on the next page.
            foreach (var pt in App.Data.TalrotoSql.ProcedureTypes.Where(pt => pt.WorkProfileID == 0).OrderBy(pt => pt.ProcedureTypeName))
            {
                var count = procedures.Count(p => p.ProcedureTypeID == pt.ProcedureTypeID && p.IsSupportedOnMobile());
                if (count == 0)
                    continue;
                var cell = new TextCell
                {
                    Text = $"{(pt.ProcedureTypeName ?? "")}".Trim() + " (" +  $"{(count)}" + ")",
                    TextColor= Color.Black,
                    Command = new Command(() =>
                    {
                        ShowSelectProcedurePage(pt.ProcedureTypeID);
                    })
                };
                section.Add(cell);
            }

            TableView.Root = new TableRoot { section };
        }

        /// <summary>
        /// Each tap builds a new page with its own subscription, so a selection on that page raises
        /// this page's event once.
        /// </summary>
        private async void ShowSelectProcedurePage(int procedureTypeID)
        {
            var page = new SelectProcedurePage(procedureTypeID);
            page.ProcedureSelected += procedure =>
            {
                ProcedureSelected?.Invoke(procedure);
            };
            await Navigation.PushAsync(page);
        }

    }
}
