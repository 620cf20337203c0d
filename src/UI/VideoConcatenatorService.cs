/*
 * Asks a remote service to merge a video by posting a JSON request, and exposes an event handler
 * that cancels the in-flight request. Every submission shares one HttpClient and one cancellation
 * source, so after the handler fires, the source stays cancelled and later submissions are
 * cancelled as well. Dispose releases both.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AldeTro.UI.ViewBy;
using Newtonsoft.Json;

namespace AldeTro.UI
{
    public class VideoConcatenatorService : IDisposable
    {
        /// <summary>
        /// A single merge request may run for up to five minutes before HttpClient times it out.
        /// </summary>
        private readonly HttpClient Client = new HttpClient
        {
            Timeout = TimeSpan.FromMinutes(5),
        };

        private readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        private const string ServiceUrl = "https://video-merge.example/api/RequestVideoMerge?code=YOUR_FUNCTION_KEY";

        public EventHandler CancelEventHandler { get; }

        private sealed class VideoMergeRequest
        {
            public int ServiceProviderID { get; set; }
        
            public int PhotoID { get; set; }
        
            public int BusinessID { get; set; }
        
            public string CloudToken { get; set; }

            public bool SkipIntro { get; set; }

            public bool SkipOutro { get; set; }
        }

        public VideoConcatenatorService()
        {
            // Exceptions are swallowed, so calling the handler after Dispose, when Cancel would
            // throw ObjectDisposedException, has no effect.
            this.CancelEventHandler = (s, e) =>
            {
                try
                {
                    this.CancellationTokenSource.Cancel();
                    this.Client.CancelPendingRequests();
                }
                catch { }
            };
        }

        public async Task SubmitVideoConcatenationRequestAsync(int photoID, int serviceProviderID, int fromID, string cloudToken, bool skipIntro, bool skipOutro)
        {
            // The fromID argument is sent as BusinessID.
            var content = new VideoMergeRequest
            {
                BusinessID = fromID,
                CloudToken = cloudToken,
                PhotoID = photoID,
                ServiceProviderID = serviceProviderID,
                SkipIntro = skipIntro,
                SkipOutro = skipOutro,
            };

            var httpContent = new StringContent(JsonConvert.SerializeObject(content), System.Text.Encoding.UTF8, "application/json");
            var response = await this.Client.PostAsync(ServiceUrl, httpContent, this.CancellationTokenSource.Token);

            // A non-success status is turned into an HttpRequestException carrying only the reason
            // phrase; the response body is not read.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }
        }

        public void Dispose()
        {
            this.Client?.Dispose();
            this.CancellationTokenSource?.Dispose();
        }
    }
}
