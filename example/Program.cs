// The engine's part for a console run: settings, the scene table, the frame loop, and the player's
// input (an empty line is a tap; a line holding an object's name clicks that object).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		GameBase.configUrl = Environment.GetEnvironmentVariable("GAME_CONFIG_URL") ?? "http://127.0.0.1:8600/config.xml";
		SceneTable.Register();
		Engine.LoadFirstScene();

		ConcurrentQueue<string> input = new ConcurrentQueue<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				input.Enqueue(line.Trim());
		});
		reader.IsBackground = true;
		reader.Start();

		while (!Engine.quit)
		{
			string line;
			if (input.TryDequeue(out line))
			{
				if (line.Length == 0)
					Engine.Tap();
				else if (!Engine.Click(line))
					Debug.Log("No active object named " + line);
			}
			Engine.Frame();
			Thread.Sleep((int)(Engine.frameStep * 1000));
		}
	}
}
