// Stands in for the network between the app and its servers: an HTTP proxy on 127.0.0.1 that ends TLS for the app's hosts itself.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AldeTro.Server
{
	/// <summary>
	/// An HTTP proxy on loopback. For "CONNECT host:443" of a host under ".example" it answers 200,
	/// ends TLS with a certificate for that host (SAN = host) signed by its own CA, and passes the
	/// plain HTTP to the Server's own listener; a plain "GET http://host/..." is passed the same way.
	/// Other hosts are refused: it never connects anywhere but to the Server on this machine.
	/// Clients trust it with HTTPS_PROXY/HTTP_PROXY = http://127.0.0.1:PORT and SSL_CERT_FILE = the CA file.
	/// </summary>
	sealed class NetworkProxy
	{
		readonly int ServerPort;
		readonly X509Certificate2 Authority;
		readonly ConcurrentDictionary<string, X509Certificate2> Certificates = new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);
		TcpListener Listener;

		/// <summary>
		/// Creates the proxy for the Server listening on the loopback port, with a new CA.
		/// </summary>
		public NetworkProxy(int serverPort)
		{
			ServerPort = serverPort;
			using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
			var request = new CertificateRequest("CN=AldeTro stand-in servers CA", key, HashAlgorithmName.SHA256);
			request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
			request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
			request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
			Authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
		}

		/// <summary>
		/// The CA certificate in PEM form.
		/// </summary>
		public string AuthorityPem => Authority.ExportCertificatePem() + "\n";

		/// <summary>
		/// Starts listening on 127.0.0.1 (port 0 lets the system choose) and answers the bound port.
		/// </summary>
		public int Start(int port)
		{
			Listener = new TcpListener(IPAddress.Loopback, port);
			Listener.Start();
			_ = AcceptAsync();
			return ((IPEndPoint)Listener.LocalEndpoint).Port;
		}

		async Task AcceptAsync()
		{
			while (true)
			{
				var client = await Listener.AcceptTcpClientAsync();
				_ = ServeAsync(client);
			}
		}

		async Task ServeAsync(TcpClient client)
		{
			using (client)
			{
				try
				{
					var stream = client.GetStream();
					var head = await ReadHeadAsync(stream);
					if (head == null)
						return;
					var line = Encoding.ASCII.GetString(head, 0, Array.IndexOf(head, (byte)'\r')).Split(' ');
					if (line.Length < 3)
						return;
					if (line[0] == "CONNECT")
					{
						var host = line[1].Split(':')[0];
						if (!Allowed(host))
						{
							await RefuseAsync(stream, host);
							return;
						}
						await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
						using var tls = new SslStream(stream, false);
						await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
						{
							ServerCertificate = CertificateFor(host),
							ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 },
						});
						await PipeAsync(tls, Array.Empty<byte>());
					}
					else
					{
						// Kestrel takes the absolute form "GET http://host/path HTTP/1.1" as it is.
						if (!Uri.TryCreate(line[1], UriKind.Absolute, out var uri) || !Allowed(uri.Host))
						{
							await RefuseAsync(stream, line[1]);
							return;
						}
						await PipeAsync(stream, head);
					}
				}
				catch (Exception x) when (x is IOException or SocketException or AuthenticationException or ObjectDisposedException)
				{
					// The client went away or gave up on the TLS handshake.
				}
			}
		}

		static bool Allowed(string host)
		{
			return host.EndsWith(".example", StringComparison.OrdinalIgnoreCase);
		}

		static Task RefuseAsync(Stream stream, string target)
		{
			var text = "This stand-in network only reaches the app's hosts under .example, not " + target + ".";
			return stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 403 Forbidden\r\nContent-Type: text/plain\r\nContent-Length: {text.Length}\r\nConnection: close\r\n\r\n{text}")).AsTask();
		}

		/// <summary>
		/// Passes the bytes both ways between the client and a new connection to the Server, until
		/// either side closes.
		/// </summary>
		async Task PipeAsync(Stream client, byte[] already)
		{
			using var server = new TcpClient();
			await server.ConnectAsync(IPAddress.Loopback, ServerPort);
			var upstream = server.GetStream();
			await upstream.WriteAsync(already);
			await Task.WhenAny(client.CopyToAsync(upstream), upstream.CopyToAsync(client));
		}

		/// <summary>
		/// Reads the request line and headers, up to and with the empty line; null if the client
		/// closes first.
		/// </summary>
		static async Task<byte[]> ReadHeadAsync(Stream stream)
		{
			var head = new List<byte>();
			var one = new byte[1];
			while (head.Count < 65536)
			{
				if (await stream.ReadAsync(one) == 0)
					return null;
				head.Add(one[0]);
				var n = head.Count;
				if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
					return head.ToArray();
			}
			return null;
		}

		X509Certificate2 CertificateFor(string host)
		{
			return Certificates.GetOrAdd(host, h =>
			{
				using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
				var request = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256);
				var names = new SubjectAlternativeNameBuilder();
				names.AddDnsName(h);
				request.CertificateExtensions.Add(names.Build());
				request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
				request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Authority, true, false));
				var serial = RandomNumberGenerator.GetBytes(16);
				serial[0] &= 0x7f;
				using var signed = request.Create(Authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
				return signed.CopyWithPrivateKey(key);
			});
		}
	}
}
