// Stand-ins for UnityEngine.Application, Screen, SleepTimeout, Handheld, Input and Resources.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public sealed class Application
	{
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.dataPath);
				return Engine.dataPath;
			}
		}

		/// <summary>
		/// Always Android here, unlike Unity, which reports the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static void OpenURL(string url)
		{
			// Only logs the URL here, unlike Unity, which opens it in the browser.
			Debug.Log("OpenURL " + url);
		}

		public static void Quit()
		{
			Engine.quit = true;
		}

		public static int loadedLevel
		{
			get { return Engine.loadedLevel; }
		}

		public static string loadedLevelName
		{
			get { return Engine.loadedLevelName; }
		}

		public static void LoadLevel(int index)
		{
			Engine.RequestLoad(index, null);
		}

		public static void LoadLevel(string name)
		{
			LoadLevel(Index(name));
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.RequestLoad(index, op);
			return op;
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return LoadLevelAsync(Index(name));
		}

		static int Index(string name)
		{
			int i = Engine.SceneIndex(name);
			if (i < 0)
			{
				Debug.LogError("Level '" + name + "' is not in the host's scene table");
			}
			return i;
		}
	}

	public sealed class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 here, unlike Unity, which reports the current screen resolution.
		/// </summary>
		public static int width
		{
			get { return 1280; }
		}

		public static int height
		{
			get { return 720; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class Handheld
	{
		public static void Vibrate()
		{
			// A headless run has no motor to drive.
		}
	}

	public sealed class Input
	{
		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && Engine.tapNow;
		}
	}

	public sealed class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static void Reset()
		{
			loaded.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		/// <summary>
		/// The text assets the project ships are data/Resources/&lt;path&gt;.json, found above the program's
		/// folder; any other path gives one blank placeholder of the asked kind.
		/// </summary>
		public static Object Load(string path, System.Type type)
		{
			string key = type.FullName + ":" + path;
			Object o;
			if (!loaded.TryGetValue(key, out o) || o == null)
			{
				// Unity returns null for a path that holds no asset.
				string file = Shipped(path + ".json");
				o = file != null && type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file))
					: Prefabs.Asset(type, Path.GetFileNameWithoutExtension(path));
				loaded[key] = o;
			}
			return o;
		}

		static string Shipped(string file)
		{
			for (DirectoryInfo d = new DirectoryInfo(System.AppContext.BaseDirectory); d != null; d = d.Parent)
			{
				if (File.Exists(Path.Combine(d.FullName, "Game.sln")))
				{
					string path = Path.Combine(d.FullName, "data", "Resources", file);
					return File.Exists(path) ? path : null;
				}
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation(1);
		}
	}
}
