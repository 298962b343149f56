// Game server stand-in: the console entry, run by the README's start command until Ctrl+C.
using System;
using System.IO;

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
			server.WaitForShutdown();
		}
	}
}
