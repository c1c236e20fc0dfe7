/*
 * The results of a school challenge or friend battle: win, lose or tie, coin, exp and a stone won.
 * When the player lost and has a stone at stake (Character.loseStone, set by the enter-stage
 * reply), the stone's protection price is offered: paying sends SendProtectRoleStone and
 * ProtectRoleStoneSuccess keeps the stone; leaving without it loses the stone. Leaving returns to
 * the main scene on the gate list (or the mode menu after a friend battle).
 */
using UnityEngine;
using LitJson;
using Model.DBF;
using BelsaLix;

public class UIBattleInfoController : UIFrameWork.UIController
{
    static UIBattleInfoController _instance = null;
    public static UIBattleInfoController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIBattleInfoController>();

            return _instance;
        }
    }

    [SerializeField]
    GameObject _goWin;
    [SerializeField]
    GameObject _goLose;
    [SerializeField]
    GameObject _goTie;
    [SerializeField]
    UILabel _lbCoin;
    [SerializeField]
    UILabel _lbExp;
    [SerializeField]
    UISprite _uiStone;
    [SerializeField]
    GameObject _goProtect;
    [SerializeField]
    UISprite _uiProtectItem;
    [SerializeField]
    UILabel _lbProtectVal;

    int _winSide = 0;
    bool _stoneAtStake = false;
    ItemStoneData.ProtectionInfo _protect = null;

    /// <summary>
    /// values: winSide (int: 0 lose, 1 win, 2 tie), coin (int, signed), exp (int), and optionally
    /// the item id of a stone won (int, 0 for none).
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();

        _winSide = (int)values[0];
        int coin = (int)values[1];
        int exp = (int)values[2];
        int stoneID = values.Length > 3 ? (int)values[3] : 0;

        SoundManager.instance.PlayBGM(_winSide == 1 ? SoundManager.BGM.Victory : SoundManager.BGM.Fail);

        NGUITools.SetActiveSelf(_goWin, _winSide == 1);
        NGUITools.SetActiveSelf(_goLose, _winSide == 0);
        NGUITools.SetActiveSelf(_goTie, _winSide == 2);
        _lbCoin.text = (coin >= 0 ? "+" : "") + coin;
        _lbExp.text = "+" + exp;

        ItemBaseData stone = stoneID > 0 ? DBFManager.itemObjLib.Data(stoneID) as ItemBaseData : null;
        NGUITools.SetActiveSelf(_uiStone.gameObject, stone != null);
        if (stone != null)
            _uiStone.spriteName = stone.Act;

        // A stone is at stake only after a loss, when the server named one that the player holds.
        ItemStoneData lose = DBFManager.itemObjLib.Data(Character.ins.loseStone) as ItemStoneData;
        _stoneAtStake = _winSide == 0 && lose != null && Character.CheckDelItem(lose.GUID, 1);
        _protect = _stoneAtStake ? lose.Protection : null;
        NGUITools.SetActiveSelf(_goProtect, _stoneAtStake && _protect != null);
        if (_stoneAtStake && _protect != null)
        {
            ItemBaseData payItem = DBFManager.itemObjLib.Data(_protect.ItemID) as ItemBaseData;
            if (payItem != null)
                _uiProtectItem.spriteName = payItem.Act;
            _lbProtectVal.text = _protect.Value.ToString();
        }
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
            case "btnProtect":
                if (!_stoneAtStake || _protect == null)
                    return;
                if (!Character.CheckDelItem(_protect.ItemID, _protect.Value))
                {
                    ItemBaseData item = DBFManager.itemObjLib.Data(_protect.ItemID) as ItemBaseData;
                    UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), item.Name), 0, _protect.Value);
                    return;
                }
                LoadingManager.instance.SetLoading(true);
                NetworkLib.instance.SendProtectRoleStone(Character.ins.uid);
                break;
            case "btnOK":
                GoBack();
                break;
        }
    }

    public void ProtectRoleStoneSuccess()
    {
        Character.DelItem(_protect.ItemID, _protect.Value);
        _stoneAtStake = false;
        NGUITools.SetActiveSelf(_goProtect, false);
    }

    void GoBack()
    {
        if (_stoneAtStake)
            Character.DelItem(Character.ins.loseStone, 1);
        _stoneAtStake = false;
        Character.ins.loseStone = -1;

        JsonData jd = PlayerPrefManager.instance.GetBattleInfo();
        bool friend = jd.Keys.Contains("mode") && System.Convert.ToInt32(jd["mode"].ToString()) == (int)Enum_BattleMode.ModeE;
        SceneManager.ins.gotoUI = friend ? Enum_UI.UIMode : Enum_UI.UIGateSelect;

        Close();
        LoadingManager.instance.SetLoading(true);
        SceneLoader.ins.LoadLevel(Scenes.Main);
    }
}
