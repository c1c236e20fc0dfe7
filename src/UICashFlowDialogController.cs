/*
 * Tells the player he has too little coin or gold for what he asked. Open takes (string message,
 * int coin, int gold): the message and the amounts that were needed, one of them 0. OK leads to the
 * shop page of the currency that is short; Cancel only closes.
 */
using UnityEngine;
using UIFrameWork;

public class UICashFlowDialogController : UIController
{
    [SerializeField] UILabel _lbContent;
    [SerializeField] UILabel _lbValue;
    [SerializeField] UISprite _uiItem;

    DialogRoot _dialog;
    int _itemID = GameBase.ITEM_COIN;

    private static UICashFlowDialogController _instance = null;
    public static UICashFlowDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UICashFlowDialogController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _dialog = GetComponent<DialogRoot>();
    }

    public override void Open(params object[] values)
    {
        if (visible) return;
        base.Open();
        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);

        int coin = values.Length > 1 ? System.Convert.ToInt32(values[1]) : 0;
        int gold = values.Length > 2 ? System.Convert.ToInt32(values[2]) : 0;
        _itemID = gold > 0 ? GameBase.ITEM_GOLD : GameBase.ITEM_COIN;

        _lbContent.text = values[0].ToString();
        _lbValue.text = (gold > 0 ? gold : coin).ToString();
        Model.DBF.ItemBaseData item = DBFManager.itemObjLib.Data(_itemID) as Model.DBF.ItemBaseData;
        if (item != null)
        {
            _uiItem.spriteName = item.Act;
        }

        _dialog.SetCallBackInfo("OnConfirm", this);
    }

    public override void Close()
    {
        if (!visible) return;
        base.Close();
    }

    void OnConfirm(DialogOption.OptionType option)
    {
        if (option != DialogOption.OptionType.OK) return;
        UIShopController.instance.OpenTween(_itemID == GameBase.ITEM_GOLD ? UIShopController.Type.Gold : UIShopController.Type.Coin);
    }
}
