/*
 * Builds query-string URLs for server-side reports and works out where a downloaded report PDF is
 * saved. Each URL method starts a fresh UrlQueryBuilder and adds the configured user ID and
 * password as u and p, then its own arguments. It then appends the builder's text to an endpoint.
 * The Crystal report and mare-to-serve endpoints sit under App.Data.WebApi.ServiceUrl, and the
 * rest sit under a fixed json.svc base. GetDatabaseParameterValues fetches the choices for a
 * report parameter's value list, and GetPath names a PDF in the documents folder from the report
 * name and the current time.
 */
using System;

using System.Collections.Generic;
using Talroto.Net;
using Newtonsoft.Json;
using System.Linq;

using Xamarin.Forms;
using AldeTro.Models.Reports;

namespace AldeTro.Models.Reports
{
	public static class AdHocReportModel
	{
		/// <summary>
		/// Date-only format shared by the date parameters of the mare-to-serve and shortlist URLs.
		/// </summary>
		public const string DATE_FORMAT = "yyyy-MM-dd";

		/// <summary>
		/// Builds the Crystal report URL for the report's AdHocReportID. A non-null parameters
		/// dictionary is sent as a single JSON object in parameterDictionaryJson, e.g.
		/// {"From":"x"}.
		/// </summary>
		public static string GetUrl(AdHocReport report, Dictionary<string, string> parameters = null)
		{

			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["reportID"] = report.AdHocReportID;
			if (parameters != null)
			{
				urlQuery.Parameters["parameterDictionaryJson"] = JsonConvert.SerializeObject(parameters);
			}
			else
			{
				// With no parameters the key is still set, to null, rather than left out; how a
				// null value is rendered is left to UrlQueryBuilder.
				urlQuery.Parameters["parameterDictionaryJson"] = null;
			}

			string url = App.Data.WebApi.ServiceUrl + "CrystalReport" + urlQuery.ToString();

			return url;
		}

		public static string GetStatementUrl(DateTime statementDate, int whoAmI, int personID)
		{

			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			// Unlike the other date parameters, the statement date also carries the time, with a
			// literal T between date and time.
			urlQuery.Parameters["statementDate"] = statementDate.ToString(@"yyyy-MM-ddTHH:mm:ss");
			urlQuery.Parameters["whoAmI"] = whoAmI;
			urlQuery.Parameters["personID"] = personID;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GetStatement" + urlQuery.ToString();
			return url;
		}

		public static string GetMareServedToBeUrl(DateTime statementDate, string time, int whoAmI)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["date"] = statementDate.ToString(DATE_FORMAT);
			urlQuery.Parameters["time"] = time;
			urlQuery.Parameters["whoAmI"] = whoAmI;

			string url = App.Data.WebApi.ServiceUrl + "GetMareToServeReport" + urlQuery.ToString();
			return url;
		}

		public static string GetShortlistUrl(DateTime shortlistDate, int season, int whoAmI)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["date"] = shortlistDate.ToString(DATE_FORMAT);
			urlQuery.Parameters["season"] = season;
			urlQuery.Parameters["whoAmI"] = whoAmI;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GetShortlistReport" + urlQuery.ToString();

			return url;
		}

		public static string GetCreditTermsReportUrl(int whoAmI, int personID)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["whoAmI"] = whoAmI;
			urlQuery.Parameters["personID"] = personID;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GetCreditTermsReport" + urlQuery.ToString();

			return url;
		}

		public static string GetAppointmentOfAgentReportUrl(int whoAmI)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["whoAmI"] = whoAmI;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GetAppointmentOfAgentReport" + urlQuery.ToString();

			return url;
		}

		public static string GetExportDeclarationReportUrl(int whoAmI, int horseSaleID, int saleID)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["whoAmI"] = whoAmI;
			urlQuery.Parameters["horseSaleID"] = horseSaleID;
			urlQuery.Parameters["saleID"] = saleID;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GetExportDeclarationReport" + urlQuery.ToString();


			return url;
		}

		public static string GetVendorFinanceReportUrl(int whoAmI, int horseSaleID)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["whoAmI"] = whoAmI;
			urlQuery.Parameters["horseSaleID"] = horseSaleID;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GetVendorFinanceReport" + urlQuery.ToString();

			return url;
		}

		public static string GetProcedureHistory(int whoAmI, int horseID, string date)
		{
			var urlQuery = new UrlQueryBuilder();
			urlQuery.Parameters["u"] = App.Data.Config.UserID;
			urlQuery.Parameters["p"] = App.Data.Config.Password;
			urlQuery.Parameters["whoAmI"] = whoAmI;
			urlQuery.Parameters["horseID"] = horseID;
			urlQuery.Parameters["date"] = date;
			// Always limits the history to breeding procedures, and the date goes out as the
			// caller's own string rather than a formatted DateTime.
			urlQuery.Parameters["onlybreeding"] = true;

			string url = @"https://www.webapi.example/mobilewebapi/1.1/json.svc/GerProcedureHistory" + urlQuery.ToString();

			return url;
		}

		public static AldeTro.Composites.AdHocValueListValue[] GetDatabaseParameterValues(AdHocReportParameter rp)
		{
			// Looks up the locally held value list for this parameter; with no match an empty
			// array is returned and the web API is not called.
			var avl = App.Data.TalrotoSql.AdHocValueList.FirstOrDefault(i => i.AdHocValueListID == rp.AdHocValueListID);
			if (avl == null)
			{
				return new Composites.AdHocValueListValue[0];
			}

			// Otherwise the values are fetched from the web API on every call, using App.Config
			// credentials and the client version; nothing is cached here.
			var r = App.Data.WebApi.GetAdHocValueListValues(App.Config.UserID, App.Config.Password, avl, App.ClientVersion);
			return r;
		}

		public static string GetPath(string reportName)
		{
			// The name is the report name in PascalCase, a hyphen and a timestamp with no
			// separator between day and hour, so "mare list" gives MareList-yyyy-MM-ddhhmmss.pdf
			// with the digits filled in.
			string fileName = string.Format(@"{0}-{1}.pdf", ToPascalCase(reportName), DateTime.Now.ToString(@"yyyy-MM-ddhhmmss"));
			string downloadFileName = System.IO.Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);

			// Creates the documents folder if it is missing, so the caller can write straight to
			// the returned path.
			if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(downloadFileName)) == false)
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(downloadFileName));
			}

			return downloadFileName;
		}

		/// <summary>
		/// Null comes back as null, and a single character is upper-cased. Longer input is split on
		/// whitespace, dropping empty pieces. Each word's first letter is upper-cased and the rest
		/// kept, then the words are joined with nothing between. So "mare  to serve" gives
		/// MareToServe, and all-whitespace input gives an empty string.
		/// </summary>
		private static string ToPascalCase(string input)
		{
			if (input == null)
				return input;

			if (input.Length < 2)
				return input.ToUpper();

			var words = input.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
			var result = "";
			foreach (var word in words)
			{
				result += Char.ToUpper(word[0]);
				result += word.Substring(1);
			}
			return result;
		}
	}
}
