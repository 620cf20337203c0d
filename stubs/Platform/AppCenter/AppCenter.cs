// Stand-in for Microsoft App Center (Microsoft.AppCenter): the telemetry service, written to the log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the telemetry services and takes the custom properties of the user.
    /// </summary>
    public static class AppCenter
    {
        /// <summary>
        /// Starts the given services; the secret is not logged.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            AppCenterLog.Write("AppCenter", "started " + string.Join(", ", services.Select(s => s.Name)));
        }

        /// <summary>
        /// Logs the properties that describe the user.
        /// </summary>
        public static void SetCustomProperties(CustomProperties customProperties)
        {
            AppCenterLog.Write("AppCenter", "custom properties " + AppCenterLog.Format(customProperties.Properties));
        }
    }

    /// <summary>
    /// Named values that describe the user.
    /// </summary>
    public class CustomProperties
    {
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        /// <summary>
        /// Sets one property and returns this set.
        /// </summary>
        public CustomProperties Set(string key, string value)
        {
            Properties[key] = value;
            return this;
        }
    }

    /// <summary>
    /// The log that the telemetry stand-in writes to.
    /// </summary>
    internal static class AppCenterLog
    {
        internal static void Write(string service, string text)
        {
            Console.Error.WriteLine(service + ": " + text);
        }

        internal static string Format(IEnumerable<KeyValuePair<string, string>> properties)
        {
            return properties == null ? "{}" : "{" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}
