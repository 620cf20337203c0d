using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Xamarin
{
    // This is a simple static helper class that forwards calls onto the Microsoft
    // App Center SDK - these convenience methods are handy since it
    // avoids littering the entire solution with Microsoft-specific references and
    // makes it much easier to switch to a different analytics provider in the future.
    public static class Insights
    {
        public static void Identify(string userID, string authType, string domain)
        {
            // authType is never sent; only the user ID and domain are reported.
            var properties = new Dictionary<string, string>
            {
                { "UserID", userID },
                { "Domain", domain },
            };

            CustomProperties resultAsCustomProperties = new CustomProperties();
            foreach (var property in properties)
            {
                resultAsCustomProperties.Set(property.Key, property.Value);
            }

            // Set as App Center custom properties and also sent as an "Identify" event carrying
            // the same pairs.
            AppCenter.SetCustomProperties(resultAsCustomProperties);
            Track("Identify", properties);
        }

        public static void Report(System.Exception exception)
        {
            Crashes.TrackError(exception);
        }

        public static void Report(System.Exception exception, string key, string value)
        {
            // Wraps one key and value in a dictionary so every error report goes through the same
            // App Center call.
            Report(exception, new Dictionary<string, string> { { key, value } });
        }

        public static void Report(System.Exception exception, IDictionary<string, string> properties)
        {
            Crashes.TrackError(exception, properties);
        }

        public static void Track(string eventName)
        {
            Analytics.TrackEvent(eventName, null);
        }

        public static void Track(string eventName, IDictionary<string, string> properties)
        {
            Analytics.TrackEvent(eventName, properties);
        }
    }
} // namespace Xamarin
