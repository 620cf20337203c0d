/*
 * Lists the ad hoc reports the current user may open, optionally limited to one category, in a
 * table with one section per first letter of the title. The constructor builds the table once
 * through FillTable, which reads the filtered reports from App.Data. Tapping a row raises
 * ReportSelected and runs a command. That command opens a parameters page when the report has
 * parameters; otherwise it loads the report. Reports with a CrystalName are downloaded through a
 * dialogue and opened, and the rest are shown in a grid page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using AldeTro.Models.Reports;
using AldeTro.UI.Dialogues;
using Java.IO;
using Xamarin.Forms;
using static AldeTro.Models.Reports.AdHocReportModel;

namespace AldeTro.UI.Forms.Pages
{
    public class SelectReportPage : ContentPage
    {
        private readonly TableView TableView;
        private readonly FormsNavigator FormsNavigator;

        public SelectReportPage(string category = null)
        {
            FormsNavigator = new FormsNavigator();
            Category = category;
            BackgroundColor = Color.White;
            // Title-cases the category, so "MONTHLY SALES" shows as "Monthly Sales"; a null or
            // empty category falls back to the generic heading.
            Title = string.IsNullOrEmpty(Category) ? "Select Report" : ToTitleCase(Category);
            Content = TableView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Data,
                BackgroundColor = Color.White,
            };
            // TableView must already be assigned here, because FillTable sets its Root.
            FillTable();
        }
        public string Category { get; }
        public event Action<AdHocReport> ReportSelected;

        private void FillTable()
        {
            var root = new TableRoot();
            // Groups reports by the uppercased first letter of the title and orders the sections
            // with the alphanumeric comparer, so titles "apple" and "Axe" share section "A".
            var reports = GetReportsInCategoryAllowedForUser()
                .GroupBy(GroupingKeySelector)
                .OrderBy(g => g.Key, AlphanumericStringCompararer.Instance);
            foreach (var group in reports)
            {
                var section = new TableSection(group.Key);
                foreach (var rep in group.OrderBy(r => r.Category, AlphanumericStringCompararer.Instance))
                {
                    // A non-empty CrystalName marks a report that LoadReport downloads rather than
                    // shows in a grid, hence the PDF suffix.
                    var title = string.IsNullOrEmpty(rep.CrystalName) ? rep.Title : rep.Title + " (PDF)";
                    var cell = new TextCell {
                        Text = title,
                        Command = new Command(() => ShowReportOrParametersPage(rep.AdHocReportID)),
                        TextColor = Color.Black
                    };
                    // A tap raises ReportSelected as well as running the cell's Command, so
                    // subscribers hear of the choice whichever way the report is then opened.
                    cell.Tapped += (s, e) => ReportSelected?.Invoke(rep);
                    section.Add(cell);
                }
                root.Add(section);
            }
            TableView.Root = root;
        }

        async void ShowReportOrParametersPage(int reportID)
        {
            // Any parameter row for this report sends the user to ReportParametersPage to supply
            // values; only reports without parameters load straight away.
            if (EnumerateReportParameters(reportID).Count() > 0)
            {
                var page = new ReportParametersPage(reportID);
                await FormsNavigator.NavigateToPage(page, Navigation);
            }
            else
            {
                LoadReport(reportID);
            }
        }

        private async void LoadReport(int reportID)
        {
            // First throws if no report has this ID.
            var report = App.Data.TalrotoSql.AdHocReports.First(selected => selected.AdHocReportID == reportID);

            if (!string.IsNullOrEmpty(report.CrystalName))
            {
                var url = GetUrl(report, null);
                var dialogue = new ReportDownloadingDialogue(Xamarin.Forms.Forms.Context, report, url);
                try
                {
                    dialogue.Show();
                    await dialogue.LoadDataAsync();
                    // The dialogue is dismissed once the data has loaded and before the report is
                    // opened; on failure it is dismissed in the catch instead.
                    dialogue.Dismiss();
                    await dialogue.OpenReportAsync();
                }
                catch (Exception ex)
                {
                    dialogue.Dismiss();
                    // Cancellation closes the dialogue without a message; any other error is shown
                    // with its full exception text.
                    if (!(ex is OperationCanceledException) && !(ex is System.Threading.Tasks.TaskCanceledException))
                    {
                        await new PopUpDialog { Title = "Error downloading report", Text = ex.ToString() }.ShowDialogAsync();
                    }
                }
            }
            else
            {
                var page = new ReportGridPage(reportID, null);
                await FormsNavigator.NavigateToPage(page, Navigation);
            }
        }

        private IEnumerable<AdHocReport> GetReportsInCategoryAllowedForUser()
        {
            var sc = StringComparison.OrdinalIgnoreCase;
            var allReportsInCategory = string.IsNullOrEmpty(Category) ?
                App.Data.TalrotoSql.AdHocReports :
                App.Data.TalrotoSql.AdHocReports.Where(r => string.Equals(r.Category, Category, sc));
            // When the config says ad hoc reports are not supported, the permission table is
            // skipped and every report in the category is returned.
            if (!App.Data.Config.AdHocReportsSupported()) return allReportsInCategory;
            var userPermissions = App.Data.TalrotoSql.AdHocReportPermissions.Where(p => p.PersonID == App.Data.Config.PremierPersonID);
            // A report is visible if it is allowed by default, or if the current person has at
            // least one permission row for it with IsAllowed set.
            return allReportsInCategory.Where(r => r.AllowByDefault || userPermissions.Count(p => p.AdHocReportID == r.AdHocReportID && p.IsAllowed) > 0);
        }

        private string GroupingKeySelector(AdHocReport report)
        {
            // Reports without a title are put in a "-" section.
            if (string.IsNullOrEmpty(report.Title)) return "-";
            return char.ToUpper(report.Title[0]).ToString();
        }
        private string ToTitleCase(string str)
        {
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

        protected virtual IEnumerable<AdHocReportParameter> EnumerateReportParameters(int reportID)
        {
            // Lazily yields this report's parameters, matching rows by report ID only.
            foreach (var p in App.Data.TalrotoSql.AdHocReportParameters) if (p.AdHocReportID == reportID) yield return p;
        }


    }
}
