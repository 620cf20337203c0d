using System.Linq;
using AldeTro.Composites;
using Talroto;
using SQLite;

namespace AldeTro.UserSettings
{
    /// <summary>
    /// Maps to the UserSettingsCache table, reading only provider, user and password.
    /// </summary>
    [Table("UserSettingsCache")]
    public sealed class AldeTroUserSettingsRedux
    {
        public int ServiceProviderID { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Loads the necessary user settings from an embedded database on the user's device.
        /// </summary>
        public static AldeTroUserSettingsRedux Load(string databasePath)
        {
            // Opens its own connection for each call and closes it on return; the bool argument is
            // SQLite-net's store-DateTime-as-ticks setting.
            using (var sqliteDatabaseConnection = new SQLiteConnection(databasePath, true))
            {
                // Returns null if the table has no rows.
                var raw = sqliteDatabaseConnection.Table<AldeTroUserSettingsRedux>().FirstOrDefault();

                return raw;
            }
        }
    }
}
