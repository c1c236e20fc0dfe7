// Stands in for PUN's Photon.MonoBehaviour: the base class of PhotonView (the project's scripts use none of its helpers).
namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}
}
