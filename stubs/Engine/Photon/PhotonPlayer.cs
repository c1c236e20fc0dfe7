// Stands in for PUN's PhotonPlayer: one player (actor) of the room the local client is in, with its custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public readonly bool isLocal;
	private int _id;
	private string _name;
	private readonly Hashtable _customProperties = new Hashtable();

	internal PhotonPlayer(bool isLocal, int id, string name)
	{
		this.isLocal = isLocal;
		_id = id;
		_name = name;
	}

	// The actor number in the current room; -1 for the local player outside a room.
	public int ID
	{
		get { return _id; }
	}

	public string name
	{
		get { return _name; }
		set
		{
			_name = value;
			if (isLocal)
			{
				PhotonNetwork.networkingPeer.SendPlayerName(value);
			}
		}
	}

	public Hashtable customProperties
	{
		get { return _customProperties; }
	}

	public bool isMasterClient
	{
		get { return PhotonNetwork.masterClient == this; }
	}

	// Merges the given properties (a null value removes a key) and hands them to every other client in the room.
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		PhotonNetwork.networkingPeer.SetPlayerProperties(this, propertiesToSet);
	}

	internal void SetID(int id)
	{
		_id = id;
	}

	internal void SetNameLocal(string name)
	{
		_name = name;
	}

	public override string ToString()
	{
		return string.Format("#{0:00} '{1}'", _id, _name);
	}
}
