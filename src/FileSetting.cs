/*
 * Maps FileSetting rows and offers static lookups over App.Data.TalrotoSql.FileSettings by setting
 * name and FromID. The integer lookups call the string lookup and then parse its result. The
 * overloads without strictFromID pass false, which lets a FromID 0 row stand in for the requested
 * ID.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("FileSetting")]
	[DataContract]
	public class FileSetting
	{
		public const string VideoIntroIDKey = "VideoIntroID";
		public const string VideoOutroIDKey = "VideoOutroID";

		[SQLite.PrimaryKey, DataMember(EmitDefaultValue = false)]
		public int FileSettingID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String FileSettingName { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public String FileSettingValue { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int FromID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Boolean Expired { get; set; }

		public static bool TryGetStringSettingValue(string settingName, int fromID, out string settingValue)
		{
			return TryGetStringSettingValue(settingName, fromID, false, out settingValue);
		}

		public static bool TryGetStringSettingValue(string settingName, int fromID, bool strictFromID, out string settingValue)
		{
			// A row matches on exact name, on not being expired, and on FromID equal to fromID or,
			// unless strictFromID is set, FromID 0. FirstOrDefault takes whichever match comes
			// first, with no preference for the fromID row over a FromID 0 row. For example,
			// fromID 7 with strictFromID false can return either a FromID 7 row or a FromID 0 row.
			var fileSettings = App.Data.TalrotoSql.FileSettings.FirstOrDefault (fs => fs.FileSettingName == settingName && (fs.FromID == fromID || (!strictFromID && fs.FromID == 0)) && !fs.Expired);
			settingValue = fileSettings?.FileSettingValue;
			// A matching row whose value is null is reported as not found.
			return settingValue != null;
		}

		public static bool TryGetIntegerSettingValue(string settingName, int fromID, out int settingValue)
		{
			return TryGetIntegerSettingValue(settingName, fromID, false, out settingValue);
		}

		public static bool TryGetIntegerSettingValue(string settingName, int fromID, bool strictFromID, out int settingValue)
		{
			string strValue;
			if (TryGetStringSettingValue(settingName, fromID, strictFromID, out strValue) && int.TryParse(strValue, out settingValue))
				return true;
			
			// This is needed because int.TryParse is skipped when the string lookup fails, and the
			// out value must still be set. An unparsable value such as "abc" also ends here.
			settingValue = 0;
			return false;
		}
	}
}
