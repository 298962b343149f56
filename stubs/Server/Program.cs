// Game server stand-in: the console entry, run by the README's start command until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string dataDir = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
			Server server = new Server();
			server.Start(dataDir);
			Console.WriteLine("Server stand-in listening on " + Server.Address + ": https " + Server.HttpsPort + ", game " + Server.GamePort + ", chat " + Server.ChatPort + " (Ctrl+C stops)");
			ManualResetEventSlim stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			stop.Wait();
			server.Stop();
		}
	}
}
