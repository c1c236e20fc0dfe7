// Stands in for PUN's PeerState: the detailed client state PhotonNetwork.connectionStateDetailed reports.
public enum PeerState
{
	PeerCreated,
	ConnectingToMasterserver,
	JoinedLobby,
	Joining,
	Joined,
	Leaving
}
