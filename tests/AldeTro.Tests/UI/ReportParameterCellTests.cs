/*
 * Each test restarts the test phone app on its login page through OnForms and builds a report
 * parameter cell on the UI thread. It then sets Value from text and reads back the typed value.
 * The picker keeps a valid choice, the switch reads only true-like text, and the date cell falls
 * back to today.
 */
using System;
using AldeTro.Composites;
using AldeTro.Tests.Host;
using AldeTro.Tests.Jobs;
using AldeTro.UI.Forms.Pages;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.UI
{
    /// <summary>
    /// The report parameter cells read the values that saved views, defaults and SQL commands give
    /// them as text: a value-list key, "1" or "true" for a switch, a date.
    /// </summary>
    public class ReportParameterCellTests
    {
        /// <summary>
        /// Runs on the UI thread of the app started on its login page, where Forms is set up.
        /// </summary>
        static void OnForms(Action action)
        {
            // Logging off first means Start brings the app up on the login page.
            Session.LogOff();
            TestDevice.Phone.Start(TestDevice.DataDirectory);
            MainThread.Invoke(action);
        }

        /// <summary>
        /// The parameter is visible and has a fixed prompt; only the data type changes between
        /// tests.
        /// </summary>
        static AdHocReportParameter Parameter(string dataType) => new AdHocReportParameter { Prompt = "P", DataType = dataType, Visible = true };

        [Fact]
        public void PickerCellTakesAKeyOfItsListAndKeepsItsChoiceForAnUnknownKey()
        {
            OnForms(() =>
            {
                var cell = new PickerCell(Parameter("int"))
                {
                    ItemSource = new[] { new AdHocValueListValue { Key = "104", Value = "Mary Collins" }, new AdHocValueListValue { Key = "105", Value = "Peter Nguyen" } }
                };
                // A new cell has no value until one is set.
                Assert.Null(cell.Value);

                cell.Value = "105";
                Assert.Equal("105", cell.Value);
                Assert.Equal("Peter Nguyen", cell.Control.Text);

                // 999 is not a key in the list, so it is ignored and 105 stays chosen.
                cell.Value = "999";
                Assert.Equal("105", cell.Value);

                // Value also takes a list item itself and then reports that item's key.
                cell.Value = cell.ItemSource[0];
                Assert.Equal("104", cell.Value);
                Assert.Equal("Mary Collins", cell.Control.Text);
            });
        }

        [Fact]
        public void BitCellIsOnForTrueOneOrTrueTextOnly()
        {
            OnForms(() =>
            {
                var cell = new BitCell(Parameter("bit"));
                // "1", "true" in any case, and the bool true turn the switch on; "0" and "yes"
                // leave it off.
                cell.Value = "1";
                Assert.Equal(true, cell.Value);
                cell.Value = "0";
                Assert.Equal(false, cell.Value);
                cell.Value = "TRUE";
                Assert.Equal(true, cell.Value);
                cell.Value = "yes";
                Assert.Equal(false, cell.Value);
                cell.Value = true;
                Assert.Equal(true, cell.Value);
            });
        }

        [Fact]
        public void DateCellReadsADateAndFallsBackToToday()
        {
            OnForms(() =>
            {
                var cell = new DateCell(Parameter("date"));
                cell.Value = "2026-03-03";
                Assert.Equal(new DateTime(2026, 3, 3), cell.Value);
                // Text that is not a date gives today's date.
                cell.Value = "not a date";
                Assert.Equal(DateTime.Today, cell.Value);
            });
        }
    }
}
