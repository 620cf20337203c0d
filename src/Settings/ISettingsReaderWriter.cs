/*
 * Reads and writes named settings, with one getter and one setter for each of the Boolean, integer
 * and string types, each keyed by name.
 */
namespace AldeTro.Settings
{

	public interface ISettingsReaderWriter
	{

		bool GetBoolean(string name);
		int GetInt(string name);
		string GetString(string name);

		void SetBoolean(string name, bool value);
		void SetString(string name, string value);
		void SetInt(string name, int value);

	}
}
