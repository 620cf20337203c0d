using System.IO;
using AldeTro.Phone;
using AndroidHost;

namespace AldeTro.Tests.Host
{
    /// <summary>
    /// The one device of the test process, with a fresh data folder, driven by the Phone's driver.
    /// </summary>
    static class TestDevice
    {
        public static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "aldetro-tests", Path.GetRandomFileName());

        public static readonly PhoneDriver Phone = new PhoneDriver();

        /// <summary>
        /// Boots the app once; the test assembly's manifest stands in while the app has none.
        /// </summary>
        public static void Boot()
        {
            AppHost.Boot(typeof(AldeTroApplication), DataDirectory);
            AppResources.Register(typeof(TestDevice).Assembly);
        }
    }
}
