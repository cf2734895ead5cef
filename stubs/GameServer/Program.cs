// Stands in for the game's server, which can't be had (see README): `dotnet run --project stubs/GameServer -- 8301`.
using System;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 8301;
			var server = new Server(port);
			server.Start();
			Console.WriteLine($"game server stand-in on http://127.0.0.1:{port}/");
			server.WaitForShutdown();   // until the process is told to stop (SIGTERM, Ctrl+C)
		}
	}
}
