// A second player outside the game process, speaking the room relay's line protocol (stubs/Server/RoomRelay.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
	public void Send(string json) { Line(json.Replace("$me", "{'[\\'i\\',0]':['s','fbB']}").Replace('\'', '"')); }

	void Line(string json) { lock (writer) writer.Write(json + "\n"); }

	// Joins the room of that name as player B.
	public void Join(string room) { Send("{'op':'join','name':'B','me':$me,'room':" + JsonValue.Create(room).ToJsonString().Replace('"', '\'') + "}"); }

	// Joins the team room of that name as player B, with B's team profile.
	public void JoinTeam(string room) { Line(new JsonObject { ["op"] = "join", ["name"] = "B", ["me"] = TeamProfile("fbB"), ["room"] = room }.ToJsonString()); }

	// A player's properties as a game publishes them for a team room (TeamRoomManager.SyncPlayerInfo: Facebook id, levels, school,
	// rounds, companion, buffs, sentences and flags), encoded by the Photon stand-in as a game encodes them.
	static JsonObject TeamProfile(string fbID)
	{
		object[] values = { fbID, 3, 1, 0, 0L, 2, 1, 2, 1, 0, 0, Enumerable.Range(1, 12).Select(i => "B" + i).ToArray(), false, false, false, false };
		ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
		for (int i = 0; i < values.Length; i++) props[i] = values[i];
		return PhotonCodec.EncodeProps(props);
	}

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

	// Hosts a team room as the game's Stage.CreateRoom does: a JSON name, the host's lobby properties and its team profile. Returns the room's name.
	public string Create(string label, string fbID, int stage, bool isPublic)
	{
		string name = new JsonObject { ["roomName"] = label, ["fbID"] = fbID, ["time"] = 0 }.ToJsonString();
		JsonObject props = new JsonObject { ["[\"s\",\"stage\"]"] = new JsonArray("i", stage), ["[\"s\",\"public\"]"] = new JsonArray("b", isPublic) };
		foreach (string key in new[] { "fbID", "type", "name", "customComment", "lv", "schoolLv", "schoolName", "winRound", "totalRound", "winRate", "npcID" })
			props["[\"s\",\"" + key + "\"]"] = new JsonArray("s", key == "fbID" ? fbID : key == "type" ? "teamRoom" : key == "name" ? label : "1");
		JsonArray lobby = new JsonArray();
		foreach (string key in props.Select(p => p.Key).ToArray()) lobby.Add(key);
		JsonObject op = new JsonObject { ["op"] = "create", ["room"] = name, ["max"] = 3, ["visible"] = true, ["open"] = true, ["name"] = label, ["lobby"] = lobby, ["props"] = props, ["me"] = TeamProfile(fbID) };
		Line(op.ToJsonString());
		Read("joined");
		return name;
	}

	public void Dispose() { tcp.Dispose(); }
}
