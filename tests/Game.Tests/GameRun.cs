// The tests' helpers: one server stand-in for the test process, a fresh engine per test with the
// example's scene table, a new data folder and the config address pointed at the server, and the
// player's first steps: a button pressed, the sign-in screen, the main menu.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameRun
{
	static GameServer _server;
	public static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();

	/// <summary>The last lines the game printed, for a failure's message.</summary>
	public static string Tail()
	{
		return string.Join("\n", log.Skip(Math.Max(0, log.Count - 30)));
	}

	public static GameServer server
	{
		get
		{
			if (_server == null)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Environment.SetEnvironmentVariable("PHOTON_RELAY", "127.0.0.1:" + (port + 1));
				Environment.SetEnvironmentVariable("PARSE_URL", "http://127.0.0.1:" + port + "/parse");
				Environment.SetEnvironmentVariable("FB_REQUESTS", Path.Combine(Path.GetTempPath(), "fb-requests-" + Guid.NewGuid().ToString("N") + ".jsonl"));
				_server = new GameServer(port);
				_server.Start();
			}
			return _server;
		}
	}

	static readonly System.Reflection.FieldInfo[] gameBaseFields = typeof(GameBase).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
		.Where(f => !f.IsLiteral && !f.IsInitOnly).ToArray();
	static readonly object[] gameBaseStart = gameBaseFields.Select(f => f.GetValue(null)).ToArray();

	/// <summary>A new player: an empty data folder, the engine reset, the boot scene loaded.</summary>
	public static void Boot(string configUrl = null, string dataPath = null)
	{
		Engine.Reset();
		for (int i = 0; i < gameBaseFields.Length; i++)
			gameBaseFields[i].SetValue(null, gameBaseStart[i]);
		log.Clear();
		Engine.onLog = line => log.Add(line);
		Engine.dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		GameBase.configUrl = configUrl ?? server.baseUrl + "/config.xml";
		SceneTable.Register();
		Engine.LoadFirstScene();
	}

	public static bool Until(Func<bool> cond, int maxFrames = 2000)
	{
		return Engine.RunUntil(cond, maxFrames);
	}

	public static bool InScene(Scenes scene)
	{
		return Application.loadedLevel == (int)scene;
	}

	public static GameObject Active(string name)
	{
		return GameObject.Find(name);
	}

	/// <summary>The game started again with the same data folder, to the Main scene.</summary>
	public static void Restart()
	{
		Boot(dataPath: Engine.dataPath);
		StartToMain();
	}

	/// <summary>From the boot scene through the start screen's tap and click to the Main scene.</summary>
	public static void StartToMain()
	{
		Assert.True(Until(() => Active("_click") == null && Active("_cycle") != null), "start screen not ready, quit=" + Engine.quit + " level=" + Application.loadedLevel + " frames=" + Time.frameCount + "\n" + Tail());
		Engine.Tap();
		Assert.True(Until(() => Active("_click") != null));
		Assert.True(Engine.Click("_click"));
		Assert.True(Until(() => InScene(Scenes.Main) && UIManager.instance != null && UIManager.instance.isReady), "Main not reached\n" + Tail());
	}

	/// <summary>A private field of a screen or slot, as the prefab's inspector sets it.</summary>
	public static System.Reflection.FieldInfo Field(object o, string field)
	{
		return o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
	}

	public static T Field<T>(object o, string field)
	{
		return (T)Field(o, field).GetValue(o);
	}

	/// <summary>OK chosen in a dialog screen (the message box when none is named).</summary>
	public static void OK(Component dialog = null)
	{
		(dialog ?? UIDialogController.instance).GetComponent<DialogRoot>().OnChooseOption(DialogOption.OptionType.OK);
	}

	/// <summary>The button of that name (with an extra component when one is given) is the one pressed while handler runs.</summary>
	public static GameObject Press(string name, Action handler, Type part = null)
	{
		UIButton.current = new GameObject(name).AddComponent<UIButton>();
		if (part != null)
			UIButton.current.gameObject.AddComponent(part);
		handler();
		return UIButton.current.gameObject;
	}

	/// <summary>A new player at the sign-in screen of a first start.</summary>
	public static void ToSignIn(string dataPath = null)
	{
		Boot(dataPath: dataPath);
		StartToMain();
		Assert.True(Until(() => UIFBConnectController.instance.visible), "no sign-in\n" + Tail());
	}

	/// <summary>A new player signs in with that button and reaches the main menu; with a setup the account is changed on the
	/// server and the game starts again, logging in with the stored uid.</summary>
	public static void SignIn(string button = "btnGuest", Action<ServerAccount> setup = null)
	{
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		ToSignIn(data);
		Press(button, UIFBConnectController.instance.OnBtnClick);
		Func<bool> atMenu = () => Character.ins != null && !string.IsNullOrEmpty(Character.ins.uid) && UIMainController.instance.visible;
		Assert.True(Until(atMenu), "no main menu\n" + Tail());
		if (setup == null)
			return;
		lock (server.log)
			setup(server.api.accounts[Character.ins.uid]);
		Restart();
		Assert.True(Until(atMenu), "no main menu again\n" + Tail());
	}

	public static int Requests(string cmd)
	{
		lock (server.log)
			return server.log.Count(e => e.cmd == cmd);
	}
}
