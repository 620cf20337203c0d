/*
 * Supplies display words that vary by installation. Some are swapped when the service provider ID
 * equals a specific value. Others depend on whether the business's parameters record is marked as
 * southern hemisphere. Every property is recomputed from App state on each read.
 */
using System.Linq;

namespace AldeTro.Util
{
	public static class Translator
	{
		public static string Paddock => App.Config.ServiceProviderID == 936 ? "Barn" : "Paddock";

		/// <summary>
		/// The Parms record for the current business ID is used; when Find returns null, the first
		/// record is used instead. The same lookup is repeated in each hemisphere-dependent
		/// property.
		/// </summary>
		public static string Serve => (App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID) ?? App.Data.TalrotoSql.Parms.FirstOrDefault())
			.SouthernHemisphere ? "Serve" : "Cover";

		public static string Served => (App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID) ?? App.Data.TalrotoSql.Parms.FirstOrDefault())
			.SouthernHemisphere ? "Served" : "Covered";

		public static string Dry => (App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID) ?? App.Data.TalrotoSql.Parms.FirstOrDefault())
			.SouthernHemisphere ? "Dry" : "Barren";

		public static string RegNumber => (App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID) ?? App.Data.TalrotoSql.Parms.FirstOrDefault())
			.SouthernHemisphere ? "Reg Number" : "Passport Number";

		public static string GST => (App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID) ?? App.Data.TalrotoSql.Parms.FirstOrDefault())
			.SouthernHemisphere ? "GST" : "VAT";

		/// <summary>
		/// A null or empty currency symbol setting falls back to "$".
		/// </summary>
		public static string CurrencyCode => string.IsNullOrEmpty(App.Settings.CurrencySymbol) ? "$" : App.Settings.CurrencySymbol;

		/// <summary>
		/// AM, PM and ThirdPushPeriod read the ID from App.Data.Config, while the slot labels below
		/// read it from App.Config.
		/// </summary>
		public static string AM => App.Data.Config.ServiceProviderID == 680 ? "RX" : "AM";

		public static string PM => App.Data.Config.ServiceProviderID == 680 ? "C" : "PM";

		public static string ThirdPushPeriod => App.Data.Config.ServiceProviderID == 680 ? "TS" : "3";

		public static string AnySlot => App.Config.ServiceProviderID == 680 ? "Recheck" : "Any slot";

		public static string FirstSlot => App.Config.ServiceProviderID == 680 ? "PM" : "First slot";

		public static string SecondSlot => App.Config.ServiceProviderID == 680 ? "PM push" : "Second slot";

		public static string ThirdSlot => App.Config.ServiceProviderID == 680 ? "AM" : "Third slot";

		public static string FourthSlot => App.Config.ServiceProviderID == 680 ? "AM come back" : "Fourth slot";

		public static string FifthSlot => App.Config.ServiceProviderID == 680 ? "AM push" : "Fifth slot";
	}
}
