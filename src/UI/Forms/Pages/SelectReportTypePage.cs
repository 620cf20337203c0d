/*
 * Shows one list of report categories, each with the number of reports the current user may see,
 * plus an entry covering every report. Choosing an entry opens SelectReportPage for that category,
 * or null for all. That page's ReportSelected is relayed through this page's own event, so a
 * subscriber here hears about selections made one level down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talroto;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    public class SelectReportTypePage : ContentPage
    {
        private readonly TableView TableView;
        private readonly FormsNavigator FormsNavigator = new FormsNavigator();

        public SelectReportTypePage()
        {
            BackgroundColor = Color.White;
            Title = "Select Report Type";
            Content = TableView = new TableView { BackgroundColor = Color.White };
            FillTable();
        }

        public event Action<AdHocReport> ReportSelected;

        private void FillTable()
        {
            var section = new TableSection
            {
                new TextCell
                {
                    Text = "Any report type",
                    Command = new Command(() => ShowSelectReportPage(null))
                }
            };

            // Each row reads like "Sales (3)"; the trimmed key is both shown and passed on as the
            // category filter.
            foreach (var category in GetReportCategoriesAndNumReportsForUser())
            {
                section.Add(new TextCell
                {
                    Text = $"{ToTitleCase(category.Key.Trim())} ({category.Value})",
                    Command = new Command(() => ShowSelectReportPage(category.Key.Trim()))
                });
            }
            TableView.Root = new TableRoot { section };
        }

        private async void ShowSelectReportPage(string reportCategory)
        {
            var page = new SelectReportPage(reportCategory);
            // A fresh handler is attached to each page opened, one per navigation.
            page.ReportSelected += report => ReportSelected?.Invoke(report);
            await FormsNavigator.NavigateToPage(page, Navigation);
        }

        private Dictionary<string, int> GetReportCategoriesAndNumReportsForUser()
        {
            var sc = StringComparison.OrdinalIgnoreCase;
            var dict = new Dictionary<string, int>();
            // Categories are de-duplicated ignoring case under the current culture, so "Sales" and
            // "SALES" give one key. This also keeps Dictionary.Add below from meeting a duplicate
            // key.
            var categories = App.Data.TalrotoSql.AdHocReports
                .OrderBy(rt => rt.Category)
                .Select(rt => rt.Category)
                .Distinct(StringComparer.CurrentCultureIgnoreCase);
            var userPermissions = App.Data.TalrotoSql.AdHocReportPermissions.Where(p => p.PersonID == App.Data.Config.PremierPersonID);
            foreach (var category in categories)
            {
                var allReportsInCategory = App.Data.TalrotoSql.AdHocReports.Where(r => string.Equals(r.Category, category, sc));
                // Uses the same visibility rule as the report list: allowed by default, or at
                // least one IsAllowed permission row for the current person. Here it is applied
                // with no config check.
                var allowedReportsInCategory = allReportsInCategory.Where(r => r.AllowByDefault || userPermissions.Count(p => p.AdHocReportID == r.AdHocReportID && p.IsAllowed) > 0);
                var count = allowedReportsInCategory.Count();
                // Categories with no visible reports are left out, so no row ever shows "(0)".
                if (count > 0) dict.Add(category, count);
            }
            return dict;
        }
        private string ToTitleCase(string str)
        {
            // Lowercasing first matters because ToTitleCase leaves all-uppercase words unchanged.
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

    }
}
