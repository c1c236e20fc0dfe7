/*
 * Shown while the server is asked to enter a battle stage. Battle (the server's go-ahead) pays the
 * cost handed to OpenTween, if any, and loads the battle scene; Maintaining (the server is under
 * maintenance) closes it and shows the message.
 */
using UnityEngine;

public class UIFindTargetController : UIFrameWork.UIController
{
    static UIFindTargetController _instance = null;
    public static UIFindTargetController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIFindTargetController>();

            return _instance;
        }
    }

    int _costID = 0;
    int _costVal = 0;

    /// <summary>
    /// values: nothing, or the cost item id and amount (ints) to pay when the battle starts.
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();
        _costID = values.Length > 1 ? (int)values[0] : 0;
        _costVal = values.Length > 1 ? (int)values[1] : 0;
    }

    public override void Close()
    {
        base.Close();
    }

    public void Battle()
    {
        if (_costID > 0 && _costVal > 0)
            Character.DelItem(_costID, _costVal);
        _costID = 0;
        _costVal = 0;

        LoadingManager.instance.SetLoading(true);
        NGUITools.SetActiveSelf(GameMain_Main.instance.changeScene, true);
        SceneLoader.ins.LoadLevel(Scenes.Battle);
    }

    public void Maintaining()
    {
        _costID = 0;
        _costVal = 0;
        Close();
        UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(100005));
    }
}
