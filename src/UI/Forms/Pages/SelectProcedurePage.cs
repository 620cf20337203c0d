/*
 * Shows a grouped, scrollable list of procedures and raises ProcedureSelected with the procedure
 * the user taps. The constructor stores the filter settings and then calls FillTable. FillTable
 * takes procedures from the virtual EnumerateProcedures, optionally drops system procedures,
 * groups them by GroupingKeySelector, and sorts both sections and rows with the alphanumeric
 * comparer. Because FillTable runs during base construction, an override of EnumerateProcedures
 * may rely only on ProcedureTypeID, ShowSystemProcedures and other state set before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// A page to list procedures
    /// </summary>
    public class SelectProcedurePage : ContentPage
    {
        private readonly ScrollableTableView TableView;

        public int ProcedureTypeID { get; }
        public bool ShowSystemProcedures { get; }

        public SelectProcedurePage(int procedureTypeID = 0, bool showSystemProcedures = true)
        {
            ProcedureTypeID = procedureTypeID;
            ShowSystemProcedures = showSystemProcedures;
            BackgroundColor = Color.White;
            // A type ID of 0 means all types, with a generic title. Any other ID shows that type's
            // name.
            Title = ProcedureTypeID == 0 ? "Select Procedure" : App.Data.TalrotoSql.ProcedureTypes.Find(ProcedureTypeID)?.ProcedureTypeName;
            TableView = new ScrollableTableView
            {
                AndroidFastScrollEnabled = true,
                HasUnevenRows = true,
                Intent = TableIntent.Form
            };
            Content = TableView;
            // Must follow the property assignments above, because FillTable and the enumeration
            // both read them.
            FillTable();
        }

        public event Action<Procedure> ProcedureSelected;

        private void FillTable()
        {
            var table = new Xamarin.Forms.TableRoot();
            var procedures = EnumerateProcedures();
            if (!ShowSystemProcedures)
            {
                // Keeps only procedures whose SystemProcedure is null or empty.
                procedures = procedures.Where(p => string.IsNullOrEmpty(p.SystemProcedure));
            }
            var sections = procedures.GroupBy(GroupingKeySelector).OrderBy(g => g.Key, AlphanumericStringCompararer.Instance);
            var sb = new StringBuilder();
            foreach (var group in sections)
            {
                var section = new TableSection(group.Key);

                foreach (var proc in group.OrderBy(p => p.Description, AlphanumericStringCompararer.Instance))
                {
                    // One builder is reused for every row, so it is cleared before each detail
                    // line.
                    sb.Clear();
                    if (ProcedureTypeID == 0)
                    {
                        sb.Append(App.Data.TalrotoSql.ProcedureTypes.Find(ProcedureTypeID)?.ProcedureTypeName);
                    }
                    if (App.Config.ProceduresScreenShowCosts)
                    {
                        if(sb.Length != 0)
                        {
                            sb.Append(" - ");
                        }
                        // For example, an Amount of 1234.5 gives "$1,234.50", or "$0.50" for 0.5.
                        // Grouping and decimal marks follow the current culture.
                        sb.Append(proc.Amount.ToString("$###,##0.00"));
                    }
                    var cell = new TextCell
                    {
                        Text = proc.Description,
                        TextColor = Color.Black,
                        Detail = sb.ToString(),
                        DetailColor = UIConstants.SlateGrayForms
                    };
                    // The foreach variable is fresh on each pass, so each cell raises the
                    // procedure for its own row.
                    cell.Tapped += (s, e) =>
                    {
                        ProcedureSelected?.Invoke(proc);
                    };
                    section.Add(cell);
                }

                table.Add(section);
            }

            // Assigning Root replaces the whole table at once.
            TableView.Root = table;
        }

        /// <summary>
        /// With no type filter, rows are grouped by the name of their procedure type, and "-" is
        /// used when the type or its name is missing. With a filter, rows are grouped by the
        /// upper-cased first letter of the description, so "bandage" goes under "B" and an empty
        /// description under "-".
        /// </summary>
        private string GroupingKeySelector(Procedure procedure)
        {
            if (ProcedureTypeID == 0)
            {
                var t = App.Data.TalrotoSql.ProcedureTypes.Find(procedure.ProcedureTypeID);
                if (!string.IsNullOrEmpty(t?.ProcedureTypeName))
                {
                    return t.ProcedureTypeName;
                }
                else
                {
                    return "-";
                }
            }
            if (!string.IsNullOrEmpty(procedure.Description))
            {
                return char.ToUpper(procedure.Description[0]).ToString();
            }
            return "-";
        }

        protected virtual IEnumerable<Procedure> EnumerateProcedures()
        {
            foreach (var procedure in App.Data.TalrotoSql.Procedures)
            {
                // SingleOrDefault throws if two types share the ID. A missing type gives null,
                // which makes the next comparison false, so the procedure is not skipped.
                var p = App.Data.TalrotoSql.ProcedureTypes.SingleOrDefault(pt => pt.ProcedureTypeID == procedure.ProcedureTypeID);
                if (p?.WorkProfileID > 0) continue;
                if (!procedure.IsSupportedOnMobile()) continue;
                if (ProcedureTypeID == 0 || procedure.ProcedureTypeID == ProcedureTypeID)
                {
                    // Lameness procedures are always left out here. Subclasses that need them
                    // override this method.
                    if (AldeTro.Models.Vetting.VetCheck.IsLamenessProcedure(procedure))
                        continue;
                    yield return procedure;
                }
            }
        }
    }
}
