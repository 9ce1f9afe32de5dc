// Stands in for the game's server: runs GameServer (and the name-check replacement) until Ctrl+C.
using System;
using System.Threading;

static class Program
{
	static void Main()
	{
		using (GameServer.Start())
		{
			Console.WriteLine($"Game server on 127.0.0.1:{Config.serverPort}, name check on http://127.0.0.1:2334/ (Ctrl+C stops)");
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
		}
	}
}
