/*
 * Exercises reports through the phone: grids, list views and PDFs handed to a viewer, each checked
 * by searching the screen text returned after a command. Each test logs in with a support account
 * inside try and logs off in finally. For PDF reports, Viewed takes the viewer screen, pulls the
 * file's relative path out of its content URI, and reads that file from the documents folder. It
 * returns the bytes as Latin-1 text, so the literal strings in the PDF can be searched.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AldeTro.Tests.Host;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// Ad-hoc reports from the main menu and from "Reports", as grids of the rows the Server
    /// computes, as lists, and as downloaded PDFs handed to a viewer.
    /// </summary>
    public class ReportsTests
    {
        /// <summary>
        /// Each command returns the screen text after it, and the asserts search that text.
        /// </summary>
        static string Do(string command) => TestDevice.Phone.Execute(command);

        [Fact]
        public void MainMenuReportsShowTheServersRowsForViewsAndPickedValues()
        {
            try
            {
                // The suggested view is listed on the screen the login leads to.
                Assert.Contains("Horses by sex", Session.LogIn("support:jane", "staff99"));

                // The suggested view opens at once.
                var screen = Do("tap Horses by sex");
                // Screen text begins with a "== PageName \"Title\"" header, so StartsWith checks
                // which page opened.
                Assert.StartsWith("== ReportGridPage \"Mares\"", screen);
                Assert.Contains("#0 Autumn Rose | Mare | 02/10/2012", screen);
                Assert.DoesNotContain("Gelding", screen);

                // A value picked from the Server's list goes to the report.
                Do("back");
                Do("tap Custom");
                // The Sex choices come from the Server's list, where Gelding shows as row #2.
                Assert.Contains("#2 Gelding", Do("tap Sex"));
                Do("tap Gelding");
                screen = Do("tap Generate Report");
                Assert.Contains("Silver Comet | Gelding", screen);
                Assert.Contains("Kingsford | Gelding", screen);
                Assert.DoesNotContain("Mare", screen);

                // Tapping a grid row opens that horse's own page.
                Assert.StartsWith("== HorseTabActivity \"Silver Comet\"", Do("tap Silver Comet"));
                Do("back");
                screen = Do("menu List view");
                Assert.StartsWith("== ReportListViewPage", screen);
                // The list view shows each row as label pairs of column name and value.
                Assert.Contains("Label \"Name\" | Label \"Kingsford\"", screen);

                // A saved view takes its dates from its SQL commands; no horse given means all horses.
                Do("back");
                Do("back");
                Do("back");
                Do("tap Treatments");
                // Treatments is reached from the main menu after the three backs, and "Last 30
                // days" is one of its saved views.
                screen = Do("tap Last 30 days");
                Assert.StartsWith("== ReportGridPage \"Last 30 days\"", screen);
                Assert.Contains("| Silver Comet | Lameness examination | 90.00 | Dr Sarah Lee", screen);
                Assert.Contains("| Kingsford | Shoeing - full set | 120.00 | Jim Walsh", screen);

                // On a German device the list view still reads the Server's 47.5 as 47.5.
                var culture = MainThread.Invoke(() => CultureInfo.CurrentCulture);
                // de-DE uses a comma for decimals, so the Server's 47.5 must show as "47,50". Read
                // with this culture instead, the point would be taken as a group separator and
                // give 475.
                MainThread.Invoke(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
                try
                {
                    screen = Do("menu List view");
                }
                finally
                {
                    // Restoring in finally keeps a failed command from leaving later tests on the
                    // German culture.
                    MainThread.Invoke(() => CultureInfo.CurrentCulture = culture);
                }
                Assert.Contains("Label \"47,50\"", screen);
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void ReportsItemTakesTextAndSwitchParametersAndRefusesAHorseNotHeldLocally()
        {
            try
            {
                Session.LogIn("support:jane", "staff99");
                // The Reports screen shows each category with its count of reports.
                Assert.Contains("Horse (3)", Do("tap Reports"));
                Do("tap Horse (3)");
                var screen = Do("tap Horses by name");
                // The Current horses switch starts on.
                Assert.Contains("Switch \"Current horses\" on", screen);

                Do("type \"Name contains\" o");
                screen = Do("tap Generate Report");
                Assert.Contains("Silver Comet | In training", screen);
                Assert.DoesNotContain("Midnight Express", screen);
                Assert.DoesNotContain("Old Timer", screen);

                Do("back");
                // Tapping the switch turns Current horses off, so a retired horse can appear in
                // the report.
                Do("tap Current horses");
                screen = Do("tap Generate Report");
                Assert.Contains("#0 Old Timer | Retired", screen);
                Assert.DoesNotContain("Silver Comet", screen);
                // A horse the Server reports but the device does not hold cannot be opened, and
                // its ID appears in the message.
                Assert.Contains("Unable to open horse with ID 207", Do("tap Old Timer"));

                // Harry has no report permissions, so only the reports allowed by default are listed.
                Session.LogOff();
                Session.LogIn("support:harry", "staff99");
                // Without report permissions, the Horse category holds 2 reports instead of 3.
                Assert.Contains("Horse (2)", Do("tap Reports"));
                Assert.DoesNotContain("Horse list", Do("tap Horse (2)"));
            }
            finally
            {
                Session.LogOff();
            }
        }

        [Fact]
        public void CrystalReportsAndStatementsDownloadAsPdfsForTheViewer()
        {
            try
            {
                Session.LogIn("support:jane", "staff99");
                // Horse list runs straight from the main menu, and its screen is the viewer with
                // the downloaded PDF.
                var pdf = Viewed(Do("tap Horse list"));
                // Text in a PDF page is drawn from parenthesised literal strings, so "(Horse
                // list)" matches a string drawn whole.
                Assert.Contains("(Horse list)", pdf);
                Assert.Contains("(Silver Comet | Gelding |", pdf);
                Assert.DoesNotContain("Old Timer", pdf);

                Do("back");
                Do("tap Owner statement");
                Do("tap Owner");
                Do("tap Mary Collins");
                pdf = Viewed(Do("tap Generate Report"));
                Assert.Contains("(Mary Collins)", pdf);
                // Parentheses inside a PDF string are escaped with a backslash; the C# "\\(" is
                // that single backslash.
                Assert.Contains("Bella Notte  Drench - Equimax  \\(40%\\)  $10.00", pdf);
            }
            finally
            {
                Session.LogOff();
            }
        }

        /// <summary>
        /// The text of the PDF the viewer on screen was handed, from the app's files folder.
        /// </summary>
        static string Viewed(string screen)
        {
            Assert.StartsWith("== Viewer", screen);
            var match = Regex.Match(screen, @"content://aldetro\.client\.androidapp\.provider/files/(\S+\.pdf) \(application/pdf\)");
            // Passing the screen as the message shows what was displayed when no PDF link is
            // found.
            Assert.True(match.Success, screen);
            // The captured relative path is read from under the MyDocuments folder, where the test
            // expects the downloaded file.
            var bytes = File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), match.Groups[1].Value));
            // Latin-1 maps each byte to exactly one char, so binary streams decode without error
            // and the ASCII text stays searchable.
            var text = Encoding.Latin1.GetString(bytes);
            Assert.StartsWith("%PDF-", text);
            return text;
        }
    }
}
