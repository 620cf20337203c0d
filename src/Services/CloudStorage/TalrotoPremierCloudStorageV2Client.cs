/*
 * Sends files to, and fetches files from, an HTTP file service using HttpWebRequest; each file is
 * keyed by a service provider ID and a photo ID. The constructor fixes BaseUrl with a trailing
 * slash. Download and Upload each build a files path under BaseUrl, apply Timeout as both the
 * connect and read/write limits, and make one synchronous request. Download hands the response
 * stream to a caller-supplied action and disposes it afterwards. Upload POSTs the given stream
 * without buffering and returns the response body as text.
 */
using System;
using System.IO;
using System.Net;

namespace AldeTro.Services.CloudStorage
{
    /// <summary>
    /// A client to connect to the Talroto Premier Cloud Storage service (v2, file based).
    /// </summary>
    public sealed class TalrotoPremierCloudStorageV2Client
    {
        private const string _defaultBaseUrl = "https://cloudstorage.example/TalrotoPremierCloudStorage/v2/";

        public TalrotoPremierCloudStorageV2Client(string baseUrl = _defaultBaseUrl)
        {
            if (String.IsNullOrEmpty(baseUrl)) { throw new ArgumentException(nameof(baseUrl)); }
            // Uri resolution against a base with no trailing slash replaces its final segment, so
            // this makes relative files paths land inside that segment.
            if (!baseUrl.EndsWith("/")) { baseUrl += "/"; }

            BaseUrl = baseUrl;
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Used for both Timeout and ReadWriteTimeout on each request. The default is 120 minutes,
        /// which is 7,200,000 ms.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(120);

        public void Download(int serviceProviderID, int photoID, string cloudToken, Action<Stream> streamAction)
        {
            // Only zero is rejected, so negative IDs pass into the path unchanged.
            if (serviceProviderID == 0) { throw new ArgumentException("Invalid ServiceProviderID."); }
            if (photoID == 0) { throw new ArgumentException("Invalid PhotoID."); }
            if (String.IsNullOrEmpty(cloudToken)) { throw new ArgumentException("CloudToken cannot be null or empty."); }

            var baseUri = new Uri(BaseUrl);
            // For example, provider 5, photo 12 and token abc give files/5/12/abc, resolved under
            // BaseUrl.
            var relativeUri =
                $"files/{serviceProviderID}/{photoID}/{cloudToken}";

            var absoluteUri = new Uri(baseUri, relativeUri);
            var request = WebRequest.CreateHttp(absoluteUri);
            // checked makes a Timeout above Int32.MaxValue milliseconds (about 24.8 days) throw
            // OverflowException instead of wrapping.
            request.ReadWriteTimeout = checked((int)Timeout.TotalMilliseconds);
            request.Timeout = checked((int)Timeout.TotalMilliseconds);

            // GetResponse throws WebException for error status codes, so streamAction runs only on
            // success. The stream is disposed once the action returns and must not be kept.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                streamAction.Invoke(responseStream);
            }
        }

        public string Upload(int serviceProviderID, int photoID, string extension, Stream stream)
        {
            if (serviceProviderID == 0) { throw new ArgumentException("Invalid ServiceProviderID."); }
            if (photoID == 0) { throw new ArgumentException("Invalid PhotoID."); }
            if (stream == null) { throw new ArgumentNullException(nameof(stream)); }
            // Length must be supported by the stream. ContentLength is the full length while
            // CopyTo reads from the current position, so the stream is expected at position 0.
            var contentLength = stream.Length;
            if (contentLength > Int32.MaxValue) { throw new InvalidOperationException("File sizes larger than Int32.MaxValue (~2 GB) unsupported."); }

            var baseUri = new Uri(BaseUrl);
            var relativeUri = $"files/{serviceProviderID}/{photoID}";
            if (!String.IsNullOrEmpty(extension))
            {
                // For example, extension jpg gives files/5/12?ext=jpg. A null or empty extension
                // leaves the query off.
                relativeUri = $"{relativeUri}?ext={extension}";
            }

            var absoluteUri = new Uri(baseUri, relativeUri);
            var request = WebRequest.CreateHttp(absoluteUri);
            // With buffering off, the body is sent as it is written, which requires ContentLength
            // to be set before the request stream is opened.
            request.AllowWriteStreamBuffering = false;
            request.ContentLength = contentLength;
            request.Method = "POST";
            request.ReadWriteTimeout = checked((int)Timeout.TotalMilliseconds);
            request.Timeout = checked((int)Timeout.TotalMilliseconds);

            using (var requestStream = request.GetRequestStream())
            {
                // The using block closes the request stream, which completes the body before
                // GetResponse is called.
                stream.CopyTo(requestStream);
            }

            string responseText;

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var streamReader = new StreamReader(responseStream))
            {
                responseText = streamReader.ReadToEnd();
            }

            // Returns the raw response body, which is not parsed here.
            return responseText;
        }
    }
}
