/*
 * The main menu. Open also shows the player's info bar and starts the tutorial check. Every menu
 * button goes to OnBtnClick, which tells them apart by object name: the full screens (expedition,
 * mode) replace the menu, the others open over it, and the leaderboard is asked from the server,
 * whose reply opens UILeaderBoardController.
 */
using UnityEngine;
using BelsaLix;

public class UIMainController : UIFrameWork.UIController
{
    static UIMainController _instance = null;
    public static UIMainController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIMainController>();

            return _instance;
        }
    }

    public override void Open(params object[] values)
    {
        base.Open();

        UIMainInfoController.instance.Open();

        if (!TutorialManager.instance.isActive)
            TutorialManager.instance.CheckTutorial();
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
            case "btnNews":
                UINewsController.instance.OpenTween();
                break;
            case "btnFriend":
                UIFriendController.instance.OpenTween();
                break;
            case "btnNpc":
                UIChangeNpcController.instance.OpenTween();
                break;
            case "btnWorking":
                UINpcWorkingController.instance.OpenTween();
                break;
            case "btnExpedition":
                Close();
                UIExpeditionController.instance.OpenTween();
                break;
            case "btnMode":
                Close();
                UIModeController.instance.OpenTween();
                break;
            case "btnSetting":
                UISettingController.instance.OpenTween();
                break;
            case "btnPlayerInfo":
                UIPlayerInfoController.instance.OpenTween();
                break;
            case "btnShop":
                UIShopController.instance.OpenTween(UIShopController.Type.Gold);
                break;
            case "btnLeaderBoard":
                NetworkLib.instance.SendGetLeaderBoard();
                break;
            case "btnAd":
                UIShowAdDialogController.instance.OpenTween();
                break;
        }
    }
}
