// Stands in for the game's server: sign-in and CMS packages over HTTPS 443, the game socket on 8089, the chat socket on 6554.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Playground;

namespace GameServer
{
	/// <summary>
	/// One server for the run, listening on 127.0.0.1 only. All state lives in memory; every request is handled under
	/// one lock, so handlers need no locking of their own.
	/// </summary>
	public partial class Server
	{
		public const string Address = "127.0.0.1";
		public const int HttpsPort = 443;
		public const int GamePort = 8089;
		public const int ChatPort = 6554;

		private readonly object m_lock = new object();
		private WebApplication m_app;

		public Tuning Tuning { get; private set; }

		public void Start(string dataDir)
		{
			Tuning = new Tuning(dataDir);
			RegisterGameRequests();
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseKestrelHttpsConfiguration();
			X509Certificate2 cert = MakeCertificate();
			builder.WebHost.ConfigureKestrel(k =>
			{
				k.Listen(IPAddress.Loopback, HttpsPort, l => l.UseHttps(cert));
				k.Listen(IPAddress.Loopback, GamePort);
				k.Listen(IPAddress.Loopback, ChatPort);
			});
			m_app = builder.Build();
			m_app.UseWebSockets();
			m_app.Run(Serve);
			m_app.StartAsync().Wait();
		}

		/// <summary>
		/// Tells the players online that the game shuts down, stops listening; connections still open are cut after
		/// a second.
		/// </summary>
		public void Stop()
		{
			lock (m_lock)
				ToAllOnline(CommType.MSG_GAME_SHUTDOWN, new MsgGameShutdown { Reason = "server stopping", Time = Now() });
			m_app.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token).Wait();
			m_app.DisposeAsync().AsTask().Wait();
		}

		/// <summary>
		/// Blocks until Ctrl+C or SIGTERM, then stops.
		/// </summary>
		public void WaitForShutdown()
		{
			m_app.WaitForShutdown();
		}

		private Task Serve(HttpContext ctx)
		{
			int port = ctx.Connection.LocalPort;
			if (port == HttpsPort)
				return ServeHttps(ctx);
			if (port == GamePort && ctx.Request.Path == "/fe/game" && ctx.WebSockets.IsWebSocketRequest)
				return ServeGame(ctx);
			if (port == ChatPort && ctx.Request.Path == "/ws" && ctx.WebSockets.IsWebSocketRequest)
				return ServeChat(ctx);
			ctx.Response.StatusCode = 404;
			return Task.CompletedTask;
		}

		private static X509Certificate2 MakeCertificate()
		{
			using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
			{
				CertificateRequest req = new CertificateRequest("CN=" + Address, key, HashAlgorithmName.SHA256);
				SubjectAlternativeNameBuilder san = new SubjectAlternativeNameBuilder();
				san.AddIpAddress(IPAddress.Loopback);
				req.CertificateExtensions.Add(san.Build());
				using (X509Certificate2 cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
					return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
			}
		}

		/// <summary>
		/// Moves the server's clock (ms), for a test that needs time to pass.
		/// </summary>
		public static long ClockOffset;

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ClockOffset;
		}
	}
}
