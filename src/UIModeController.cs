/*
 * The battle mode menu: the school challenge opens the gate list, the friend battle opens the room
 * screen as host or guest (Facebook sign-in needed, else the dialog leads to settings), the
 * leaderboard is asked from the server (its reply closes this screen), and back returns to the
 * main menu.
 */
using UnityEngine;
using Facebook;
using BelsaLix;

public class UIModeController : UIFrameWork.UIController
{
    static UIModeController _instance = null;
    public static UIModeController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIModeController>();

            return _instance;
        }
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
            case "btnModeA":
                Close();
                UIGateSelectController.instance.OpenTween((int)Enum_BattleMode.ModeA);
                break;
            case "btnCreateRoom":
            case "btnJoinRoom":
                if (!FB.IsLoggedIn)
                {
                    Close();
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel,
                        StrUtil.instance.Get(963), "OnConfirm", this);
                    return;
                }
                Close();
                UIGameRoomController.instance.OpenTween(UIButton.current.name == "btnCreateRoom");
                break;
            case "btnLeaderBoard":
                NetworkLib.instance.SendGetLeaderBoard();
                break;
            case "btnBack":
                Close();
                UIMainController.instance.OpenTween();
                break;
        }
    }

    public void OnConfirm(DialogOption.OptionType option)
    {
        Open();
        if (option == DialogOption.OptionType.Cancel)
            return;

        UISettingController.instance.OpenTween();
    }
}
