/*
 * Shows a panel by activating it and playing its open animation, and hides it by playing the close
 * animation and deactivating it once that finishes.
 */
using UnityEngine;

public class UIOpenClose : MonoBehaviour
{
    [SerializeField]
    UIPlayAnimation _openPA;
    [SerializeField]
    UIPlayAnimation _closePA;

    public void Open ()
    {
        NGUITools.SetActiveSelf( this.gameObject, true );
        _openPA.Play( true);
    }

    public void Close ()
    {
        EventDelegate ev = new EventDelegate( CallBack );
        ev.oneShot = true;
        _closePA.onFinished.Add( ev );
        _closePA.Play( true );
    }

    void CallBack ()
    {
        NGUITools.SetActiveSelf( this.gameObject, false );
    }
}
