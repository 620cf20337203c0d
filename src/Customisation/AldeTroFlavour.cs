/*
 * Supplies the settings of one application flavour: a display name, bases for version checks, and
 * a web API address that can be changed at run time and reset to its default. The iOS
 * version-check base is picked on every read from the service provider ID in the current
 * configuration. The readable server name is derived from whatever address is set at that moment.
 */
namespace AldeTro.Customisation
{
    public sealed class AldeTroFlavour : IApplicationFlavour
    {
        public const string DefaultWebApiURL = "https://www.vendor.example/mobilewebapi/1.1/json.svc";
        public const string DefaultStagingWebApiURL = "https://staging.vendor.example/mobilewebapi/json.svc";
        public const string AustralasiaServerUrl = "https://www.vendor.example/mobilewebapi/1.1/json.svc/";
        public const string EuropeServerUrl = "https://mobilewebapi-eu.vendor.example/json.svc/";

        public string ApplicationName { get; } = "Talroto";

        public string VersionCheckUrlBase_Android { get; } = "http://www.vendor.example/android/";

        public string VersionCheckUrlBase_iOS
        {
            get
            {
                // The configuration is read on every call, so a change of provider takes effect
                // without recreating the flavour; with no configuration or an unlisted ID, the
                // generic base is returned.
                var config = App.Data.Config;
                if (config != null)
                {
                    if (config.ServiceProviderID == 333)
                        return "http://www.vendor.example/mobile/client-a";
                    else if (config.ServiceProviderID == 2)
                        return "http://www.vendor.example/mobile/client-b";
                    else if (config.ServiceProviderID == 500)
                        return "http://www.vendor.example/mobile/client-c";
                    else if (config.ServiceProviderID == 399)
                        return "http://www.vendor.example/mobile/client-d";
                }
                return "http://www.vendor.example/mobile/";
            }
        }

        /// <summary>
        /// Starts equal to DefaultWebApiURL, which ResetWebApiURL puts back.
        /// </summary>
        public string WebApiURL { get; set; } = "https://www.vendor.example/mobilewebapi/1.1/json.svc";

        public void ResetWebApiURL()
        {
            this.WebApiURL = DefaultWebApiURL;
        }

        public string WebApiUserFriendlyName
        {
            get
            {
                string url = this.WebApiURL;
                // WebApiURL must not be null here, since EndsWith is called on it. A trailing
                // slash is added before comparing, so the default address ending in json.svc still
                // matches AustralasiaServerUrl and yields "Australasia", while the staging address
                // matches neither and yields "Unknown".
                if (!url.EndsWith("/"))
                    url += '/';

                if (string.Equals(url, AustralasiaServerUrl, System.StringComparison.OrdinalIgnoreCase))
                    return "Australasia";
                else if (string.Equals(url, EuropeServerUrl, System.StringComparison.OrdinalIgnoreCase))
                    return "Europe";
                else
                    return "Unknown";
            }
        }
    }
}
