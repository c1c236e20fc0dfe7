// Server stand-in: the console program that starts the game's servers on 127.0.0.1 and waits.
using System;
using System.Threading;

public static class Program
{
	/// <summary>
	/// The port is the first argument, else GAME_SERVER_PORT, else 8600. Runs until Ctrl+C or
	/// the end of standard input.
	/// </summary>
	public static void Main(string[] args)
	{
		string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		int port = string.IsNullOrEmpty(text) ? 8600 : int.Parse(text);
		GameServer server = new GameServer(port);
		server.Start();

		ManualResetEvent done = new ManualResetEvent(false);
		Console.CancelKeyPress += (s, e) =>
		{
			e.Cancel = true;
			done.Set();
		};
		Thread reader = new Thread(() =>
		{
			while (Console.In.ReadLine() != null)
			{
			}
			done.Set();
		});
		reader.IsBackground = true;
		reader.Start();
		done.WaitOne();
		server.Stop();
	}
}
