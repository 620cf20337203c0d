/*
 * Holds fixed settings for a flavour with an Android version-check base but none for iOS, whose
 * getter throws NotSupportedException. The readable server name is "Australasia" whatever
 * WebApiURL holds.
 */
using AldeTro;

namespace AldeTro.Customisation
{
    public sealed class SeltarenFlavour : IApplicationFlavour
    {
        public string ApplicationName { get; } = "AldeTro (SELTAREN)";

        public string VersionCheckUrlBase_Android { get; } = "http://www.vendor.example/android/client-q/";

        public string VersionCheckUrlBase_iOS
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        public string WebApiURL { get; set; } = "http://192.168.1.134/mobilewebapi/json.svc";

        public void ResetWebApiURL()
        {
            // Puts back the address the property is initialised with.
            this.WebApiURL = "http://192.168.1.134/mobilewebapi/json.svc";
        }

        public string WebApiUserFriendlyName { get; } = "Australasia";
    }
}
