// Stands in for PUN's RoomInfo: a room as the lobby lists it (name, counts, visibility and the lobby's custom properties).
using ExitGames.Client.Photon;

public class RoomInfo
{
	protected string _name;
	protected bool _visible = true;
	protected bool _open = true;
	protected byte _maxPlayers;
	protected int _playerCount;
	protected Hashtable _customProperties = new Hashtable();

	internal RoomInfo(string name)
	{
		_name = name;
	}

	public string name
	{
		get { return _name; }
	}

	public Hashtable customProperties
	{
		get { return _customProperties; }
	}

	public byte maxPlayers
	{
		get { return _maxPlayers; }
	}

	public int playerCount
	{
		get { return _playerCount; }
	}

	public bool visible
	{
		get { return _visible; }
	}

	public bool open
	{
		get { return _open; }
	}

	internal void SetState(bool visible, bool open, byte maxPlayers, int playerCount)
	{
		_visible = visible;
		_open = open;
		_maxPlayers = maxPlayers;
		_playerCount = playerCount;
	}

	public override string ToString()
	{
		return string.Format("Room: '{0}' visible: {1} open: {2} max: {3} count: {4} props: {5}", _name, _visible, _open, _maxPlayers, _playerCount, _customProperties);
	}
}
