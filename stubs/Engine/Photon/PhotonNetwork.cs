// Stands in for PUN classic's PhotonNetwork: the static client API, backed by NetworkingPeer and the stand-in room relay.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public static class PhotonNetwork
{
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

	public static bool autoCleanUpPlayerObjects { get; set; } = true;

	public static PeerState connectionStateDetailed
	{
		get { return networkingPeer.state; }
	}

	// Connected and not in the middle of joining or leaving a room.
	public static bool connectedAndReady
	{
		get
		{
			PeerState state = networkingPeer.state;
			return state == PeerState.JoinedLobby || state == PeerState.Joined;
		}
	}

	public static bool inRoom
	{
		get { return networkingPeer.state == PeerState.Joined; }
	}

	public static Room room
	{
		get { return inRoom ? networkingPeer.room : null; }
	}

	public static PhotonPlayer player
	{
		get { return networkingPeer.localPlayer; }
	}

	public static string playerName
	{
		get { return networkingPeer.localPlayer.name; }
		set { networkingPeer.localPlayer.name = value; }
	}

	public static PhotonPlayer masterClient
	{
		get
		{
			Room current = room;
			PhotonPlayer master;
			return current != null && current.players.TryGetValue(current.masterId, out master) ? master : null;
		}
	}

	public static bool isMasterClient
	{
		get { return inRoom && networkingPeer.room.masterId == player.ID; }
	}

	// The players of the room ordered by actor number (only the local player outside a room).
	public static PhotonPlayer[] playerList
	{
		get
		{
			Room current = room;
			if (current == null) return new PhotonPlayer[] { player };
			List<int> ids = new List<int>(current.players.Keys);
			ids.Sort();
			return ids.ConvertAll(id => current.players[id]).ToArray();
		}
	}

	public static PhotonPlayer[] otherPlayers
	{
		get
		{
			if (room == null) return new PhotonPlayer[0];
			return new List<PhotonPlayer>(playerList).FindAll(p => !p.isLocal).ToArray();
		}
	}

	// Connects to the relay (setting PHOTON_RELAY) in the background and joins its lobby; the outcome comes as PUN callbacks.
	public static bool ConnectUsingSettings(string gameVersion)
	{
		return networkingPeer.ConnectToRelay(gameVersion);
	}

	public static void Disconnect()
	{
		networkingPeer.Disconnect();
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return networkingPeer.CreateRoom(roomName, roomOptions);
	}

	public static bool JoinRoom(string roomName)
	{
		return networkingPeer.JoinRoom(roomName);
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		return networkingPeer.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers);
	}

	public static bool LeaveRoom()
	{
		return networkingPeer.LeaveRoom();
	}

	// The last room list the lobby received.
	public static RoomInfo[] GetRoomList()
	{
		return (RoomInfo[])networkingPeer.rooms.Clone();
	}

	// Master client only: the relay removes that player from the room.
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		return networkingPeer.CloseConnection(kickPlayer);
	}

	public static int AllocateViewID()
	{
		return networkingPeer.AllocateViewID();
	}
}
