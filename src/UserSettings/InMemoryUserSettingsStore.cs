/*
 * Holds user settings in a private field. SaveSettings stores TypeMapping.Map of the given
 * settings onto a new AldeTroUserSettings, and LoadSettings maps the stored value onto another new
 * one.
 */
using AldeTro.Composites;
using AldeTro.UserSettings;
using Talroto;

namespace AldeTro.UserSettings
{
    public class InMemoryUserSettingsStore : IUserSettingsStore
    {
        private AldeTroUserSettings UserSettings;

        public AldeTroUserSettings LoadSettings()
        {
            return TypeMapping.Map<AldeTroUserSettings>(this.UserSettings, new AldeTroUserSettings());
        }

        public void SaveSettings(AldeTroUserSettings settings)
        {
            this.UserSettings = TypeMapping.Map<AldeTroUserSettings>(settings, new AldeTroUserSettings());
        }
    }
}
