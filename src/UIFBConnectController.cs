/*
 * The first-start sign-in screen: sign in through Facebook or play as a guest, then look the
 * account up on the server (SendInheritCharacter). A Facebook player's app requests fill the
 * invite screen's list first. NetworkLib carries on from the reply: a found account logs in; none
 * opens the inviters or creates the account.
 */
using UnityEngine;
using Facebook;
using BelsaLix;
using LitJson;

public class UIFBConnectController : UIFrameWork.UIController
{
    static UIFBConnectController _instance = null;
    public static UIFBConnectController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIFBConnectController>();

            return _instance;
        }
    }

    [SerializeField]
    UIButton btnFB;
    [SerializeField]
    UIButton btnGuest;

    void Awake()
    {
        // Both buttons report to OnBtnClick, which tells them apart by name.
        btnFB.onClick.Add(new EventDelegate(OnBtnClick));
        btnGuest.onClick.Add(new EventDelegate(OnBtnClick));
    }

    public override void Open(params object[] values)
    {
        base.Open();
    }

    public override void Close()
    {
        base.Close();
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        switch (UIButton.current.name)
        {
            case "btnFB":
                if (FB.IsLoggedIn)
                    ReadInvites();
                else
                    FBManager.instance.CallFBLogin("public_profile,user_friends", OnFBLogin);
                break;
            case "btnGuest":
                Connect("0", 0);
                break;
        }
    }

    void OnFBLogin(FBResult result)
    {
        if (FB.IsLoggedIn)
            ReadInvites();
        else
            Debug.Log("FB login failed: " + result.Error);
    }

    /// <summary>
    /// The invitations sent to this Facebook player: uid from each request's data, fbId and name from its sender.
    /// </summary>
    void ReadInvites()
    {
        MouseLocker.instance.SetMouseLock(true);
        FBManager.instance.CallFBAPI("me/apprequests", OnAppRequests);
    }

    void OnAppRequests(FBResult result)
    {
        UIInviteController.instance.InviteList.Clear();
        if (string.IsNullOrEmpty(result.Error))
        {
            JsonData requests = JsonMapper.ToObject(result.Text)["data"];
            for (int i = 0; i < requests.Count; i++)
            {
                UIInviteController.InviteInfo info = new UIInviteController.InviteInfo();
                info.uid = requests[i]["data"].ToString();
                info.fbId = requests[i]["from"]["id"].ToString();
                info.name = requests[i]["from"]["name"].ToString();
                UIInviteController.instance.InviteList.Add(info);
            }
        }
        Connect(FB.UserId, 1);
    }

    /// <summary>
    /// source: 1 for a Facebook id, 0 for a guest ("0"). Input stays locked until the reply.
    /// </summary>
    void Connect(string connectID, int source)
    {
        MouseLocker.instance.SetMouseLock(true);
        NetworkLib.instance.SendInheritCharacter(connectID, source);
    }
}
