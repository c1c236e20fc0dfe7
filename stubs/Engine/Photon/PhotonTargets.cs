// Stands in for PUN's PhotonTargets: who receives a PhotonView.RPC.
public enum PhotonTargets
{
	All,
	Others,
	MasterClient
}
