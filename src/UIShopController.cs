/*
 * The shop. It opens on the type asked (stamina, optionally for one companion; coin; gold, the
 * real-money rows) and lists the shop table's rows of that type, one grid child per row, named by
 * the row id. A row paid with coin or gold is bought through the server (SendShopBuy); a real-money
 * row goes to the store (ShopManager.PurchaseProduct), and only a purchase the store reports as
 * paid sends its receipt to the server. After a buy the player's coin, gold, stamina and stones
 * are synced from the server, which grants the row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OnePF;
using Model.DBF;
using BelsaLix;

public class UIShopController : UIFrameWork.UIController
{
    public enum Type
    {
        Hp,
        Coin,
        Gold,
    }

    static UIShopController _instance = null;
    public static UIShopController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIShopController>();

            return _instance;
        }
    }

    // syncData parts: 1 companions' stamina, 2 coin, 4 gold, 8 companion stones.
    const int SyncAll = 1 | 2 | 4 | 8;

    [SerializeField]
    UIGrid _dataGrid;

    Type _type = Type.Hp;
    int _npcRoleID = 0;
    ShopLib _pendingRow = null;

    void Awake()
    {
        OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
    }

    void OnDestroy()
    {
        OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailed;
    }

    /// <summary>
    /// values: nothing (stamina), or the Type, optionally followed by the companion's role id (int)
    /// whose stamina is bought.
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();
        _type = values.Length > 0 ? (Type)values[0] : Type.Hp;
        _npcRoleID = values.Length > 1 ? (int)values[1] : Character.ins.charID;
        UpdateUI();
    }

    public override void Close()
    {
        base.Close();
    }

    static int RowTypeOf(Type type)
    {
        switch (type)
        {
            case Type.Coin:
                return (int)Define.ItemType.Coin;
            case Type.Gold:
                return (int)Define.ItemType.Storage;
            default:
                return (int)Define.ItemType.Hp;
        }
    }

    List<ShopLib> GetRows(Type type)
    {
        List<ShopLib> rows = new List<ShopLib>();
        object[] data = DBFManager.shopLib.GetList();
        for (int i = 0; i < data.Length; i++)
        {
            ShopLib row = data[i] as ShopLib;
            if (row.Type == RowTypeOf(type))
                rows.Add(row);
        }
        return rows;
    }

    void UpdateUI()
    {
        List<ShopLib> rows = GetRows(_type);
        List<Transform> childList = _dataGrid.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            if (i < rows.Count)
            {
                ShopLib row = rows[i];
                childList[i].name = row.GUID.ToString();
                ItemBaseData pay = DBFManager.itemObjLib.Data(row.PayItem) as ItemBaseData;
                childList[i].GetComponentInChildren<UILabel>().text = IsStore(row)
                    ? string.Format("x{0} {1}", row.Value, row.SkuID)
                    : string.Format("x{0} {1} {2}", row.Value, row.Pay, pay == null ? string.Empty : pay.Name);
            }
            else
                NGUITools.SetActiveSelf(childList[i].gameObject, false);
        }
        _dataGrid.Reposition();
    }

    static bool IsStore(ShopLib row)
    {
        return row.Type == (int)Define.ItemType.Storage;
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(1, true);
        switch (UIButton.current.name)
        {
            case "btnHp":
                _type = Type.Hp;
                UpdateUI();
                break;
            case "btnCoin":
                _type = Type.Coin;
                UpdateUI();
                break;
            case "btnGold":
                _type = Type.Gold;
                UpdateUI();
                break;
            case "btnClose":
                Close();
                break;
        }
    }

    /// <summary>
    /// Bound to each row's button; the button's object name is the shop row id.
    /// </summary>
    public void OnBuyClick()
    {
        SoundManager.instance.PlayEventSound(1, true);
        ShopLib row = DBFManager.shopLib.Data(int.Parse(UIButton.current.name)) as ShopLib;
        if (row == null)
            return;

        if (IsStore(row))
        {
            _pendingRow = row;
            ShopManager.instance.PurchaseProduct(row.SkuID);
            return;
        }

        if (row.PayItem > 0 && !Character.CheckDelItem(row.PayItem, row.Pay))
        {
            ItemBaseData pay = DBFManager.itemObjLib.Data(row.PayItem) as ItemBaseData;
            bool gold = row.PayItem == GameBase.ITEM_GOLD;
            UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), pay.Name), gold ? 0 : row.Pay, gold ? row.Pay : 0);
            return;
        }

        NetworkLib.instance.SendShopBuy(Character.ins.uid, row.GUID, string.Empty, string.Empty, _npcRoleID);
        StartCoroutine(SyncAfterBuy());
    }

    void OnPurchaseSucceeded(Purchase purchase)
    {
        if (_pendingRow == null)
            return;

        NetworkLib.instance.SendShopBuy(Character.ins.uid, _pendingRow.GUID, purchase.Token, purchase.AppstoreName, _npcRoleID);
        _pendingRow = null;
        StartCoroutine(SyncAfterBuy());
    }

    void OnPurchaseFailed(int errorCode, string errorMessage)
    {
        _pendingRow = null;
    }

    /// <summary>
    /// The sync is sent a frame later, after the buy request has been answered.
    /// </summary>
    IEnumerator SyncAfterBuy()
    {
        yield return null;
        NetworkLib.instance.SendSyncData(Character.ins.uid, SyncAll);
    }
}
