/*
 * Binds HttpListener to a free loopback port and answers every request with the same fixed reply,
 * from a background loop. Each request is recorded under a lock on Requests, which tests read
 * after their call returns. Dispose stops the listener, which makes the waiting GetContextAsync
 * throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace AldeTro.Tests.UI
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that records each request and answers it with the given
    /// status, content type and body. Requests to 127.0.0.1 bypass the proxy the test run sets.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// A recorded snapshot of one request, with the body already read as UTF-8 text.
        /// </summary>
        public sealed class Request
        {
            public string Method;
            public string Path;
            public WebHeaderCollection Headers;
            public string Body;
        }

        readonly HttpListener Listener = new HttpListener();

        public List<Request> Requests { get; } = new List<Request>();

        public string Url { get; }

        public LoopbackServer(int status, string contentType, string body)
        {
            // HttpClient.DefaultProxy is process-wide, so the type check wraps it only once,
            // however many servers are made.
            if (!(HttpClient.DefaultProxy is LoopbackBypass))
                HttpClient.DefaultProxy = new LoopbackBypass(HttpClient.DefaultProxy);

            // Port 0 makes the system choose a free port; the probe is stopped at once so
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            Listener.Prefixes.Add(Url);
            Listener.Start();
            Task.Run(async () =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once the listener is stopped, GetContextAsync throws, and returning ends the
                    // loop.
                    try { context = await Listener.GetContextAsync(); }
                    catch (Exception) { return; }

                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        // The lock is needed because the test thread reads the list while this
                        // loop adds to it.
                        lock (Requests)
                            Requests.Add(new Request
                            {
                                Method = context.Request.HttpMethod,
                                Path = context.Request.Url.AbsolutePath,
                                Headers = (WebHeaderCollection)context.Request.Headers,
                                Body = reader.ReadToEnd(),
                            });
                    }

                    // The same status, content type and body are sent for every request.
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Close completes the response, so the client's call returns.
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            Listener.Stop();
            Listener.Close();
        }

        sealed class LoopbackBypass : IWebProxy
        {
            readonly IWebProxy Inner;

            public LoopbackBypass(IWebProxy inner) => Inner = inner;

            public ICredentials Credentials { get => Inner.Credentials; set => Inner.Credentials = value; }

            public Uri GetProxy(Uri destination) => Inner.GetProxy(destination);

            /// <summary>
            /// Loopback hosts go direct; any other host follows the wrapped proxy's rule.
            /// </summary>
            public bool IsBypassed(Uri host) => host.IsLoopback || Inner.IsBypassed(host);
        }
    }
}
