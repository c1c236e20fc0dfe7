// The stand-in engine's host API and frame loop (object lifecycle, messages, destroys, scene loading).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		/// <summary>The server stand-in's port: setting GAME_SERVER_PORT, else 8600.</summary>
		internal static int GameServerPort()
		{
			int port;
			return int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out port) ? port : 8600;
		}

		/// <summary>Seconds the clock advances each frame.</summary>
		public const float frameStep = 0.05f;

		/// <summary>Set by Application.Quit; the host ends its frame loop.</summary>
		public static bool quit;

		/// <summary>Sees every line that Debug.Log* prints.</summary>
		public static Action<string> onLog;

		static string _dataPath;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly ConcurrentQueue<Action> posts = new ConcurrentQueue<Action>();
		static readonly List<WWW> requests = new List<WWW>();
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<Component> pendingCreated = new List<Component>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
		static int building;
		static bool inFrame, loading, pendingSet;
		static int pendingLevel;
		static AsyncOperation pendingOp;
		internal static int loadedLevel = -1;
		internal static string loadedLevelName = "";
		internal static bool tapPending, tapNow;

		/// <summary>Application.persistentDataPath: GAME_DATA_PATH, else ./playerdata (full path).</summary>
		public static string dataPath
		{
			get
			{
				if (_dataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					_dataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? "playerdata" : env);
				}
				return _dataPath;
			}
			set { _dataPath = value == null ? null : Path.GetFullPath(value); }
		}

		public static void RegisterScene(int index, string name, Action build)
		{
			scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		public static void LoadFirstScene()
		{
			Application.LoadLevel(0);
		}

		public static void Frame()
		{
			if (inFrame)
			{
				return;
			}
			inFrame = true;
			try
			{
				for (int n = posts.Count; n > 0 && posts.TryDequeue(out Action a); n--)
				{
					try
					{
						a();
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}
				WaitRequests();
				Time.Advance();
				tapNow = tapPending;
				tapPending = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.isOn && !mb.started && !mb.destroyed)
					{
						mb.started = true;
						CallMethod(mb, "Start", new object[0], true);
					}
				}
				// Each Frame call runs FixedUpdate exactly once, whereas Unity runs it zero or
				// more times per rendered frame, depending on how much time has passed against the
				// fixed timestep.
				Each("FixedUpdate");
				Resume(Wait.Fixed);
				Each("Update");
				RunInvokes();
				Resume(Wait.Frame);
				Each("LateUpdate");
				Resume(Wait.EndOfFrame);
				ProcessDestroys();
			}
			finally
			{
				inFrame = false;
			}
			ProcessLoad();
			tapNow = false;
		}

		public static bool RunUntil(Func<bool> cond, int maxFrames = 20000)
		{
			for (int i = 0; i < maxFrames && !quit; i++)
			{
				if (cond())
				{
					return true;
				}
				Frame();
			}
			return cond();
		}

		public static void Post(Action a)
		{
			posts.Enqueue(a);
		}

		public static void SendToAll(string message, params object[] args)
		{
			object[] a = args ?? new object[] { null };
			foreach (GameObject go in objects.ToArray())
			{
				Send(go, message, a);
			}
		}

		public static void Tap()
		{
			tapPending = true;
		}

		/// <summary>Sends OnClick to the first active object of that name; false when there is none.</summary>
		public static bool Click(string name)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && go.name == name && go.activeInHierarchy)
				{
					go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
					return true;
				}
			}
			return false;
		}

		public static void ApplicationFocus(bool focus)
		{
			SendToAll("OnApplicationFocus", focus);
		}

		public static void Reset()
		{
			inFrame = loading = pendingSet = false;
			building = 0;
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && (object)go.transform.parentT == null)
				{
					try
					{
						DestroyNow(go);
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}
			}
			objects.Clear();
			behaviours.Clear();
			routines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			pendingCreated.Clear();
			posts.Clear();
			lock (requests)
			{
				requests.Clear();
			}
			scenes.Clear();
			pendingOp = null;
			loadedLevel = -1;
			loadedLevelName = "";
			Time.Reset();
			tapPending = tapNow = false;
			quit = false;
			Random.Reset();
			Resources.Reset();
			PlayerPrefs.Forget();
			FB.Reset();
		}

		static void Each(string message)
		{
			object[] none = new object[0];
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.isOn && mb.started && !mb.destroyed)
				{
					CallMethod(mb, message, none, false);
				}
			}
		}

		internal static void Created(Component c)
		{
			if (building > 0)
			{
				pendingCreated.Add(c);
				return;
			}
			Prefabs.Fill(c);
			if (c is MonoBehaviour)
			{
				Activate((MonoBehaviour)c);
			}
		}

		/// <summary>Brings the behaviours of go and its subtree in line with their active state (Awake, OnEnable, OnDisable).</summary>
		internal static void Refresh(GameObject go)
		{
			if (building > 0 || go == null)
			{
				return;
			}
			foreach (GameObject g in go.Subtree())
			{
				foreach (Component c in g.components.ToArray())
				{
					if (c is MonoBehaviour)
					{
						Activate((MonoBehaviour)c);
					}
				}
			}
		}

		internal static void Activate(MonoBehaviour mb)
		{
			if (building > 0 || mb.destroyed)
			{
				return;
			}
			bool active = mb.go.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				CallMethod(mb, "Awake", new object[0], false);
				active = mb.go.activeInHierarchy && !mb.destroyed;
			}
			bool on = active && mb.enabledFlag;
			if (on && !mb.isOn)
			{
				mb.isOn = true;
				CallMethod(mb, "OnEnable", new object[0], false);
			}
			else if (!on && mb.isOn)
			{
				mb.isOn = false;
				CallMethod(mb, "OnDisable", new object[0], false);
			}
			if (!active && mb.routines.Count > 0)
			{
				StopRoutines(mb);
			}
		}

		/// <summary>SendMessage to every behaviour of an active object; true when one has the method.</summary>
		internal static bool Send(GameObject go, string name, object[] args)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				MethodInfo m = (object)mb != null && !mb.destroyed ? FindMethod(mb.GetType(), name, args.Length) : null;
				if (m != null)
				{
					any = true;
					Invoke(mb, m, args, true);
				}
			}
			return any;
		}

		/// <summary>Calls a method by name (private and inherited included); an exception is logged, not thrown.</summary>
		internal static object CallMethod(MonoBehaviour mb, string name, object[] args, bool runRoutine)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			return m == null ? null : Invoke(mb, m, args, runRoutine);
		}

		// m takes either all of args or none (FindMethod's two passes).
		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args, bool runRoutine)
		{
			try
			{
				object r = m.Invoke(mb, args.Length > 0 && m.GetParameters().Length > 0 ? (object[])args.Clone() : null);
				if (runRoutine && r is IEnumerator)
				{
					StartRoutine(mb, (IEnumerator)r);
				}
				return r;
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			return null;
		}

		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			if (methodCache.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (int pass = 0; pass < 2 && found == null; pass++)
			{
				int want = pass == 0 ? argc : 0;
				if (pass == 1 && argc == 0)
				{
					break;
				}
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						if (m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length == want)
						{
							found = m;
							break;
						}
					}
				}
			}
			methodCache[key] = found;
			return found;
		}

		internal static void QueueDestroy(Object o, float t)
		{
			destroyQueue.Add(new KeyValuePair<Object, double>(o, Time.timeD + t));
		}

		static void ProcessDestroys()
		{
			while (true)
			{
				List<Object> due = new List<Object>();
				destroyQueue.RemoveAll(p =>
				{
					if (p.Value <= Time.timeD + 1e-6 || p.Key.destroyed)
					{
						due.Add(p.Key);
						return true;
					}
					return false;
				});
				if (due.Count == 0)
				{
					break;
				}
				foreach (Object o in due)
				{
					DestroyNow(o);
				}
			}
			Compact();
		}

		static void Compact()
		{
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed)
			{
				return;
			}
			GameObject go = o as GameObject;
			if ((object)go == null)
			{
				Component c = o as Component;
				if (c is Transform)
				{
					Debug.LogError("Destroying the Transform of " + c.name + " is not allowed");
					return;
				}
				if (c is MonoBehaviour)
				{
					Ending((MonoBehaviour)c, true);
					Ending((MonoBehaviour)c, false);
				}
				o.destroyed = true;
				c?.go.components.Remove(c);
				return;
			}
			List<GameObject> all = go.Subtree();
			for (int pass = 0; pass < 2; pass++)
			{
				foreach (GameObject g in all)
				{
					foreach (Component c in g.components.ToArray())
					{
						if (c is MonoBehaviour)
						{
							Ending((MonoBehaviour)c, pass == 0);
						}
					}
				}
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components)
				{
					c.destroyed = true;
				}
				g.destroyed = true;
			}
			if ((object)go.transform.parentT != null)
			{
				go.transform.parentT.children.Remove(go.transform);
			}
		}

		static void Ending(MonoBehaviour mb, bool disable)
		{
			if (disable)
			{
				if (mb.isOn)
				{
					mb.isOn = false;
					CallMethod(mb, "OnDisable", new object[0], false);
				}
				return;
			}
			if (mb.awoken && !mb.destroyed)
			{
				CallMethod(mb, "OnDestroy", new object[0], false);
			}
			StopRoutines(mb);
			invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
			mb.destroyed = true;
		}

		internal static int SceneIndex(string name)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, Action>> s in scenes)
			{
				if (s.Value.Key == name)
				{
					return s.Key;
				}
			}
			return -1;
		}

		internal static void RequestLoad(int index, AsyncOperation op)
		{
			pendingSet = true;
			pendingLevel = index;
			pendingOp = op;
			if (op == null && !inFrame && building == 0)
			{
				ProcessLoad();
			}
		}

		static void ProcessLoad()
		{
			if (loading)
			{
				return;
			}
			loading = true;
			try
			{
				while (pendingSet)
				{
					pendingSet = false;
					AsyncOperation op = pendingOp;
					pendingOp = null;
					LoadScene(pendingLevel, op);
				}
			}
			finally
			{
				loading = false;
			}
		}

		static void LoadScene(int index, AsyncOperation op)
		{
			KeyValuePair<string, Action> s;
			if (!scenes.TryGetValue(index, out s))
			{
				Debug.LogError("Level " + index + " is not in the host's scene table");
				if (op != null)
				{
					op.done = true;
				}
				return;
			}
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && (object)go.transform.parentT == null && !go.asset && !go.kept)
				{
					DestroyNow(go);
				}
			}
			destroyQueue.RemoveAll(p => p.Key.destroyed);
			Compact();
			loadedLevel = index;
			loadedLevelName = s.Key;
			building++;
			try
			{
				s.Value();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			finally
			{
				building--;
			}
			Component[] made = pendingCreated.ToArray();
			pendingCreated.Clear();
			foreach (Component c in made)
			{
				if (!c.destroyed)
				{
					Prefabs.Fill(c);
				}
			}
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && (object)go.transform.parentT == null)
				{
					Refresh(go);
				}
			}
			if (op != null)
			{
				op.done = true;
			}
		}

		internal static void AddRequest(WWW w)
		{
			lock (requests)
			{
				requests.Add(w);
			}
		}

		internal static void DropRequest(WWW w)
		{
			lock (requests)
			{
				requests.Remove(w);
			}
		}

		/// <summary>
		/// Each frame blocks until every pending WWW task finishes or its deadline passes, and only
		/// then marks it done. In Unity a WWW download runs in the background across frames and
		/// never stalls the frame loop.
		/// </summary>
		static void WaitRequests()
		{
			WWW[] list;
			lock (requests)
			{
				list = requests.ToArray();
			}
			foreach (WWW w in list)
			{
				TimeSpan left = w.deadline - DateTime.UtcNow;
				if (left > TimeSpan.Zero)
				{
					w.task.Wait(left);
				}
			}
			lock (requests)
			{
				foreach (WWW w in list)
				{
					if (w.task.IsCompleted)
					{
						w.done = true;
						requests.Remove(w);
					}
				}
			}
		}
	}
}
