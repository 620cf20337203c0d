/*
 * Uploads an audio stream to a voice notes web API and returns the resulting Media record. Each
 * public publish method checks its arguments, builds a relative query URL for its endpoint and
 * passes it to PublishMedia. PublishMedia rewinds the stream, posts it with Basic authentication
 * to BaseUrl joined with that relative URL, waits synchronously for the reply and deserialises the
 * JSON body into Media. Credentials must be set before any publish call, and the stream must
 * support Length and Seek. A non-success status raises an exception carrying the status, reason
 * and request URI.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace AldeTro.Services.VoiceNotes
{
    /// <summary>
    /// BaseUrl is copied from the static WebApiURL when an instance is built, so changing WebApiURL
    /// later affects only clients constructed afterwards.
    /// </summary>
    public sealed class VoiceNotesWebApiClient
    {
        /// <summary>
        /// The default API url.
        /// </summary>
        public const string DefaultWebApiURL = "https://www.vendor.example/voicenotes/api/";

        /// <summary>
        /// The default API staging url.
        /// </summary>
        public const string DefaultStagingWebApiURL = "https://staging.vendor.example/mobilevoicenotesapi/";

        /// <summary>
        /// Gets the base URL used for the web api client.
        /// </summary>
        public string BaseUrl { get; }

        /// <summary>
        /// Initialises a new instance of the API client.
        /// </summary>
        public VoiceNotesWebApiClient()
        {
            // Store base url.

            BaseUrl = WebApiURL;
        }

        /// <summary>
        /// The user name and password are joined as user:password, UTF-8 encoded and Base64 encoded
        /// into the Basic Authorization header of every publish.
        /// </summary>
        public NetworkCredential Credentials { get; set; }

        /// <summary>
        /// Applied to each request's HttpClient; the 120 minute default is 7,200,000 ms, well
        /// within the int range that PublishMedia checks.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(120);

        /// <summary>
        /// Publishes to the progress endpoint keyed by horse; the pre-race and post-race methods
        /// differ only in endpoint name and in taking a nomination ID.
        /// </summary>
        public Media PublishProgressVoiceNote(int horseID, string audioFileName, Stream audioContents, DateTime mediaDate, int signatureID = 0, bool sendNote = true)
        {
            // Zero is rejected as an unset ID; negative values pass through.
            if (horseID == 0)
                throw new ArgumentException("Invalid HorseID.");

            if (string.IsNullOrEmpty(audioFileName))
                throw new ArgumentException("Invalid AudioFileName.");

            if (audioContents == null)
                throw new ArgumentNullException(nameof(audioContents));

            // DateTime.MinValue is the default of an unassigned DateTime, so it is treated as
            // missing.
            if (mediaDate == DateTime.MinValue)
                throw new ArgumentException("Invalid MediaDate.");

            // audioFileName is URL encoded before it goes into the query string.
            var relativeURL = string.Format("progress?horseID={0}&audioFileName={1}&mediaDate={2:yyyy-MM-dd}&createNote={3}", horseID, Uri.EscapeDataString(audioFileName), mediaDate, sendNote);

            // Zero means no signature, so the parameter is left out of the query entirely.
            if (signatureID != 0)
                relativeURL += "&signatureID=" + signatureID;

            return PublishMedia(relativeURL, audioContents);
        }

        public Media PublishPreRaceVoiceNote(int nominationID, string audioFileName, Stream audioContents, DateTime mediaDate, int signatureID = 0, bool sendNote = true)
        {
            if (nominationID == 0)
                throw new ArgumentException("Invalid NominationID.");

            if (string.IsNullOrEmpty(audioFileName))
                throw new ArgumentException("Invalid AudioFileName.");

            if (audioContents == null)
                throw new ArgumentNullException(nameof(audioContents));

            if (mediaDate == DateTime.MinValue)
                throw new ArgumentException("Invalid MediaDate.");

            // The date is formatted as yyyy-MM-dd, so any time of day is dropped, and sendNote
            // renders as True or False in the createNote parameter.
            var relativeURL = string.Format("prerace?nominationID={0}&audioFileName={1}&mediaDate={2:yyyy-MM-dd}&createNote={3}", nominationID, Uri.EscapeDataString(audioFileName), mediaDate, sendNote);

            if (signatureID != 0)
                relativeURL += "&signatureID=" + signatureID;

            return PublishMedia(relativeURL, audioContents);
        }

        public Media PublishPostRaceVoiceNote(int nominationID, string audioFileName, Stream audioContents, DateTime mediaDate, int signatureID = 0, bool sendNote = true)
        {
            if (nominationID == 0)
                throw new ArgumentException("Invalid NominationID.");

            if (string.IsNullOrEmpty(audioFileName))
                throw new ArgumentException("Invalid AudioFileName.");

            if (audioContents == null)
                throw new ArgumentNullException(nameof(audioContents));

            if (mediaDate == DateTime.MinValue)
                throw new ArgumentException("Invalid MediaDate.");

            var relativeURL = string.Format("postrace?nominationID={0}&audioFileName={1}&mediaDate={2:yyyy-MM-dd}&createNote={3}", nominationID, Uri.EscapeDataString(audioFileName), mediaDate, sendNote);

            if (signatureID != 0)
                relativeURL += "&signatureID=" + signatureID;

            return PublishMedia(relativeURL, audioContents);
        }

        /// <summary>
        /// Shared by all three publish methods; blocks the calling thread until both the upload and
        /// the response read finish.
        /// </summary>
        private Media PublishMedia(string relativeUrl, Stream stream)
        {
            // Check the length fits in an int (~2 GB).

            var streamFileLength = stream.Length;
            // Rejects streams over int.MaxValue bytes before any network work; the same length is
            // later sent as Content-Length.
            if (streamFileLength > int.MaxValue)
            {
                throw new InvalidOperationException("File sizes larger than (~2 GB) unsupported.");
            }

            // Encode credentials.

            var basicCredentialsUserNameAndPassword = Convert.ToBase64String(
                Encoding.UTF8.GetBytes(Credentials.UserName + ":" + Credentials.Password)
            );

            // Rewind the stream.

            stream.Seek(0, SeekOrigin.Begin);
            
            // Setup http client.

            using var httpClient = new HttpClient();
            // StreamContent sends from the stream's current position, which is why the stream is
            // rewound above; disposing it at method end also disposes the caller's stream.
            using var streamHttpContent = new StreamContent(stream);

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicCredentialsUserNameAndPassword);
            // checked turns a Timeout above int.MaxValue milliseconds (about 24.8 days) into an
            // OverflowException instead of a wrapped value.
            httpClient.Timeout = TimeSpan.FromMilliseconds(checked((int)Timeout.TotalMilliseconds));
            streamHttpContent.Headers.ContentLength = streamFileLength;

            // Publish URL.

            var uri = new Uri(BaseUrl);
            // Relative resolution keeps the base path only if BaseUrl ends with a slash; otherwise
            // its last segment is replaced by the endpoint name.
            var requestUri = new Uri(uri, relativeUrl);

            // Post synchronously to web api.

            var httpResponseMessage = Task.Run(async () => await httpClient.PostAsync(requestUri, streamHttpContent)).GetAwaiter().GetResult();

            /// Check HTTP status.
            /// 
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                // Read result synchronously; this is quite simple - this isn't a UI framework.

                var jsonResult = Task.Run(async () => await httpResponseMessage.Content.ReadAsStringAsync()).GetAwaiter().GetResult();

                // The success body is expected to be a JSON Media object, mapped onto Media by
                // property name.
                return JsonConvert.DeserializeObject<Media>(jsonResult);
            }
            else
            {

                // Failed to due to a system error; raise exception.

                throw new Exception(
                    $"HTTP ({httpResponseMessage.StatusCode}: {httpResponseMessage.ReasonPhrase}) on {requestUri}"
                );
            }
        }

        #region Hosting URLs

        /// <summary>
        /// The hostname for the online business app (live version)
        /// </summary>
        public static string WebApiURL { get; set; } = "https://www.vendor.example/voicenotes/api/";

        #endregion
    }
}
