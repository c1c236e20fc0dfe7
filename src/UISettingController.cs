/*
 * The settings screen: binds the account to Facebook (sign in, then SendBinding; BindingSuccess
 * stores the Facebook id with the login info, and a Facebook account that already owns a game
 * account reaches BindingLose through the dialog, where OK switches to that account), opens the
 * rules screen, and closes.
 */
using UnityEngine;
using Facebook;
using LitJson;
using BelsaLix;

public class UISettingController : UIFrameWork.UIController
{
    static UISettingController _instance = null;
    public static UISettingController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UISettingController>();

            return _instance;
        }
    }

    [SerializeField]
    GameObject _goBinding;
    [SerializeField]
    GameObject _goBound;

    public override void Open(params object[] values)
    {
        base.Open();
        UpdateUI();
    }

    public override void Close()
    {
        base.Close();
    }

    void UpdateUI()
    {
        NGUITools.SetActiveSelf(_goBinding, !FB.IsLoggedIn);
        NGUITools.SetActiveSelf(_goBound, FB.IsLoggedIn);
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        switch (UIButton.current.name)
        {
            case "btnBinding":
                if (FB.IsLoggedIn)
                    SendBinding();
                else
                    FBManager.instance.CallFBLogin("public_profile,user_friends", OnFBLogin);
                break;
            case "btnRule":
                Close();
                UIGameRuleController.instance.OpenTween();
                break;
            case "btnClose":
                Close();
                break;
        }
    }

    void OnFBLogin(FBResult result)
    {
        if (FB.IsLoggedIn)
            SendBinding();
    }

    void SendBinding()
    {
        NetworkLib.instance.SendBinding(Character.ins.uid, 1, FB.UserId, 1);
    }

    public void BindingSuccess()
    {
        JsonData jd = PlayerPrefManager.instance.GetLoginInfo();
        PlayerPrefManager.instance.SetLoginInfo(jd["UID"].ToString(), jd["PWD"].ToString(), FB.UserId);
        GameMain_Main.instance.ParseInstall();
        UpdateUI();
    }

    /// <summary>
    /// The Facebook account is bound to another game account: OK logs in to that one, Cancel keeps
    /// the current account.
    /// </summary>
    public void BindingLose(DialogOption.OptionType option)
    {
        if (option == DialogOption.OptionType.Cancel)
            return;

        Close();
        MouseLocker.instance.SetMouseLock(true);
        NetworkLib.instance.SendInheritCharacter(FB.UserId, 1);
    }
}
