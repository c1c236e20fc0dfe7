// Stands in for PUN's Room: the room the local client is in; its settings and custom properties go to every player through the relay.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class Room : RoomInfo
{
	internal readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
	internal int masterId;

	internal Room(string name) : base(name)
	{
	}

	public new int maxPlayers
	{
		get { return _maxPlayers; }
		set
		{
			_maxPlayers = (byte)value;
			PhotonNetwork.networkingPeer.SendRoomSettings(this);
		}
	}

	public new bool visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
			PhotonNetwork.networkingPeer.SendRoomSettings(this);
		}
	}

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		PhotonNetwork.networkingPeer.SetRoomProperties(this, propertiesToSet);
	}

	internal void AddPlayer(PhotonPlayer player)
	{
		players[player.ID] = player;
		_playerCount = players.Count;
	}

	internal PhotonPlayer RemovePlayer(int id)
	{
		PhotonPlayer player;
		if (players.TryGetValue(id, out player))
		{
			players.Remove(id);
			_playerCount = players.Count;
		}
		return player;
	}
}
