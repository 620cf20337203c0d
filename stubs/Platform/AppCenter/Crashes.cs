// Stand-in for Microsoft App Center Crashes (Microsoft.AppCenter.Crashes): error reports are written to the log.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The crash and error reporting service.
    /// </summary>
    public class Crashes
    {
        /// <summary>
        /// Logs a handled error with its properties.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Write("Crashes", AppCenterLog.Format(properties) + " " + exception);
        }
    }
}
