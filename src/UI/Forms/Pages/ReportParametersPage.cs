/*
 * Lets the user choose a report view and fill in report parameters, then runs the report as a
 * downloaded PDF or as a grid page. On first appearance the page builds its table on a background
 * task from the report's stored views and parameters. It may then run the report at once: for a
 * suggested view, for a lone value-list parameter, or when no parameter is visible. The cells in
 * ControlCells hold the shared state: view values, defaults and pickers write into them, and
 * GetNullParameterList and CreateParameterDictionary read them before each run.
 */
using AldeTro.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AldeTro.Models.Reports;
using Xamarin.Forms;
using SQLite;
using AldeTro.UI.Dialogues;
using System.Globalization;

namespace AldeTro.UI.Forms.Pages
{
	public class ReportParametersPage : ContentPage
	{
		public int HorseID { get; set; }
		private int ReportID;
		private AdHocReport Report;
		/// <summary>
		/// OnAppearing fires every time the page comes back to the front, so this flag limits
		/// building the table to the first appearance.
		/// </summary>
		private bool AlreadyInitialized = false;
		private bool IsSingleValueListParameterReport = false;
		/// <summary>
		/// Set when a statement is loaded. GetUrlCollection reads it to build statement URLs
		/// instead of ordinary report URLs.
		/// </summary>
		private bool IsStatement = false;
		/// <summary>
		/// The synthetic "Custom" view. MoreButtonClicked compares against it by reference to load
		/// defaults instead of saved view values.
		/// </summary>
		private AdHocReportView CustomView = null;
        /// <summary>
        /// Set when the report ran with no visible parameters, so the next appearance (returning
        /// from the report) finishes the Android activity instead of showing an empty form.
        /// </summary>
        private bool ShouldPopOnAppearing = false;

		private readonly TableView TableView;
		private TableRoot ViewRoot;
		/// <summary>
		/// ViewRoot, ParamRoot and ViewAndParamRoot share the same two sections. Switching between
		/// them only changes which sections TableView shows.
		/// </summary>
		private TableRoot ParamRoot;
		private TableRoot ViewAndParamRoot;
		private TableSection ViewSection;
		private TableSection ParamSection;

		private readonly FormsNavigator FormsNavigator = new FormsNavigator();

		/// <summary>
		/// Holds every parameter cell, hidden ones included. This lets hidden parameters still be
		/// sent with the report even though they are never added to ParamSection.
		/// </summary>
		private List<ParameterCell> ControlCells;
		private List<ReportViewCell> ViewCells;
		private AdHocReportView[] Views;

		public ReportParametersPage (int reportID = 0)
		{
			ReportID = reportID;
			// First throws when no report has this ID, so the page cannot be built for an unknown
			// report.
			Report = App.Data.TalrotoSql.AdHocReports.First(selected => selected.AdHocReportID == ReportID);

			BackgroundColor = Color.White;
			var tableView = new TableView() { HasUnevenRows = true, Intent= TableIntent.Data, BackgroundColor = Color.White };
			TableView = tableView;
			Content = tableView;
		}

        public ReportParametersPage(int horseid, int reportID)
        {
            ReportID = reportID;
            Report = App.Data.TalrotoSql.AdHocReports.First(selected => selected.AdHocReportID == ReportID);
            HorseID = horseid;

            BackgroundColor = Color.White;
            var tableView = new TableView() { HasUnevenRows = true, Intent = TableIntent.Data, BackgroundColor = Color.White };
            TableView = tableView;
            Content = tableView;
        }

        /// <summary>
        /// The await returns to the caller, so the loading root from ShowActivitySection stays
        /// visible while GenerateTableRoot queries the database and builds the cells.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (!AlreadyInitialized)
            {
                AlreadyInitialized = true;
                ShowActivitySection();
                var root = await Task.Run(() =>
                {
                    return GenerateTableRoot();
                });
                TableView.Root = root;

                // A suggested view takes priority over the parameter-count checks below. Its saved
                // values are loaded and the report runs under the view's name.
                var defaultReport = App.Data.TalrotoSql.AdHocReportViews.Where(r => r.AdHocReportID == ReportID && r.SuggestedView == true).FirstOrDefault();
                if (defaultReport != null)
                {
                    var defaultCell = ViewCells.Where(c => c.ReportView.AdHocReportViewID == defaultReport.AdHocReportViewID).FirstOrDefault();
                    if (defaultCell != null)
                    {
                        LoadViewParameters(defaultCell);
                        LoadReport(defaultCell.ReportView.ViewName);
                    }
                }

                else if (ControlCells.Count(c => c.Visible) == 1)
                {
                    if (ControlCells.Count(c => c.Visible && c.Parameter.AdHocValueListID != 0) == 1)
                    {
                        IsSingleValueListParameterReport = true;
                        var cell = (PickerCell)ControlCells.Where(c => c.Visible).FirstOrDefault();

                        if (HorseID > 0)
                        {
                            LoadReport(HorseID);
                        }
                        else
                            Content = GenerateValueListView(cell);
                    }

                }

                else if (ControlCells.Count(c => c.Visible) == 0)
                {
				    LoadReport();
					ShouldPopOnAppearing = true;
                }
            }
			else if (ShouldPopOnAppearing) {
				(Xamarin.Forms.Forms.Context as Android.App.Activity).Finish();
			}
        }

		private void ShowActivitySection()
		{
			Title = Report.Title;
			TableView.Root = TableViewUtil.CreateLoadingRoot();
		}

		private TableRoot GenerateTableRoot()
		{
			// ViewSection is filled by AddViews, and ParamSection by AddParameterControls plus the
			// trailing "Generate Report" cell.
			ViewSection = new TableSection();
			ParamSection = new TableSection("Parameters");

            var allparaqms = App.Data.TalrotoSql.AdHocReportParameters
                   .Where(rp => rp.AdHocReportID == Report.AdHocReportID);
            var rparams = allparaqms
                     .ToArray();

            // The horse ID is injected as the default before the cells are built, so
            // LoadDefaultParameters later writes it into the matching cells. A HorseID of 0
            // becomes "0".
            foreach (var param in rparams)
            {
                if (param.ParameterName == "@HID" || param.ParameterName == "@pmHid")
                {
                    param.DefaultValue = HorseID.ToString();
                }
            }

            ControlCells = new List<ParameterCell>();
            AddViews();
            AddParameterControls(rparams);
            // Runs after the controls are created, so a non-null DefaultValue overrides both a
            // picker's preselected first item and the business ID set for "whoami" fields.
            LoadDefaultParameters();


            var generateCell = new LabelCell("Generate Report");
			generateCell.Tapped += (s, e) => LoadReport();

			ParamSection.Add(generateCell);

			ViewRoot = new TableRoot()
			{
				ViewSection
			};

			ParamRoot = new TableRoot()
			{
				ParamSection
			};

			ViewAndParamRoot = new TableRoot()
			{
				ViewSection,
				ParamSection
			};

			// Views holds only the report's own views, not the Custom entry. With any stored view
			// the page opens on the view list, and the parameters appear only when a view is
			// expanded.
			if (Views.Count() > 0)
			{
				return ViewRoot;
			}
			else
			{
				return new TableRoot()
				{
					ParamRoot
				};
			}
		}

		/// <summary>
		/// Each tap in the list writes the tapped value into the picker cell and runs the report,
		/// so every entry acts as a one-tap report launcher.
		/// </summary>
		private ListView GenerateValueListView(PickerCell cell)
		{
			var listView = new ListView();
			listView.BackgroundColor = Color.White;
			listView.SeparatorColor = Color.White;
			listView.HasUnevenRows = true;
			var values = cell.ItemSource;

			DataTemplate template;

			// Statement lists are grouped by the first character of each value. For example,
			// "Adams", "Allen" and "Brown" give group "A" with two items and group "B" with one,
			// and the group letter also serves as the jump-list short name.
			if (string.Equals(Report.Category, "Mobile Statements", StringComparison.OrdinalIgnoreCase))
			{
				List<PageTypeGroup> groupedValues = new List<PageTypeGroup>();

                foreach (var letter in values.Select(l => l.Value[0].ToString()).Distinct())
				{
					var existingLetters = values.Where(l => l.Value[0].ToString().Equals(letter));
					var newGroup = new PageTypeGroup(letter);
                    foreach (var value in existingLetters)
                    {

                        newGroup.Add(value);

                    }
					groupedValues.Add(newGroup);
				}

				listView.ItemsSource = groupedValues;
				listView.IsGroupingEnabled = true;
				listView.GroupDisplayBinding = new Binding("Letter");
				listView.GroupShortNameBinding = new Binding("Letter");
			}
			else
			{
                listView.ItemsSource = values;
			}

            listView.ItemTapped += (s, e) =>
			{

				var value = (AldeTro.Composites.AdHocValueListValue)e.Item;
				cell.Value = value;
				LoadReport(true);

			};

			// BlackTextCell keeps item text readable on the white list background.
			template = new DataTemplate(typeof(BlackTextCell));
			template.SetBinding(TextCell.TextProperty, "Value");
			listView.ItemTemplate = template;
			return listView;

		}

		private void AddViews()
		{

            ViewCells = new List<ReportViewCell>();
            // Views that have a VisiblePosition come first, because false sorts before true; they
            // are then ordered by position. For example, positions 2, null and 1 are ordered 1, 2,
            // null.
            Views = App.Data.TalrotoSql.AdHocReportViews
                                         .Where(v => v.AdHocReportID == ReportID)
                                         .OrderBy(v => !v.VisiblePosition.HasValue)
                                          .ThenBy(v => v.VisiblePosition)
                                         .ToArray();

            if (Views != null)
			{
				foreach (var view in Views)
				{
					var cell = new ReportViewCell(view);
					// Tapping a stored view loads its saved parameter values and runs the report.
					// The More button instead expands the parameter section for editing.
					cell.Tapped += (s, e) =>
					{
						ReportViewCellClicked(s, e);
					};
					cell.MoreButton.Clicked += (s, e) =>
					{
						MoreButtonClicked(s, e, cell);
					};
					ViewCells.Add(cell);

					ViewSection.Add(cell);
				}

				// Custom is appended last. Both its tap and its More button only toggle the
				// parameter section, so the user must press "Generate Report" to run it.
				CustomView = new AdHocReportView()
				{
					ViewName = "Custom"
				};

				var customCell = new ReportViewCell(CustomView);

				customCell.Tapped += (s, e) =>
				{
					MoreButtonClicked(s, e, customCell);
				};

				customCell.MoreButton.Clicked += (s, e) =>
				{
					MoreButtonClicked(s, e, customCell);
				};

				ViewCells.Add(customCell);

				ViewSection.Add(customCell);
			}
		}

		/// <summary>
		/// The category is checked before CrystalName, so a statement report always takes the
		/// statement path. viewName is used only as the grid page's title.
		/// </summary>
		private async void LoadReport(string viewName, bool useNavigationOnReport)
		{
			var nullParameters = GetNullParameterList();

			if (nullParameters.Count() == 0)
			{
				if (string.Equals(Report.Category, "Mobile Statements", StringComparison.OrdinalIgnoreCase))
				{
					IsStatement = true;
					LoadStatement();
				}
				else if (!string.IsNullOrEmpty(Report.CrystalName))
				{
					var parameterDictionary = CreateParameterDictionary();
					var crystalUrl = AdHocReportModel.GetUrl(Report, parameterDictionary);
					ShowPdf(crystalUrl);
				}
                else
				{
					var parameterDictionary = CreateParameterDictionary();
					var nextView = new ReportGridPage(ReportID, parameterDictionary) { CustomTitle = viewName };
					await this.FormsNavigator.NavigateToPage(nextView, Navigation);
				}
			}
			else
			{
				// Lists prompts, not parameter names. For example, two missing fields give
				// "Missing required values for Start date, Owner".
				var missingParameters = String.Join(", ", nullParameters);
				await new PopUpDialog()
				{
					Title = "Missing parameters",
					Text = "Missing required values for " + missingParameters
				}.ShowDialogAsync();
			}
		}

        private async void LoadReport(string viewName, bool useNavigationOnReport, int horseID)
        {
            var nullParameters = GetNullParameterList();

            if (nullParameters.Count() == 0)
            {
                if (string.Equals(Report.Category, "Mobile Statements", StringComparison.OrdinalIgnoreCase))
                {
                    IsStatement = true;
                    LoadStatement();
                }
                else if (!string.IsNullOrEmpty(Report.CrystalName))
                {
                    var horse = new Dictionary<string, string>();
                    horse.Add("@pmHid", Convert.ToString(horseID));
                    var crystalUrl = AdHocReportModel.GetUrl(Report, horse);
                    ShowPdf(crystalUrl);
                }
                else
                {
                    var parameterDictionary = CreateParameterDictionary();
                    var nextView = new ReportGridPage(ReportID, parameterDictionary) { CustomTitle = viewName };
                    await this.FormsNavigator.NavigateToPage(nextView, Navigation);
                }
            }
            else
            {
                var missingParameters = String.Join(", ", nullParameters);
                await new PopUpDialog()
                {
                    Title = "Missing parameters",
                    Text = "Missing required values for " + missingParameters
                }.ShowDialogAsync();
            }
        }


        private void LoadReport(string viewName)
		{
			LoadReport(viewName, false);
		}

        private void LoadReport(int horseid)
        {
            LoadReport(null, false, horseid);
        }

        private void LoadReport(bool useNavigationOnReport)
		{
			LoadReport(null, useNavigationOnReport);
		}

		private void LoadReport()
		{
			LoadReport(null, false);
		}

		private void LoadStatement()
		{
			// Both values are found by case-insensitive parameter name. The business ID comes from
			// settings rather than from a cell.
			var statementDate = Convert.ToDateTime(ControlCells.FirstOrDefault(c => string.Equals(c.Parameter.ParameterName,
				"statementDate", StringComparison.OrdinalIgnoreCase)).Value);
			var personID = Convert.ToInt32(ControlCells.FirstOrDefault(c => string.Equals(c.Parameter.ParameterName,
				"personID", StringComparison.OrdinalIgnoreCase)).Value);
			var businessID = App.Settings.BusinessID;

			var url = AdHocReportModel.GetStatementUrl(statementDate, businessID, personID);

			ShowPdf(url);
		}

		/// <summary>
		/// The progress dialogue is dismissed before the PDF is opened, and again on any failure.
		/// Cancellation closes it silently, while any other error is reported as a likely missing
		/// PDF viewer.
		/// </summary>
		private async void ShowPdf(string url)
		{
			var dialogue = new ReportDownloadingDialogue(Xamarin.Forms.Forms.Context, Report, url);

			try
			{
				dialogue.Show();
				await dialogue.LoadDataAsync();
				dialogue.Dismiss();
				await dialogue.OpenReportAsync();
			}

			catch (Exception ex)
			{
				dialogue.Dismiss();
				if (!(ex is OperationCanceledException || ex is TaskCanceledException))
				{
					await new PopUpDialog()
					{
						Title = "Error downloading report",
						Text = "Please ensure you have a PDF viewer installed on your Android device"
					}.ShowDialogAsync();
				}
			}
		}

		/// <summary>
		/// Builds one URL per item of a picker by temporarily setting the picker to each item and
		/// restoring the user's choice afterwards. For example, a picker with three people gives
		/// three URLs. When no suitable picker exists, the result is an empty array.
		/// </summary>
		private string[] GetUrlCollection()
		{
			DateTime date = DateTime.Now;
			var done = App.Settings.BusinessID;
			ParameterCell cell;

			if (IsStatement)
			{
				cell = ControlCells.FirstOrDefault(c => string.Equals(c.Parameter.ParameterName,
					"personID", StringComparison.OrdinalIgnoreCase));
				date = Convert.ToDateTime(ControlCells.FirstOrDefault(c => string.Equals(c.Parameter.ParameterName,
					"statementDate", StringComparison.OrdinalIgnoreCase)).Value);
			}
			else
			{
				cell = ControlCells.FirstOrDefault(c => c.Parameter.Visible && c.Parameter.AdHocValueListID != 0);
			}
			if (cell != null)
			{
				var picker = (PickerCell)cell;
				var storedValue = picker.Value;
				var urls = new string[picker.ItemSource.Count()];
                int i = 0;
				foreach (var item in picker.ItemSource)
				{
					picker.Value = item;
					string url;
					if (IsStatement)
					{
                        // For statements, each item's Key is taken as the person ID, and the date
                        // comes from the statementDate cell read above.
                        url = AdHocReportModel.GetStatementUrl(date, done, Convert.ToInt32(item.Key));
					}
					else
					{
						// The dictionary is rebuilt for each item, because it reads picker.Value,
						// which was just set to that item.
						var parameterDictionary = CreateParameterDictionary();
                        url = AdHocReportModel.GetUrl(Report, parameterDictionary);
					}
                    urls[i] = url;
                    i++;
				}
				picker.Value = storedValue;
				return urls;
			}

			return new string[0];
		}

		private void AddParameterControls(AdHocReportParameter[] reportParameters)
		{
            foreach (var param in reportParameters)
			{
				var type = param.DataType;
				// A value-list ID takes precedence over the data type. Types not matched below
				// create no cell, so such parameters are neither shown nor sent.
				if (param.AdHocValueListID != 0)
				{
					var cell = new PickerCell(param);
					cell.ItemSource = AdHocReportModel.GetDatabaseParameterValues(param);

                    // The first item is preselected, so a required value-list parameter is not
                    // reported as missing unless its list is empty.
                    if (cell.ItemSource != null && cell.ItemSource.Count() > 0) {
						cell.Value = cell.ItemSource[0];
					}

					cell.Tapped += async (s, e) =>
					{
						var nextView = new ItemPickerPage(param.Prompt, cell.ItemSource, cell);
						// The picker page writes the chosen item back into this cell through
						// HandlePickerItemSelected.
						nextView.ItemSelectedEvent += HandlePickerItemSelected;
						await FormsNavigator.NavigateToPage(nextView, Navigation);
					};
					ControlCells.Add(cell);
					if (cell.Visible) {
						ParamSection.Add(cell);
					}
				}
				else if (String.Equals(type, "bit", StringComparison.OrdinalIgnoreCase))
				{
					var cell = new BitCell(param);

					cell.Tapped += (s, e) =>
					{
						cell.Value = !(bool)cell.Value;
					};
					ControlCells.Add(cell);
					if (cell.Visible) {
						ParamSection.Add(cell);
					}
				}
				else if (String.Equals(type, "date", StringComparison.OrdinalIgnoreCase))
				{
					var cell = new DateCell(param);
					cell.Tapped += (s, e) =>
					{
						cell.Control.Focus();
					};
					ControlCells.Add(cell);

					if (cell.Visible)
						ParamSection.Add(cell);
				}
				else if (String.Equals(type, "int", StringComparison.OrdinalIgnoreCase) ||
					String.Equals(type, "money", StringComparison.OrdinalIgnoreCase) ||
					String.Equals(type, "varchar", StringComparison.OrdinalIgnoreCase) ||
					String.Equals(type, "crystal", StringComparison.OrdinalIgnoreCase) ||
                           String.Equals(type, "decimal", StringComparison.OrdinalIgnoreCase))
					
                {
					var cell = new VarcharCell(param);
					cell.Tapped += (s, e) =>
					{
                        cell.Control.Focus();
					};
					if (param.ReflectedApplicationVariable != null && param.ReflectedApplicationVariable.IndexOf("whoami", StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						cell.Value = App.Settings.BusinessID;
					}
					ControlCells.Add(cell);
					if (cell.Visible)
						ParamSection.Add(cell);
				}
			}
		}

		private void LoadDefaultParameters()
		{
			foreach (var cell in ControlCells)
			{
				if (cell.Parameter.DefaultValue != null) {
					cell.Value = cell.Parameter.DefaultValue;
				} else if (String.Equals(cell.Parameter.DataType, "crystal", StringComparison.OrdinalIgnoreCase)) {
					cell.Value = "";
				}
			}
		}

		/// <summary>
		/// Returns false only when running a saved command fails. Values assigned before the
		/// failure are kept, and cells without a saved value keep whatever they held.
		/// </summary>
		private bool LoadViewParameters(ReportViewCell cell)
		{

			var reportView = cell.ReportView;

			var paramValues = App.Data.TalrotoSql.AdHocReportParameterValues.Where(p => p.AdHocReportViewID
							== reportView.AdHocReportViewID);
			var dataPath = new Data.AldeTroDataPaths
				(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			var path = dataPath.MainDatabase(App.Data.Config.ServiceProviderID);

			foreach (var paramValue in paramValues)
			{
				var valueCell = ControlCells.Where(p => p.Parameter.AdHocReportParameterID ==
								paramValue.AdHocReportParameterID).FirstOrDefault();
				if (valueCell != null)
				{
					// A non-empty Command takes precedence over a literal Value. The command is
					// run against the main local database, and its result becomes the cell value.
					if (!String.IsNullOrEmpty(paramValue.Command))
					{

						try
						{
							var ni = new Talroto.Interpreters.Sql.SQLiteNetInterpreter(path);
							var value = ni.Interpret(paramValue.Command);
							valueCell.Value = value;
						}
						catch (SQLiteException)
						{
							(new PopUpDialog()
							{
								Title = "Unable to load view",
								Text = "SQLite exception occured during view load."
							}).Show();
							return false;
						}

					}
					else if (!String.IsNullOrEmpty(paramValue.Value))
					{
						valueCell.Value = paramValue.Value;
					}
				}
			}
			return true;
		}

		private void DisableParameterControls()
		{
		}

		/// <summary>
		/// Decides by the current root: from the collapsed view list it expands to views plus
		/// parameters, and from any other root it collapses back to the view list.
		/// </summary>
		private void ToggleParameters()
		{
			if (TableView.Root == ViewRoot)
			{
				ShowParameters();
			}
			else
			{
				HideParameters();
			}
		}

		private void ShowParameters()
		{
			TableView.Root = ViewAndParamRoot;
		}

		private void HideParameters()
		{
			TableView.Root = ViewRoot;
		}

		private List<string> GetNullParameterList()                                  
		{
			var nullParameterList = new List<string>();
			foreach (var cell in ControlCells)
			{
				var reportParameter = cell.Parameter;
				// Only visible, non-nullable parameters are checked. A hidden parameter with no
				// value is skipped here and then simply left out of the parameter dictionary.
				if (!reportParameter.Nullable && reportParameter.Visible)
				{
					if (cell.Value == null)
					{
						nullParameterList.Add(reportParameter.Prompt);
					}
				}
			}
			return nullParameterList;
		}

		/// <summary>
		/// Null values are skipped. Parameter names must be unique, because Dictionary.Add throws
		/// on a repeated key.
		/// </summary>
		private Dictionary<string, string> CreateParameterDictionary()
		{
			var parameterDictionary = new Dictionary<string, string>();
			foreach (var cell in ControlCells)
			{
				var parameter = cell.Parameter;
				if (cell.Value != null)
				{
                    if (cell is DateCell)
                    {
                        // Dates are sent as yyyy-MM-dd in the invariant culture, whatever the
                        // device's regional settings.
                        parameterDictionary.Add(parameter.ParameterName, ((DateTime)cell.Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
					}
					else
					{
                        parameterDictionary.Add(parameter.ParameterName, cell.Value.ToString());
					}
				}
			}

			return parameterDictionary;
		}

		private void HandlePickerItemSelected(object sender, EventArgs e)
		{
			var picker = sender as ItemPickerPage;
            picker.Cell.Value = picker.SelectedItem;
		}

		/// <summary>
		/// Sets the picker's cell value just as HandlePickerItemSelected does, then runs the report
		/// straight away.
		/// </summary>
		private void HandleSinglePickerItemSelected(object sender, EventArgs e)
		{
			var picker = sender as ItemPickerPage;
            picker.Cell.Value = picker.SelectedItem;

			LoadReport();
		}

		private void ReportViewCellClicked(object sender, EventArgs e)
		{
			var viewCell = sender as ReportViewCell;

			if (LoadViewParameters(viewCell))
			{
				LoadReport(viewCell.ReportView.ViewName);
			}
		}

		private void MoreButtonClicked(object sender, EventArgs e, ReportViewCell cell)
		{
			// "+" marks a collapsed view. Expanding it first loads that view's values (defaults
			// for Custom) and stops if loading fails.
			if (cell.MoreButton.Text == "+")
			{

				if (cell.ReportView == CustomView)
				{
					LoadDefaultParameters();
				}
				else if (!LoadViewParameters(cell))
				{
					return;
				}

				DisableParameterControls();
				// Resets any other expanded view's button, so at most one view shows "-" at a
				// time.
				foreach (var c in ViewCells)
				{
					if (c.MoreButton.Text == "-")
						c.MoreButton.Text = "+";
				}
				cell.MoreButton.Text = "-";
				ShowParameters();
			}
			else
			{
				cell.MoreButton.Text = "+";
				HideParameters();
			}
		}

		internal class BlackTextCell : TextCell
		{

			public BlackTextCell()
			{
				this.TextColor = Color.Black;
			}
		}
	}
}
