// Server stand-in: the HTTP loop on 127.0.0.1 with the content (config.xml, version bundle, bundles) and the game API at /php.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class GameServer
{
	/// <summary>
	/// One answered API request, as the tests read it.
	/// </summary>
	public class Entry
	{
		public string cmd;
		public string request;
		public string reply;
	}

	public readonly int port;
	public string contentVersion;
	public readonly GameApi api;
	public readonly List<Entry> log = new List<Entry>();
	public readonly PushRelay pushRelay = new PushRelay();

	private HttpListener _listener;
	private Thread _thread;
	private Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
	private byte[] _versionBundle;

	/// <summary>
	/// The bundle keys by PackType index (StreamingAssets=0, Atlas, Scene, MyFont, Sprite,
	/// AttachBuilding, Npc, Sound, DBF=8). Index 2 (scenes) stays empty.
	/// </summary>
	private static readonly string[][] packKeys = new string[][]
	{
		new string[] { "streamingassets.ab" },
		new string[] { "atlas.ab" },
		new string[0],
		new string[] { "myfont.ab" },
		new string[] { "sprite.ab" },
		new string[] { "attachbuilding.ab" },
		new string[] { "npc_01.ab" },
		new string[] { "sound.ab" },
		new string[] { "dbf.ab" },
	};

	public GameServer(int port)
	{
		this.port = port;
		contentVersion = Environment.GetEnvironmentVariable("GAME_CONTENT_VERSION") ?? "2.004.3";
		api = new GameApi();
	}

	public string baseUrl
	{
		get { return "http://127.0.0.1:" + port; }
	}

	public void Start()
	{
		BuildContent();
		_listener = new HttpListener();
		_listener.Prefixes.Add(baseUrl + "/");
		_listener.Start();
		// The room relay for the Photon stand-in, one a process, on the next port.
		RoomRelay.Start(port + 1);
		_thread = new Thread(Loop);
		_thread.IsBackground = true;
		_thread.Start();
		Console.WriteLine("Server stand-in on " + baseUrl + " (content " + contentVersion + ")");
	}

	public void Stop()
	{
		if (_listener == null)
			return;
		HttpListener l = _listener;
		_listener = null;
		RoomRelay.Stop();
		try
		{
			l.Stop();
			l.Close();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Finds data/ by walking up from the current directory, then from the assembly's, to the
	/// folder holding Game.sln.
	/// </summary>
	public static string FindDataDir()
	{
		string[] starts = { Directory.GetCurrentDirectory(), Path.GetDirectoryName(typeof(GameServer).Assembly.Location) };
		foreach (string start in starts)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
			{
				if (File.Exists(Path.Combine(d.FullName, "Game.sln")))
					return Path.Combine(d.FullName, "data");
			}
		}
		throw new DirectoryNotFoundException("data/ not found: no Game.sln above " + starts[0]);
	}

	/// <summary>
	/// Builds the data-table bundle from data/*.json (one entry per table, named as the file
	/// without its extension), one prefab bundle per key above, and the version bundle listing
	/// each key with the MD5 of its bytes.
	/// </summary>
	void BuildContent()
	{
		Dictionary<string, byte[]> tables = new Dictionary<string, byte[]>();
		foreach (string f in Directory.GetFiles(FindDataDir(), "*.json"))
			tables[Path.GetFileNameWithoutExtension(f)] = File.ReadAllBytes(f);
		api.LoadTables(tables);

		_files.Clear();
		StringBuilder version = new StringBuilder("{");
		for (int i = 0; i < packKeys.Length; i++)
		{
			StringBuilder list = new StringBuilder("{");
			foreach (string key in packKeys[i])
			{
				Dictionary<string, byte[]> entries = tables;
				if (i != 8)
				{
					entries = new Dictionary<string, byte[]>();
					entries[Path.ChangeExtension(key, "prefab")] = new byte[0];
				}
				_files[key] = Zip(entries);
				if (list.Length > 1)
					list.Append(",");
				list.Append("\"" + key + "\":\"" + Convert.ToHexString(MD5.HashData(_files[key])).ToLowerInvariant() + "\"");
			}
			list.Append("}");
			if (i > 0)
				version.Append(",");
			version.Append("\"" + i + "\":\"" + list.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
		}
		version.Append("}");
		Dictionary<string, byte[]> v = new Dictionary<string, byte[]>();
		v["version"] = Encoding.UTF8.GetBytes(version.ToString());
		_versionBundle = Zip(v);
	}

	static byte[] Zip(Dictionary<string, byte[]> entries)
	{
		using (MemoryStream ms = new MemoryStream())
		{
			using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			{
				foreach (KeyValuePair<string, byte[]> e in entries)
				{
					ZipArchiveEntry entry = zip.CreateEntry(e.Key);
					entry.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
					using (Stream s = entry.Open())
						s.Write(e.Value, 0, e.Value.Length);
				}
			}
			return ms.ToArray();
		}
	}

	string ConfigXml()
	{
		return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<data>\n"
			+ "\t<Android><version>" + contentVersion + "</version></Android>\n"
			+ "\t<iOS><version>" + contentVersion + "</version></iOS>\n"
			+ "\t<connect><user>\n"
			+ "\t\t<php>" + baseUrl + "/php</php>\n"
			+ "\t\t<url>" + baseUrl + "/content</url>\n"
			+ "\t\t<versionUrl>" + baseUrl + "/{0}/version</versionUrl>\n"
			+ "\t</user></connect>\n</data>\n";
	}

	void Loop()
	{
		while (true)
		{
			HttpListener l = _listener;
			if (l == null)
				return;
			HttpListenerContext ctx;
			try
			{
				ctx = l.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
		}
	}

	void Handle(HttpListenerContext ctx)
	{
		try
		{
			string path = ctx.Request.Url.AbsolutePath;
			if (path == "/config.xml")
			{
				byte[] body = Encoding.UTF8.GetBytes(ConfigXml());
				byte[] bom = Encoding.UTF8.GetPreamble();
				byte[] all = new byte[bom.Length + body.Length];
				bom.CopyTo(all, 0);
				body.CopyTo(all, bom.Length);
				Reply(ctx, 200, "text/xml", all);
			}
			else if (path.EndsWith("/version") && path.Split('/').Length == 3)
			{
				Reply(ctx, 200, "application/octet-stream", _versionBundle);
			}
			else if (path.StartsWith("/content/") && _files.ContainsKey(path.Substring(9)))
			{
				Reply(ctx, 200, "application/octet-stream", _files[path.Substring(9)]);
			}
			else if (path == "/php" && ctx.Request.HttpMethod == "POST")
			{
				string request = ReadBody(ctx);
				string cmd;
				string reply = api.Handle(request, out cmd);
				lock (log)
					log.Add(new Entry { cmd = cmd, request = request, reply = reply });
				Reply(ctx, 200, "application/json", Encoding.UTF8.GetBytes(reply));
			}
			else if (path.StartsWith("/parse/"))
			{
				pushRelay.Handle(ctx);
			}
			else
			{
				Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found: " + path));
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("Server stand-in: " + e);
			try
			{
				Reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
			}
			catch (Exception)
			{
			}
		}
	}

	internal static string ReadBody(HttpListenerContext ctx)
	{
		using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
			return r.ReadToEnd();
	}

	internal static void Reply(HttpListenerContext ctx, int status, string type, byte[] body)
	{
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = type;
		ctx.Response.ContentLength64 = body.Length;
		ctx.Response.OutputStream.Write(body, 0, body.Length);
		ctx.Response.OutputStream.Close();
	}
}
