// Stands in for PUN's NetworkingPeer: the client side of the stand-in room relay (lobby, rooms, properties, RPCs) and the PUN callbacks it raises.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using UnityEngine;

public class NetworkingPeer : PhotonPeer
{
	public Dictionary<int, PhotonView> photonViewList = new Dictionary<int, PhotonView>();

	internal global::PeerState state = global::PeerState.PeerCreated;
	internal readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
	internal Room room;
	internal RoomInfo[] rooms = new RoomInfo[0];
	private string _gameVersion;
	private int _lastViewSub;

	// The relay address: setting PHOTON_RELAY (host:port), else 127.0.0.1:<GAME_SERVER_PORT + 1>.
	internal static string RelayAddress()
	{
		string address = Environment.GetEnvironmentVariable("PHOTON_RELAY");
		if (!string.IsNullOrEmpty(address)) return address;
		return "127.0.0.1:" + (Engine.GameServerPort() + 1);
	}

	internal bool ConnectToRelay(string gameVersion)
	{
		if (state != global::PeerState.PeerCreated) return false;
		_gameVersion = gameVersion;
		state = global::PeerState.ConnectingToMasterserver;
		if (!Connect(RelayAddress()))
		{
			state = global::PeerState.PeerCreated;
			Debug.LogWarning("Photon stand-in: no room relay answers at " + ServerAddress);
			Engine.Post(() => Engine.SendToAll("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect));
			return true;
		}
		JsonObject hello = Op("hello");
		hello["name"] = localPlayer.name;
		hello["version"] = _gameVersion;
		SendAndAwait(hello, "rooms");
		return true;
	}

	internal void Disconnect()
	{
		if (state == global::PeerState.PeerCreated) return;
		Close();
		LeaveRoomLocally();
		state = global::PeerState.PeerCreated;
		Engine.Post(() => Engine.SendToAll("OnDisconnectedFromPhoton"));
	}

	internal bool CreateRoom(string roomName, RoomOptions options)
	{
		if (state != global::PeerState.JoinedLobby) return false;
		options = options ?? new RoomOptions();
		JsonArray lobbyKeys = new JsonArray();
		if (options.customRoomPropertiesForLobby != null)
		{
			foreach (string key in options.customRoomPropertiesForLobby)
			{
				lobbyKeys.Add(JsonValue.Create(PhotonCodec.KeyText(key)));
			}
		}
		JsonObject op = Op("create");
		op["room"] = roomName;
		op["max"] = (int)options.maxPlayers;
		op["visible"] = options.isVisible;
		op["open"] = options.isOpen;
		op["props"] = PhotonCodec.EncodeProps(options.customRoomProperties);
		op["lobby"] = lobbyKeys;
		return SendJoin(op);
	}

	internal bool JoinRoom(string roomName)
	{
		if (state != global::PeerState.JoinedLobby) return false;
		JsonObject op = Op("join");
		op["room"] = roomName;
		return SendJoin(op);
	}

	internal bool JoinRandomRoom(Hashtable expected, byte expectedMaxPlayers)
	{
		if (state != global::PeerState.JoinedLobby) return false;
		JsonObject op = Op("random");
		op["match"] = PhotonCodec.EncodeProps(expected);
		op["max"] = (int)expectedMaxPlayers;
		return SendJoin(op);
	}

	internal bool LeaveRoom()
	{
		if (state != global::PeerState.Joined) return false;
		state = global::PeerState.Leaving;
		SendAndAwait(Op("leave"), "left");
		return true;
	}

	internal bool CloseConnection(PhotonPlayer player)
	{
		if (!PhotonNetwork.isMasterClient || player == null || player.isLocal) return false;
		JsonObject op = Op("kick");
		op["actor"] = player.ID;
		SendAndAwait(op, "exit");
		return true;
	}

	// View ids are <actor number> * 1000 + n, so ids allocated by different players never collide.
	internal int AllocateViewID()
	{
		int owner = Math.Max(localPlayer.ID, 0);
		for (int tries = 0; tries < 999; tries++)
		{
			_lastViewSub = _lastViewSub % 999 + 1;
			int id = owner * 1000 + _lastViewSub;
			if (!photonViewList.ContainsKey(id)) return id;
		}
		throw new InvalidOperationException("Photon stand-in: no free view id left for actor " + owner);
	}

	internal void SendPlayerName(string name)
	{
		if (PeerState != PeerStateValue.Connected) return;
		JsonObject op = Op("name");
		op["name"] = name;
		Send(op);
	}

	internal void SetPlayerProperties(PhotonPlayer player, Hashtable props)
	{
		if (props == null) return;
		Hashtable changed = new Hashtable(props);
		PhotonCodec.Merge(player.customProperties, changed);
		if (state == global::PeerState.Joined && player.ID > 0)
		{
			JsonObject op = Op("setplayer");
			op["actor"] = player.ID;
			op["props"] = PhotonCodec.EncodeProps(changed);
			Send(op);
		}
		Engine.SendToAll("OnPhotonPlayerPropertiesChanged", (object)new object[] { player, changed });
	}

	/// <summary>
	/// Neither this method nor a "roomprops" message raises OnPhotonCustomRoomPropertiesChanged
	/// here, although PUN sends that callback to scripts when room properties change.
	/// </summary>
	internal void SetRoomProperties(Room target, Hashtable props)
	{
		if (props == null) return;
		PhotonCodec.Merge(target.customProperties, props);
		if (target != room || state != global::PeerState.Joined) return;
		JsonObject op = Op("setroom");
		op["props"] = PhotonCodec.EncodeProps(props);
		Send(op);
	}

	internal void SendRoomSettings(Room target)
	{
		if (target != room || state != global::PeerState.Joined) return;
		JsonObject op = Op("setroom");
		op["visible"] = target.visible;
		op["max"] = (int)target.maxPlayers;
		Send(op);
	}

	// All and a MasterClient that is this client run the method here at once; the relay takes the call to the others.
	internal void SendRpc(PhotonView view, string method, PhotonTargets target, PhotonPlayer player, object[] args)
	{
		if (state != global::PeerState.Joined)
		{
			Debug.LogWarning("PhotonView.RPC(\"" + method + "\") is only sent inside a room.");
			return;
		}
		args = args ?? new object[0];
		bool runHere;
		JsonNode to;
		if (player != null)
		{
			runHere = player.ID == localPlayer.ID;
			to = runHere ? null : JsonValue.Create(player.ID);
		}
		else if (target == PhotonTargets.MasterClient)
		{
			runHere = PhotonNetwork.isMasterClient;
			to = runHere ? null : JsonValue.Create("master");
		}
		else
		{
			runHere = target == PhotonTargets.All;
			to = JsonValue.Create("others");
		}
		if (to != null)
		{
			JsonArray encoded = new JsonArray();
			foreach (object arg in args)
			{
				encoded.Add(PhotonCodec.Encode(arg));
			}
			JsonObject op = Op("rpc");
			op["view"] = view.viewID;
			op["method"] = method;
			op["to"] = to;
			op["args"] = encoded;
			Send(op);
		}
		if (runHere)
		{
			ExecuteRpc(view.viewID, method, args);
		}
	}

	protected override void OnConnectionLost()
	{
		LeaveRoomLocally();
		state = global::PeerState.PeerCreated;
		// Every lost connection is reported as DisconnectByServer here, whereas PUN passes the
		// cause it detected, such as TimeoutDisconnect or Exception.
		Engine.SendToAll("OnConnectionFail", DisconnectCause.DisconnectByServer);
		Engine.SendToAll("OnDisconnectedFromPhoton");
	}

	protected override void OnMessage(JsonObject msg)
	{
		string op = (string)msg["op"];
		switch (op)
		{
			case "welcome":
				// The relay puts every client outside a room in its one lobby.
				state = global::PeerState.JoinedLobby;
				Engine.SendToAll("OnConnectedToPhoton");
				Engine.SendToAll("OnJoinedLobby");
				break;
			case "rooms":
				ReadRoomList(msg["list"].AsArray());
				if (state == global::PeerState.JoinedLobby) Engine.SendToAll("OnReceivedRoomListUpdate");
				break;
			case "joined":
				EnterRoom(msg);
				if ((bool)msg["created"]) Engine.SendToAll("OnCreatedRoom");
				Engine.SendToAll("OnJoinedRoom");
				break;
			case "createfailed":
				state = global::PeerState.JoinedLobby;
				Debug.LogWarning("CreateRoom failed: " + (string)msg["msg"]);
				Engine.SendToAll("OnPhotonCreateRoomFailed", (object)new object[] { (short)(int)msg["code"], (string)msg["msg"] });
				break;
			case "joinfailed":
			case "randomfailed":
				state = global::PeerState.JoinedLobby;
				Engine.SendToAll(op == "joinfailed" ? "OnPhotonJoinRoomFailed" : "OnPhotonRandomJoinFailed", (object)new object[] { (short)(int)msg["code"], (string)msg["msg"] });
				break;
			case "left":
				LeaveRoomLocally();
				state = global::PeerState.JoinedLobby;
				Engine.SendToAll("OnLeftRoom");
				Engine.SendToAll("OnJoinedLobby");
				Engine.SendToAll("OnReceivedRoomListUpdate");
				break;
			default:
				if (state == global::PeerState.Joined) OnRoomMessage(op, msg);
				break;
		}
	}

	private void OnRoomMessage(string op, JsonObject msg)
	{
		switch (op)
		{
			case "enter":
				PhotonPlayer entered = ReadPlayer(msg["player"]);
				room.AddPlayer(entered);
				Engine.SendToAll("OnPhotonPlayerConnected", entered);
				break;
			case "exit":
				PhotonPlayer gone = room.RemovePlayer((int)msg["actor"]);
				int master = (int)msg["master"];
				bool switched = master != room.masterId;
				room.masterId = master;
				if (gone != null) Engine.SendToAll("OnPhotonPlayerDisconnected", gone);
				if (switched && room.players.ContainsKey(master)) Engine.SendToAll("OnMasterClientSwitched", room.players[master]);
				break;
			case "roomprops":
				ReadRoom(room, msg, room.players.Count);
				break;
			case "playerprops":
				PhotonPlayer target;
				if (room.players.TryGetValue((int)msg["actor"], out target))
				{
					Hashtable changed = PhotonCodec.DecodeProps(msg["props"]);
					PhotonCodec.Merge(target.customProperties, changed);
					Engine.SendToAll("OnPhotonPlayerPropertiesChanged", (object)new object[] { target, changed });
				}
				break;
			case "playername":
				PhotonPlayer renamed;
				if (room.players.TryGetValue((int)msg["actor"], out renamed)) renamed.SetNameLocal((string)msg["name"]);
				break;
			case "rpc":
				JsonArray encoded = msg["args"].AsArray();
				object[] args = new object[encoded.Count];
				for (int i = 0; i < args.Length; i++)
				{
					args[i] = PhotonCodec.Decode(encoded[i]);
				}
				ExecuteRpc((int)msg["view"], (string)msg["method"], args);
				break;
		}
	}

	// Runs the [PunRPC] method of that name on every component of the view's object, as PUN does.
	private void ExecuteRpc(int viewId, string method, object[] args)
	{
		PhotonView view;
		if (!photonViewList.TryGetValue(viewId, out view) || view == null)
		{
			Debug.LogWarning("Received RPC \"" + method + "\" for view ID " + viewId + " but this PhotonView does not exist.");
			return;
		}
		int calls = 0;
		foreach (UnityEngine.MonoBehaviour component in view.GetComponents<UnityEngine.MonoBehaviour>())
		{
			for (Type type = component.GetType(); type != null && type != typeof(UnityEngine.MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo info in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// This stub compares only the method name and the parameter count. PUN also
					// checks that the argument types match, and it accepts a method whose extra
					// last parameter is a PhotonMessageInfo. Such a method fails the count test
					// here and is never called.
					if (info.Name != method || !info.IsDefined(typeof(PunRPC), true) || info.GetParameters().Length != args.Length) continue;
					calls++;
					try
					{
						info.Invoke(component, args);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
					}
				}
			}
		}
		if (calls == 0)
		{
			Debug.LogError("PhotonView with ID " + viewId + " has no [PunRPC] method \"" + method + "\" taking " + args.Length + " argument(s).");
		}
	}

	private bool SendJoin(JsonObject op)
	{
		op["name"] = localPlayer.name;
		op["me"] = PhotonCodec.EncodeProps(localPlayer.customProperties);
		state = global::PeerState.Joining;
		string kind = (string)op["op"];
		SendAndAwait(op, "joined", kind == "create" ? "createfailed" : kind == "join" ? "joinfailed" : "randomfailed");
		return true;
	}

	private void EnterRoom(JsonObject msg)
	{
		JsonNode info = msg["room"];
		room = new Room((string)info["name"]);
		localPlayer.SetID((int)msg["actor"]);
		foreach (JsonNode node in msg["players"].AsArray())
		{
			room.AddPlayer((int)node["id"] == localPlayer.ID ? localPlayer : ReadPlayer(node));
		}
		room.masterId = (int)msg["master"];
		ReadRoom(room, info, room.players.Count);
		state = global::PeerState.Joined;
	}

	private void LeaveRoomLocally()
	{
		room = null;
		localPlayer.SetID(-1);
	}

	private void ReadRoomList(JsonArray list)
	{
		RoomInfo[] result = new RoomInfo[list.Count];
		for (int i = 0; i < result.Length; i++)
		{
			JsonNode node = list[i];
			RoomInfo info = new RoomInfo((string)node["name"]);
			ReadRoom(info, node, (int)node["count"]);
			result[i] = info;
		}
		rooms = result;
	}

	// A room's properties and state as the relay describes it.
	private static void ReadRoom(RoomInfo info, JsonNode node, int count)
	{
		PhotonCodec.Merge(info.customProperties, PhotonCodec.DecodeProps(node["props"]));
		info.SetState((bool)node["visible"], (bool)node["open"], (byte)(int)node["max"], count);
	}

	private static PhotonPlayer ReadPlayer(JsonNode node)
	{
		PhotonPlayer player = new PhotonPlayer(false, (int)node["id"], (string)node["name"]);
		PhotonCodec.Merge(player.customProperties, PhotonCodec.DecodeProps(node["props"]));
		return player;
	}

	private static JsonObject Op(string name)
	{
		JsonObject op = new JsonObject();
		op["op"] = name;
		return op;
	}
}
