/*
 * Holds the HTTP method names GET and POST as shared constants.
 */
namespace AldeTro.Api
{
    internal static class WebApiConstants
    {
        public const string Get = "GET";
        public const string Post = "POST";
    }
}
