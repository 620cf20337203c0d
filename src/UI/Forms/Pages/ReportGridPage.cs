/*
 * Loads one ad-hoc report's rows through the web API and shows them in an Infragistics grid, with
 * a toolbar switch to a list view. Each returned row carries two JSON objects: the fields object
 * (field name to type name) and the values object (field name to text). SetUpPageAsync drives the
 * work in a fixed order: GetAdHocReportDataAsync, then FormatData, which fills the shared
 * DataTable, then FormatColumns, which builds the shared Columns list and adds grid columns. The
 * instance fields DataTable, Columns, CurrentColumn, FieldsDictionary, HorseColumn and
 * PersonColumn are filled in that order and read later by selection and list-view handling. A
 * static semaphore makes setup run one page at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AldeTro.Composites;
using AldeTro.UI.Activities;
using Infragistics.XamarinForms.Controls.Grids;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    public class ReportGridPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Static, with an initial and maximum count of 1, so setup runs on only one ReportGridPage
        /// at a time, across all instances.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim SemaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);
        private readonly AdHocReport AdHocReport;
        private readonly IDictionary<string, string> Parameters;
        /// <summary>
        /// Lower-cased to match the DataTable column names, which FormatData lower-cases.
        /// </summary>
        private readonly string ProcedurePendingFieldKey = "procedurePendingIDForDrillDown".ToLower();
        /// <summary>
        /// Set once setup has run, whatever its outcome, and checked again by
        /// NavigateToListViewAsync.
        /// </summary>
        private bool Initiated;
        private XamDataGrid Grid;
        /// <summary>
        /// Running index used as both the insert position in Columns and each entry's
        /// VisiblePosition; it starts at 0 and rises by one per entry.
        /// </summary>
        private int CurrentColumn;
        /// <summary>
        /// HorseColumn and PersonColumn hold lower-cased DataTable column names set by the
        /// field-based InsertColumnEntry; if both are set, row selection uses the horse column.
        /// </summary>
        private string HorseColumn;
        private string PersonColumn;
        /// <summary>
        /// Columns are added by name only, so each has the default string type and every cell holds
        /// the service's text or DBNull.
        /// </summary>
        private readonly DataTable DataTable = new DataTable();
        /// <summary>
        /// Display order: configured fields sorted by VisiblePosition first, then returned fields
        /// that have no configuration.
        /// </summary>
        private readonly IList<ReportGridColumn> Columns = new List<ReportGridColumn>();
        private IDictionary<string, string> FieldsDictionary;
        private readonly FormsNavigator FormsNavigator = new FormsNavigator();

        #endregion Fields

        public string CustomTitle
        {
            set { Title = value; }
        }

        /// <summary>
        /// A reportID of 0 throws before any lookup; Single throws unless exactly one stored report
        /// has the ID.
        /// </summary>
        public ReportGridPage(int reportID, IDictionary<string, string> parameters = null)
        {
            if (reportID == 0)
            {
                throw new ArgumentException("reportID must be larger than 0.");
            }

            AdHocReport = App.Data.TalrotoSql.AdHocReports.Single(ahr => ahr.AdHocReportID == reportID);
            Parameters = parameters;
            Title = AdHocReport.Title;
        }

        /// <summary>
        /// Runs on every appearance, including a return from the list view; the Initiated check
        /// inside SetUpPageAsync stops the grid being built twice.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await SetUpPageAsync();
        }

        #region Set Up

        /// <summary>
        /// Double-checked guard: the first check skips the semaphore wait once setup is done, and
        /// the second catches a setup that finished while this call was waiting.
        /// </summary>
        private async Task SetUpPageAsync()
        {
            if (Initiated)
            {
                return;
            }

            await SemaphoreSlim.WaitAsync();

            try
            {
                if (Initiated)
                {
                    return;
                }

                ShowLoading();

                var result = await GetAdHocReportDataAsync();

                // An empty result shows only a message, so no toolbar item is added and the list
                // view cannot be opened.
                if (result.Length == 0)
                {
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,

                        Children =
                        {
                            new Label
                            {
                                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Margin = 5,
                                Text = "No data to display",
                                TextColor = Color.Black
                            }
                        }
                    };
                }
                else
                {
                    // The grid must exist before SetUpGrid, because AddColumnsToGrid adds columns
                    // to it; single selection means HandleRowSelected only needs item 0.
                    Grid = new XamDataGrid
                    {
                        IsFilterUIEnabled = true,
                        SelectionMode = GridSelectionMode.Single
                    };

                    Content = Grid;

                    // The event also fires when HandleRowSelected clears the selection; that
                    // second call sees zero items and returns at once.
                    Grid.SelectedItemsChanged += (object s, GridSelectedItemsChangedEventArgs e) => { HandleRowSelected(); };

                    SetUpGrid(result);
                    SetUpToolbar();
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading or building shows the full exception text, then pops this
                // page.
                var popup = new PopUpDialog
                {
                    Title = "Error loading report",
                    Text = ex.ToString()
                };

                popup.Show();

                await FormsNavigator.PopPage(Navigation);
            }
            finally
            {
                SemaphoreSlim.Release();
            }

            // Placed after the finally block, so it is also set after an empty result or a handled
            // error.
            Initiated = true;
        }

        /// <summary>
        /// FormatData must run first because FormatColumns reads the DataTable's row count and
        /// column ordinals. Items are DataRows, and each grid column binds through a path such as
        /// ItemArray[2] into the row's values.
        /// </summary>
        private void SetUpGrid(AdHocReportDataRow[] data)
        {
            FormatData(data);

            Grid.ItemsSource = DataTable.AsEnumerable();
            Grid.AutoGenerateColumns = false;

            FormatColumns(data);
        }

        private void SetUpToolbar()
        {
            // Queued on the main thread because toolbar items are UI state.
            Device.BeginInvokeOnMainThread(() => { ToolbarItems.Add(new ToolbarItem("List view", null, async () => { await NavigateToListViewAsync(); })); });
        }

        /// <summary>
        /// Builds one dictionary per row from visible columns only, keyed by caption or by column
        /// name when the caption is empty. Two visible columns with the same key make
        /// Dictionary.Add throw.
        /// </summary>
        private async Task NavigateToListViewAsync()
        {
            if (!Initiated)
            {
                return;
            }

            var rows = new ObservableCollection<ReportRow>();

            foreach (DataRow row in DataTable.Rows)
            {
                var dictionary = new Dictionary<string, string>();

                foreach (var columnName in (from DataColumn column in row.Table.Columns select column.ColumnName))
                {
                    // Every DataTable column has an entry, because FormatColumns adds one entry
                    // for each returned field; Single throws if two entries share a RawKey.
                    var col = Columns.Single(c => string.Equals(columnName, c.RawKey));

                    if (col?.Visible == true)
                    {
                        var key = string.IsNullOrEmpty(col.Caption) ? columnName : col.Caption;
                        var value = row[columnName].ToString();

                        // Values stay as the raw strings from the service unless both a format and
                        // a value exist; the service's text is culture-invariant, so it is parsed
                        // that way (throwing on text that does not parse) and shown in the
                        // current culture.
                        if (!string.IsNullOrEmpty(col.Format) && !string.IsNullOrEmpty(value))
                        {
                            // Only these three type names are reformatted. For example, text
                            // "1234.5" with Format "N2" on a System.Decimal column becomes
                            // "1,234.50" under an en-US culture. Every other type keeps its raw
                            // text.
                            if (col.Type == "System.Decimal")
                            {
                                value = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString(col.Format);
                            }
                            else if (col.Type == "System.Integer")
                            {
                                value = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString(col.Format);
                            }
                            else if (col.Type == "System.DateTime")
                            {
                                value = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString(col.Format);
                            }
                        }

                        dictionary.Add(key, value);
                    }
                }

                rows.Add(new ReportRow(dictionary));
            }

            // The list page receives the converted rows and this page's title.
            var page = new ReportListViewPage(rows, Title);
            await FormsNavigator.NavigateToPage(page, Navigation);
        }

        #endregion

        #region Formatting

        /// <summary>
        /// The column set comes only from the first row's fields object; the caller's length check
        /// ensures that row exists. Example: {"HorseID":"System.Int32","Name":"System.String"}
        /// gives columns "horseid" at ordinal 0 and "name" at ordinal 1. A value key not among
        /// those columns makes the row indexer throw, and fields missing from a row's values stay
        /// DBNull.
        /// </summary>
        private void FormatData(AdHocReportDataRow[] dataRows)
        {
            var key = JsonConvert.DeserializeObject<IDictionary<string, string>>(dataRows[0].FieldsJson);

            foreach (var keyValuePair in key)
            {
                DataTable.Columns.Add(keyValuePair.Key.ToLower());
            }

            foreach (var adHocReportDataRow in dataRows)
            {
                var row = DataTable.NewRow();
                var values = JsonConvert.DeserializeObject<IDictionary<string, string>>(adHocReportDataRow.ValuesJson);

                foreach (var pair in values)
                {
                    row[pair.Key.ToLower()] = pair.Value;
                }

                DataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Splits the returned fields into those with a stored field definition for this report and
        /// those without. Example: fields HorseID, Name and ProcedurePendingIDForDrillDown, with
        /// definitions for Name at position 1 and HorseID at position 2, give columns name,
        /// horseid, then a hidden procedurependingidfordrilldown.
        /// </summary>
        private void FormatColumns(AdHocReportDataRow[] dataRows)
        {
            if (DataTable.Rows.Count <= 0)
            {
                return;
            }

            SetUpFieldDetails(dataRows);

            var returnedColumns = new List<string>();

            var returnedFields = JsonConvert.DeserializeObject<IDictionary<string, string>>(dataRows[0].FieldsJson);

            foreach (KeyValuePair<string, string> keyValuePair in returnedFields)
            {
                returnedColumns.Add(keyValuePair.Key);
            }

            // Deferred query: it runs again each time formattableFields or formattableColumnNames
            // is enumerated, including inside the unknownColumns filter.
            var formattableFields = (App.Data.TalrotoSql.AdHocReportFields.Where(field => field.AdHocReportID == AdHocReport.AdHocReportID))
                .Where(field => returnedColumns.Contains(field.Key, StringComparer.OrdinalIgnoreCase))
                .OrderBy(field => field.VisiblePosition);

            var formattableColumnNames = formattableFields.Select(name => name.Key);

            // Matching is case-insensitive, so a definition keyed "horseid" still claims a
            // returned "HorseID".
            var unknownColumns = returnedColumns
                .Where(name => !formattableColumnNames.Contains(name, StringComparer.OrdinalIgnoreCase));

            foreach (var field in formattableFields)
            {
                InsertColumnEntry(field);
            }

            foreach (var columnName in unknownColumns)
            {
                InsertColumnEntry(columnName);
            }

            AddColumnsToGrid();
        }

        private void SetUpFieldDetails(AdHocReportDataRow[] dataRows)
        {
            if (dataRows.Length == 0)
            {
                return;
            }

            var dataRow = dataRows[0];
            // Rebuilt with a case-insensitive comparer, so lookups by lower-cased key find type
            // names in any case.
            FieldsDictionary = new Dictionary<string, string>(JsonConvert.DeserializeObject<IDictionary<string, string>>(dataRow.FieldsJson), StringComparer.OrdinalIgnoreCase);
        }

        private void InsertColumnEntry(AdHocReportField reportField)
        {
            // FieldsDictionary compares keys case-insensitively, so the Type lookup below works
            // whatever case the service returned.
            var lowerKey = reportField.Key.ToLower();

            // Every insert increments CurrentColumn, which therefore always equals Columns.Count
            // here, so the insert appends. The Key uses the DataTable ordinal, which can differ
            // from the display position.
            Columns.Insert(CurrentColumn,
                new ReportGridColumn
                {
                    Key = $"ItemArray[{DataTable.Columns[lowerKey].Ordinal}]",
                    RawKey = lowerKey,
                    Caption = reportField.Caption,
                    Format = reportField.Format,
                    FilterButton = reportField.FilterButton,
                    SummaryType = reportField.SummaryType,
                    SummaryFormat = reportField.SummaryFormat,
                    Width = reportField.Width,
                    Visible = !reportField.Hidden,
                    VisiblePosition = CurrentColumn,
                    IsPersonID = reportField.IsPersonID,
                    IsHorseID = reportField.IsHorseID,
                    Type = FieldsDictionary[lowerKey]
                });

            // A field flagged as both horse and person counts only as a horse. When several fields
            // carry the same flag, the last one processed wins.
            if (reportField.IsHorseID)
            {
                HorseColumn = lowerKey;
            }
            else if (reportField.IsPersonID)
            {
                PersonColumn = lowerKey;
            }

            CurrentColumn++;
        }

        /// <summary>
        /// Unconfigured columns take their raw name as caption and the type System.String, so they
        /// become text columns. Only the procedure-pending key is hidden.
        /// </summary>
        private void InsertColumnEntry(string columnName)
        {
            var visible = true;

            if (string.Equals(columnName, ProcedurePendingFieldKey, StringComparison.OrdinalIgnoreCase))
            {
                visible = false;
            }

            Columns.Insert(CurrentColumn,
                new ReportGridColumn
                {
                    Key = $"ItemArray[{DataTable.Columns[columnName.ToLower()].Ordinal}]",
                    RawKey = columnName.ToLower(),
                    Caption = columnName,
                    Format = string.Empty,
                    FilterButton = false,
                    SummaryType = string.Empty,
                    SummaryFormat = string.Empty,
                    Width = 0,
                    Visible = visible,
                    VisiblePosition = CurrentColumn,
                    IsPersonID = false,
                    IsHorseID = false,
                    Type = "System.String"
                });

            CurrentColumn++;
        }

        /// <summary>
        /// Picks a grid column kind from each entry's type name. A Width of 0 or less falls back to
        /// a minimum width of 125. Any type name containing "Int", in any case, counts as numeric,
        /// e.g. "System.Int32" or "System.UInt16".
        /// </summary>
        private void AddColumnsToGrid()
        {
            if (DataTable.Rows.Count <= 0)
            {
                return;
            }

            foreach (var column in Columns)
            {
                if (column.Type == "System.DateTime")
                {
                    // For these two ServiceProviderID values, dates are shown as text columns with
                    // a minimum width of 160 instead of date columns.
                    if (App.Config.ServiceProviderID == 936 || App.Config.ServiceProviderID == 77772)
                    {
                        Grid.Columns.Add(new TextColumn
                        {
                            HeaderText = column.Caption,
                            PropertyPath = column.Key,
                            FormatString = string.IsNullOrEmpty(column.Format) ? null : column.Format,
                            Width = column.Width > 0 ? new ColumnWidth {MinimumWidth = column.Width} : new ColumnWidth {MinimumWidth = 160},
                            IsHidden = !column.Visible
                        });
                    }
                    else
                    {
                        Grid.Columns.Add(new DateTimeColumn
                        {
                            HeaderText = column.Caption,
                            PropertyPath = column.Key,
                            FormatString = string.IsNullOrEmpty(column.Format) ? null : column.Format,
                            Width = column.Width > 0 ? new ColumnWidth {MinimumWidth = column.Width} : new ColumnWidth {MinimumWidth = 125},
                            IsHidden = !column.Visible
                        });
                    }
                }
                else if (column.Type == "System.Decimal" || column.Type == "Double" || column.Type == "System.Single" || column.Type.IndexOf("Int", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Grid.Columns.Add(new NumericColumn
                    {
                        HeaderText = column.Caption,
                        PropertyPath = column.Key,
                        FormatString = string.IsNullOrEmpty(column.Format) ? null : column.Format,
                        Width = column.Width > 0 ? new ColumnWidth {MinimumWidth = column.Width} : new ColumnWidth {MinimumWidth = 125},
                        IsHidden = !column.Visible
                    });
                }
                else if (column.Type == "System.Byte[]")
                {
                    // Byte-array columns are always hidden, whatever the field's Hidden setting.
                    Grid.Columns.Add(new ImageColumn
                    {
                        HeaderText = column.Caption,
                        PropertyPath = column.Key,
                        Width = column.Width > 0 ? new ColumnWidth {MinimumWidth = column.Width} : new ColumnWidth {MinimumWidth = 125},
                        IsHidden = true
                    });
                }
                else
                {
                    Grid.Columns.Add(new TextColumn
                    {
                        HeaderText = column.Caption,
                        PropertyPath = column.Key,
                        FormatString = string.IsNullOrEmpty(column.Format) ? null : column.Format,
                        Width = column.Width > 0 ? new ColumnWidth {MinimumWidth = column.Width} : new ColumnWidth {MinimumWidth = 125},
                        IsHidden = !column.Visible
                    });
                }
            }
        }

        #endregion

        /// <summary>
        /// Holds the page until SetUpPageAsync replaces Content with the grid or the no-data
        /// message.
        /// </summary>
        private void ShowLoading()
        {
            Content = new StackLayout
            {
                Children =
                {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        IsVisible = true
                    },

                    new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "Loading report...",
                        TextColor = Color.Black
                    }
                }
            };
        }

        /// <summary>
        /// Sends the optional parameters as a JSON object, or null when none were given, with this
        /// report's stored parameter definitions. Task.Run keeps the blocking web call off the UI
        /// thread.
        /// </summary>
        private async Task<AdHocReportDataRow[]> GetAdHocReportDataAsync()
        {
            string parameterDictionaryJson = null;

            if (Parameters != null)
            {
                parameterDictionaryJson = JsonConvert.SerializeObject(Parameters);
            }

            var parameterFields = App.Data.TalrotoSql.AdHocReportParameters.Where(rp => rp.AdHocReportID == AdHocReport.AdHocReportID)
                .ToArray();

            return await Task.Run(() => App.Data.WebApi.GetAdHocReportData(App.Config.UserID, App.Config.Password, AdHocReport, parameterFields, parameterDictionaryJson, App.ClientVersion));
        }

        #region Grid Selection

        /// <summary>
        /// A cell that is null, empty or not an integer is skipped without a message. The selection
        /// is cleared afterwards, so tapping the same row again raises the event again.
        /// </summary>
        private void HandleRowSelected()
        {
            if (Grid.SelectedItems.Count <= 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(HorseColumn))
            {
                if (int.TryParse(((DataRow) Grid.SelectedItems[0])[HorseColumn]?.ToString(), out var horseId))
                {
                    HandleHorseSelected(horseId);
                }
            }
            else if (!string.IsNullOrEmpty(PersonColumn))
            {
                if (int.TryParse(((DataRow) Grid.SelectedItems[0])[PersonColumn]?.ToString(), out var personId))
                {
                    HandlePersonSelected(personId);
                }
            }

            Grid.SelectedItems.Clear();
        }

        /// <summary>
        /// Opens the horse screen only when the ID exists in local data; otherwise it shows a popup
        /// naming the ID.
        /// </summary>
        private void HandleHorseSelected(int horseID)
        {
            var horse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == horseID);

            if (horse != null)
            {
                HorseTabActivity.Start(Xamarin.Forms.Forms.Context, horseID, false);
            }
            else
            {
                var popup = new PopUpDialog
                {
                    Title = "Unable to open horse",
                    Text = $"Unable to open horse with ID {horseID}"
                };

                popup.Show();
            }
        }

        /// <summary>
        /// Same pattern as HandleHorseSelected, checking local people and opening the person
        /// screen.
        /// </summary>
        private void HandlePersonSelected(int personID)
        {
            var person = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == personID);

            if (person != null)
            {
                PersonTabActivity.Start(Xamarin.Forms.Forms.Context, personID);
            }
            else
            {
                var popup = new PopUpDialog
                {
                    Title = "Unable to open person",
                    Text = $"Unable to open person with ID {personID}"
                };

                popup.Show();
            }
        }

        #endregion
    }

    /// <summary>
    /// Wraps one list-view row as a caption-to-display-text dictionary built by
    /// NavigateToListViewAsync.
    /// </summary>
    public class ReportRow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public ReportRow(Dictionary<string, string> row)
        {
            RowFields = row;
        }

        public Dictionary<string, string> RowFields;
    }

    /// <summary>
    /// One grid column's settings, built by InsertColumnEntry and read by AddColumnsToGrid and
    /// NavigateToListViewAsync.
    /// </summary>
    internal class ReportGridColumn
    {
        /// <summary>
        /// Binding path into the row's values, such as "ItemArray[0]".
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Lower-cased DataTable column name, used to match DataTable columns back to entries.
        /// </summary>
        public string RawKey { get; set; }

        public string Caption { get; set; }

        public string Format { get; set; }

        public bool FilterButton { get; set; }

        public string SummaryType { get; set; }

        public string SummaryFormat { get; set; }

        public int Width { get; set; }

        public bool Visible { get; set; }

        public int VisiblePosition { get; set; }

        public bool IsPersonID { get; set; }

        public bool IsHorseID { get; set; }

        /// <summary>
        /// Type name from the row's fields object, or "System.String" for unconfigured fields; it
        /// selects the grid column kind and the list-view parsing.
        /// </summary>
        public string Type { get; set; }
    }

}
