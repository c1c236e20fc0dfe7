// Stands in for ExitGames.Client.Photon.PeerStateValue: the low-level connection state of a Photon peer.
namespace ExitGames.Client.Photon
{
	public enum PeerStateValue : byte
	{
		Disconnected = 0,
		Connected = 3
	}
}
