// A second player outside the game process, speaking the room relay's line protocol (stubs/Server/RoomRelay.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

sealed class RelayClient : IDisposable
{
	readonly TcpClient tcp = new TcpClient("127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("PHOTON_RELAY").Split(':')[1])) { ReceiveTimeout = 5000 };
	readonly StreamReader reader;
	readonly StreamWriter writer;

	public RelayClient()
	{
		reader = new StreamReader(tcp.GetStream());
		writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
		Send("{'op':'hello','name':'B','version':'5.1'}");
		Read("welcome");
	}

	// JSON written with ' for ", and the player's FBID property as "me".
	public void Send(string json) { lock (writer) writer.Write(json.Replace("$me", "{'[\\'i\\',0]':['s','fbB']}").Replace('\'', '"') + "\n"); }

	public JsonObject Read(string op)
	{
		for (JsonObject m; ; )
			if ((string)(m = JsonNode.Parse(reader.ReadLine()).AsObject())["op"] == op) return m;
	}

	// From now on every message goes to the handler, on a reader thread, until the connection closes.
	public void Listen(Action<JsonObject> handler)
	{
		tcp.ReceiveTimeout = 0;
		new Thread(() =>
		{
			try
			{
				for (string line; (line = reader.ReadLine()) != null; ) handler(JsonNode.Parse(line).AsObject());
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}) { IsBackground = true }.Start();
	}

	// Hosts a team room with the lobby properties a game's CreateRoom gives it.
	public void Create(string room, string fbID, int stage, bool isPublic)
	{
		Send(string.Format("{{'op':'create','room':'{0}','max':3,'visible':true,'open':true,'name':'B','me':$me,'lobby':['[\\'s\\',\\'fbID\\']','[\\'s\\',\\'stage\\']','[\\'s\\',\\'public\\']','[\\'s\\',\\'type\\']'],"
			+ "'props':{{'[\\'s\\',\\'fbID\\']':['s','{1}'],'[\\'s\\',\\'stage\\']':['i',{2}],'[\\'s\\',\\'public\\']':['b',{3}],'[\\'s\\',\\'type\\']':['s','teamRoom']}}}}", room, fbID, stage, isPublic ? "true" : "false"));
		Read("joined");
	}

	public void Dispose() { tcp.Dispose(); }
}
