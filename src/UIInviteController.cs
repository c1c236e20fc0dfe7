/*
 * Lists pending invitations from InviteList, filling pre-built grid children with each inviter's
 * name and Facebook picture, and the wrap callback refills recycled children the same way as the
 * list scrolls. Each child's object name is set to the inviter uid, which OnBtnClick passes on
 * through UIButton.current.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using BelsaLix;

/// <summary>
/// 視窗
/// </summary>
public class UIInviteController : UIFrameWork.UIController
{
    private static UIInviteController _instance = null;
    public static UIInviteController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIInviteController>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// fbId selects the picture, name is shown, and uid becomes the child's object name.
    /// </summary>
    public class InviteInfo
    {
        public string uid = string.Empty;
        public string fbId = string.Empty;
        public string name = string.Empty;
    }

    /// <summary>
    /// Must be filled before Open, because it is read only in UpdateUI and the wrap callback.
    /// </summary>
    public List<InviteInfo> InviteList = new List<InviteInfo>();

    [SerializeField]
    private UIGrid _dataGrid;
    private UIMyWrapContent _wrap;
    private List<Transform> _childList;

    void Awake()
    {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        _wrap.onInitializeItem += ItemChange;
        _childList = _dataGrid.GetChildList();
    }

    void OnDestroy()
    {
        _wrap.onInitializeItem -= ItemChange;
    }

    public override void Open(params object[] values)
    {
        base.Open();
        UpdateUI();
    }

    void UpdateUI()
    {
        // Keeps the wrap at three or more positions even with fewer invitations.
        _wrap.maxIndex = Mathf.Max(2, InviteList.Count - 1);

        Transform t = null;
        for (int i = 0; i < _childList.Count; i++)
        {
            t = _childList[i];
            if (i < InviteList.Count)
            {
                t.gameObject.name = InviteList[i].uid;
                t.FindChild("lbName").GetComponent<UILabel>().text = InviteList[i].name;
                StartCoroutine(DownPic(t, InviteList[i].fbId));
                NGUITools.SetActiveSelf(t.gameObject, true);

                continue;
            }

            NGUITools.SetActiveSelf(t.gameObject, false);
        }
    }

    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        if (realIndex < 0 || realIndex >= InviteList.Count)
        {
            return;
        }

        if (go.activeInHierarchy)
        {
            var t = go.transform;
            t.gameObject.name = InviteList[realIndex].uid;
            t.FindChild("lbName").GetComponent<UILabel>().text = InviteList[realIndex].name;
            StartCoroutine(DownPic(t, InviteList[realIndex].fbId));
        }
    }

    /// <summary>
    /// Runs FBManager's download as a nested coroutine and keeps its iterator, so Current
    /// afterwards holds the yielded texture. Loading is shown for each download.
    /// </summary>
    IEnumerator DownPic(Transform t, string fbId)
    {
        LoadingManager.instance.SetLoading(true);
        System.Collections.IEnumerator itor = null;
        yield return StartCoroutine(itor = FBManager.instance.DownFBPic(fbId, 128, 128));
        if (itor == null)
        {
            yield break;
        }
        t.FindChild("t").GetComponent<UITexture>().mainTexture = itor.Current as Texture2D;
        LoadingManager.instance.SetLoading(false);
    }

    public void OnBtnClick()
    {
        // When not logged in to Facebook, the uid is "0" and the flag is "0"; when logged in, it
        // is the Facebook user id and "1". The clicked child's name is the inviter uid.
        var uid = FB.IsLoggedIn ? FB.UserId : "0";
        NetworkLib.instance.SendCreateCharacter(uid, (uid != "0" ? "1" : "0"), "1", UIButton.current.name);

        CloseTween();
    }
}
