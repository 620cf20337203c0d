/*
 * Holds fixed settings for a flavour with no Android version-check base: reading that property
 * throws NotSupportedException. The readable server name stays "Australasia" even after WebApiURL
 * is changed.
 */
using AldeTro;
using System;

namespace AldeTro.Customisation
{
    public sealed class GardaToFlavour : IApplicationFlavour
    {
        public string ApplicationName { get; } = "Racing";

        public string VersionCheckUrlBase_Android
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public string VersionCheckUrlBase_iOS { get; } = "http://www.vendor.example/racingmobile/";

        public string WebApiURL{ get; set; } = "https://www.vendor.example/mobilewebapi/1.1/json.svc";

        public void ResetWebApiURL()
        {
            // Restores the same address the property is initialised with.
            this.WebApiURL = "https://www.vendor.example/mobilewebapi/1.1/json.svc";
        }

        public string WebApiUserFriendlyName { get; } = "Australasia";
    }
}
