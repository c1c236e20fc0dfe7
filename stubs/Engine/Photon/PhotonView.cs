// Stands in for PUN's PhotonView: a view id known to every client in the room, through which RPCs reach the [PunRPC] methods on its object.
public class PhotonView : Photon.MonoBehaviour
{
	private int _viewID;

	// Setting the id (re)registers the view in PhotonNetwork.networkingPeer.photonViewList, where arriving RPCs look it up.
	public int viewID
	{
		get { return _viewID; }
		set
		{
			Unregister();
			_viewID = value;
			if (value != 0)
			{
				PhotonNetwork.networkingPeer.photonViewList[value] = this;
			}
		}
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.networkingPeer.SendRpc(this, methodName, target, null, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		PhotonNetwork.networkingPeer.SendRpc(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
	}

	// A copy made by Instantiate carries its original's id; it takes that id when no live view holds it.
	private void Awake()
	{
		if (_viewID != 0 && !PhotonNetwork.networkingPeer.photonViewList.ContainsKey(_viewID))
		{
			PhotonNetwork.networkingPeer.photonViewList[_viewID] = this;
		}
	}

	private void OnDestroy()
	{
		Unregister();
	}

	private void Unregister()
	{
		PhotonView registered;
		if (_viewID != 0 && PhotonNetwork.networkingPeer.photonViewList.TryGetValue(_viewID, out registered) && ReferenceEquals(registered, this))
		{
			PhotonNetwork.networkingPeer.photonViewList.Remove(_viewID);
		}
	}

	public override string ToString()
	{
		return string.Format("View ({0}) on {1}", _viewID, gameObject != null ? gameObject.name : "(none)");
	}
}
