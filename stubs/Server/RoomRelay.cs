// Stands in for the Photon cloud (PUN's master and game servers): a TCP room relay on 127.0.0.1 for the Photon stand-in in stubs/Engine/Photon.
//
// Protocol: one JSON object per line, field "op" names the message. Property tables ("props", "me", "match") are JSON objects whose
// keys and values the client encodes with their types (the relay only stores, merges and compares them; a null value removes a key).
// Client -> relay: hello{name,version} | name{name} | create{room,max,visible,open,props,lobby[keys],name,me} | join{room,name,me}
//   | random{match,max,name,me} | leave | kick{actor} | setroom{props?,visible?,max?} | setplayer{actor,props}
//   | rpc{view,method,to:"others"|"master"|actor,args}
// Relay -> client: welcome | rooms{list[{name,visible,open,max,count,props(lobby keys only)}]} (to every client outside a room, on each change)
//   | joined{created,room{name,visible,open,max,props},actor,master,players[{id,name,props}]} | createfailed{code,msg} | joinfailed{code,msg}
//   | randomfailed{code,msg} | left{kicked} (after the lobby's rooms) | enter{player} | exit{actor,master} | roomprops{props,visible,open,max} | playerprops{actor,props}
//   | playername{actor,name} | rpc{view,method,sender,args}
// Actor numbers count from 1 in each room; the master client is the lowest actor number, so it switches when the master leaves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class RoomRelay
{
	private class Client
	{
		public TcpClient tcp;
		public StreamWriter writer;
		public bool greeted;
		public string name = string.Empty;
		public Room room;
		public int actor;
		public JsonObject props = new JsonObject();

		public void Send(JsonObject message)
		{
			try
			{
				writer.Write(message.ToJsonString());
				writer.Write('\n');
				writer.Flush();
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}

	private class Room
	{
		public string name;
		public bool visible;
		public bool open;
		public int max;
		public JsonObject props = new JsonObject();
		public List<string> lobbyKeys = new List<string>();
		public List<Client> players = new List<Client>();
		public int nextActor = 1;
		// The lowest actor number: players join in rising actor order, so it is the first one's.
		public int master
		{
			get { return players[0].actor; }
		}

		public bool Full
		{
			get { return max > 0 && players.Count >= max; }
		}
	}

	private static readonly object _lock = new object();
	private static readonly List<Client> _clients = new List<Client>();
	private static readonly List<Room> _rooms = new List<Room>();
	private static TcpListener _listener;

	public static void Start(int port)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		lock (_lock)
		{
			if (_listener != null) throw new InvalidOperationException("RoomRelay already runs on port " + ((IPEndPoint)_listener.LocalEndpoint).Port);
			listener.Start();
			_listener = listener;
		}
		Thread thread = new Thread(() => Accept(listener));
		thread.IsBackground = true;
		thread.Name = "RoomRelay accept";
		thread.Start();
	}

	public static void Stop()
	{
		lock (_lock)
		{
			if (_listener == null) return;
			_listener.Stop();
			_listener = null;
			foreach (Client client in _clients)
			{
				client.tcp.Dispose();
			}
			_clients.Clear();
			_rooms.Clear();
		}
	}

	private static void Accept(TcpListener listener)
	{
		while (true)
		{
			TcpClient tcp;
			try
			{
				tcp = listener.AcceptTcpClient();
			}
			catch (SocketException)
			{
				return;
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			Client client = new Client();
			client.tcp = tcp;
			client.writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
			lock (_lock)
			{
				if (_listener != listener)
				{
					tcp.Dispose();
					return;
				}
				_clients.Add(client);
			}
			Thread thread = new Thread(() => Serve(client));
			thread.IsBackground = true;
			thread.Name = "RoomRelay client";
			thread.Start();
		}
	}

	private static void Serve(Client client)
	{
		try
		{
			StreamReader reader = new StreamReader(client.tcp.GetStream(), new UTF8Encoding(false));
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				lock (_lock)
				{
					if (!_clients.Contains(client)) break;
					try
					{
						Handle(client, JsonNode.Parse(line).AsObject());
					}
					catch (Exception e)
					{
						Console.Error.WriteLine("RoomRelay: bad message " + line + ": " + e.Message);
					}
				}
			}
		}
		catch (IOException)
		{
		}
		catch (ObjectDisposedException)
		{
		}
		lock (_lock)
		{
			if (_clients.Remove(client))
			{
				if (client.room != null) RemovePlayer(client);
				client.tcp.Dispose();
			}
		}
	}

	private static void Handle(Client client, JsonObject msg)
	{
		string op = (string)msg["op"];
		if (op == "hello")
		{
			client.greeted = true;
			client.name = (string)msg["name"] ?? string.Empty;
			client.Send(Message("welcome"));
			client.Send(RoomList());
			return;
		}
		if (op == "name")
		{
			client.name = (string)msg["name"] ?? string.Empty;
			if (client.room != null)
			{
				JsonObject renamed = Message("playername");
				renamed["actor"] = client.actor;
				renamed["name"] = client.name;
				SendToRoom(client.room, renamed, client);
			}
			return;
		}
		if (op == "create" || op == "join" || op == "random")
		{
			if (client.room != null) return;
			client.name = (string)msg["name"] ?? client.name;
			client.props = Clone(msg["me"]);
			if (op == "create") Create(client, msg);
			else if (op == "join") Join(client, msg);
			else JoinRandom(client, msg);
			return;
		}
		Room room = client.room;
		if (room == null) return;
		switch (op)
		{
			case "leave":
				RemovePlayer(client);
				JsonObject left = Message("left");
				left["kicked"] = false;
				client.Send(left);
				break;
			case "kick":
				Client target = room.players.Find(p => p.actor == (int)msg["actor"]);
				if (room.master != client.actor || target == null || target == client) return;
				RemovePlayer(target);
				JsonObject kicked = Message("left");
				kicked["kicked"] = true;
				target.Send(kicked);
				break;
			// Only the properties, the visible flag and the player limit change here, so the
			// room's open flag keeps the value it got at creation. Photon also lets a room be
			// closed or reopened after it is created.
			case "setroom":
				if (msg["props"] != null) Merge(room.props, msg["props"].AsObject());
				if (msg["visible"] != null) room.visible = (bool)msg["visible"];
				if (msg["max"] != null) room.max = (int)msg["max"];
				JsonObject changed = RoomState(room, false);
				changed["op"] = "roomprops";
				changed["props"] = Clone(msg["props"]);
				SendToRoom(room, changed, client);
				SendLobby();
				break;
			case "setplayer":
				Client owner = room.players.Find(p => p.actor == (int)msg["actor"]);
				if (owner == null) return;
				Merge(owner.props, msg["props"].AsObject());
				JsonObject props = Message("playerprops");
				props["actor"] = owner.actor;
				props["props"] = Clone(msg["props"]);
				SendToRoom(room, props, client);
				break;
			case "rpc":
				JsonObject rpc = Message("rpc");
				rpc["view"] = (int)msg["view"];
				rpc["method"] = (string)msg["method"];
				rpc["sender"] = client.actor;
				rpc["args"] = msg["args"].DeepClone();
				JsonNode to = msg["to"];
				string toText = to.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)to : null;
				foreach (Client player in room.players)
				{
					// An RPC goes only to players in the room at that moment, and nothing is kept
					// for players who join later. Photon's buffered targets replay RPCs to players
					// who join afterwards.
					bool chosen = toText == "others" ? player != client : toText == "master" ? player.actor == room.master : player.actor == (int)to;
					if (chosen) player.Send(rpc);
				}
				break;
		}
	}

	private static void Create(Client client, JsonObject msg)
	{
		string name = (string)msg["room"];
		if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
		if (_rooms.Exists(r => r.name == name))
		{
			client.Send(Failure("createfailed", 32766, "A game with the specified id already exist."));
			return;
		}
		Room room = new Room();
		room.name = name;
		room.visible = (bool)msg["visible"];
		room.open = (bool)msg["open"];
		room.max = (int)msg["max"];
		Merge(room.props, msg["props"].AsObject());
		foreach (JsonNode key in msg["lobby"].AsArray())
		{
			room.lobbyKeys.Add((string)key);
		}
		_rooms.Add(room);
		AddPlayer(client, room, true);
	}

	private static void Join(Client client, JsonObject msg)
	{
		Room room = _rooms.Find(r => r.name == (string)msg["room"]);
		if (room == null) client.Send(Failure("joinfailed", 32758, "Game does not exist"));
		else if (!room.open) client.Send(Failure("joinfailed", 32764, "Game closed"));
		else if (room.Full) client.Send(Failure("joinfailed", 32765, "Game full"));
		else AddPlayer(client, room, false);
	}

	// Only properties the room lists for the lobby take part in matchmaking, as in Photon.
	private static void JoinRandom(Client client, JsonObject msg)
	{
		JsonObject match = msg["match"].AsObject();
		int max = (int)msg["max"];
		Room room = _rooms.Find(r =>
		{
			if (!r.visible || !r.open || r.Full || (max > 0 && r.max != max)) return false;
			foreach (KeyValuePair<string, JsonNode> pair in match)
			{
				if (!r.lobbyKeys.Contains(pair.Key) || !JsonNode.DeepEquals(r.props[pair.Key], pair.Value)) return false;
			}
			return true;
		});
		if (room == null) client.Send(Failure("randomfailed", 32760, "No match found"));
		else AddPlayer(client, room, false);
	}

	private static void AddPlayer(Client client, Room room, bool created)
	{
		client.room = room;
		client.actor = room.nextActor++;
		SendToRoom(room, Entered(client), null);
		room.players.Add(client);
		JsonObject joined = Message("joined");
		joined["created"] = created;
		joined["room"] = RoomState(room, false);
		joined["actor"] = client.actor;
		joined["master"] = room.master;
		JsonArray players = new JsonArray();
		foreach (Client player in room.players)
		{
			players.Add(PlayerInfo(player));
		}
		joined["players"] = players;
		client.Send(joined);
		SendLobby();
	}

	private static void RemovePlayer(Client client)
	{
		Room room = client.room;
		room.players.Remove(client);
		client.room = null;
		int actor = client.actor;
		client.actor = 0;
		if (room.players.Count == 0)
		{
			_rooms.Remove(room);
		}
		else
		{
			JsonObject exit = Message("exit");
			exit["actor"] = actor;
			exit["master"] = room.master;
			SendToRoom(room, exit, null);
		}
		SendLobby();
	}

	private static JsonObject Entered(Client client)
	{
		JsonObject enter = Message("enter");
		enter["player"] = PlayerInfo(client);
		return enter;
	}

	private static JsonObject PlayerInfo(Client client)
	{
		JsonObject info = new JsonObject();
		info["id"] = client.actor;
		info["name"] = client.name;
		info["props"] = client.props.DeepClone();
		return info;
	}

	private static JsonObject RoomState(Room room, bool lobbyOnly)
	{
		JsonObject state = new JsonObject();
		state["name"] = room.name;
		state["visible"] = room.visible;
		state["open"] = room.open;
		state["max"] = room.max;
		state["count"] = room.players.Count;
		JsonObject props = new JsonObject();
		foreach (KeyValuePair<string, JsonNode> pair in room.props)
		{
			if (!lobbyOnly || room.lobbyKeys.Contains(pair.Key)) props[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
		}
		state["props"] = props;
		return state;
	}

	private static JsonObject RoomList()
	{
		JsonArray list = new JsonArray();
		foreach (Room room in _rooms)
		{
			if (room.visible) list.Add(RoomState(room, true));
		}
		JsonObject rooms = Message("rooms");
		rooms["list"] = list;
		return rooms;
	}

	// Every client outside a room is in the lobby and gets the new list.
	private static void SendLobby()
	{
		JsonObject list = null;
		foreach (Client client in _clients)
		{
			if (!client.greeted || client.room != null) continue;
			if (list == null) list = RoomList();
			client.Send(list);
		}
	}

	private static void SendToRoom(Room room, JsonObject message, Client except)
	{
		foreach (Client player in room.players)
		{
			if (player != except) player.Send(message);
		}
	}

	private static void Merge(JsonObject target, JsonObject changes)
	{
		foreach (KeyValuePair<string, JsonNode> pair in changes)
		{
			if (pair.Value == null) target.Remove(pair.Key);
			else target[pair.Key] = pair.Value.DeepClone();
		}
	}

	private static JsonObject Clone(JsonNode node)
	{
		return node == null ? new JsonObject() : node.DeepClone().AsObject();
	}

	private static JsonObject Failure(string op, int code, string text)
	{
		JsonObject failure = Message(op);
		failure["code"] = code;
		failure["msg"] = text;
		return failure;
	}

	private static JsonObject Message(string op)
	{
		JsonObject message = new JsonObject();
		message["op"] = op;
		return message;
	}
}
