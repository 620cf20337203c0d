using System.IO;
using AldeTro.Phone;
using AndroidHost;

namespace AldeTro.Tests.Host
{
    /// <summary>
    /// The one device of the test process, with a fresh data folder, driven by the Phone's driver.
    /// It boots as the test assembly loads, so the app's statics (App) find their folders and
    /// Application.Context whichever test touches them first.
    /// </summary>
    static class TestDevice
    {
        /// <summary>
        /// Boots the device and sets up App on the UI thread, where the app first touches it on a
        /// device: its background loops then report to the UI thread, which records what they
        /// throw as a crash.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void BootOnLoad()
        {
            Boot();
            MainThread.Invoke(() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(App).TypeHandle));
        }

        public static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "aldetro-tests", Path.GetRandomFileName());

        public static readonly PhoneDriver Phone = new PhoneDriver();

        /// <summary>
        /// Boots the app once, with the app's own resources and manifest.
        /// </summary>
        public static void Boot()
        {
            AppHost.Boot(typeof(AldeTroApplication), DataDirectory);
        }
    }
}
