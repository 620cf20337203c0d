/*
 * Loads and saves a whole AldeTroUserSettings object as a single unit.
 */
using AldeTro.Composites;

namespace AldeTro.UserSettings
{

	public interface IUserSettingsStore
	{

		AldeTroUserSettings LoadSettings();
		void SaveSettings(AldeTroUserSettings settings);

	}
}
