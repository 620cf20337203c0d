// Stand-in for Microsoft App Center Analytics (Microsoft.AppCenter.Analytics): events are written to the log.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// The analytics service.
    /// </summary>
    public class Analytics
    {
        /// <summary>
        /// Logs an event with its properties.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Write("Analytics", name + " " + AppCenterLog.Format(properties));
        }
    }
}
