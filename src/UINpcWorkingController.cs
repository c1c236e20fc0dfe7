/*
 * Lets the player pick which NPCs work in the store, up to a cell limit. Open copies Character's
 * working list, finds the store configuration for the player's level, sets the limit to its cell
 * count plus purchased extra cells, then fills the slot list and the purchase dialog. Each toggle
 * change pushes the list back to Character and re-reads the buff totals, and ChangeStatic
 * refreshes the slot states by parsing each slot's name as an NPC ID. Buying an extra cell sends a
 * request; BuyExtraStoreSuccess then raises the limit, deducts the cost and refreshes both views.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UIFrameWork;

public class UINpcWorkingController : UIController
{
    /// <summary>
    /// Coin and score buff totals read from Character after each change to the working list.
    /// </summary>
    Character.WorkingBuffInfo _buffInfo;
    object[] _data = new object[0];
    List<int> _workingList = new List<int>();
    /// <summary>
    /// Working slot limit: the configured store cells plus the extra cells bought.
    /// </summary>
    int _maxCount = 0;
    /// <summary>
    /// Store configuration row for the player's current level, chosen in Open.
    /// </summary>
    Model.DBF.InStoreConfLib _configData;

    [SerializeField] UIGrid _dataGrid;
    UIMyWrapContent _wrap;
    [SerializeField] UIScrollView _scrollView;
    [SerializeField] UILabel _lbPeopleCount;
    [SerializeField] UILabel _lbTotalCoinBuff;
    [SerializeField] UILabel _lbTotalScoreBuff;
    [SerializeField] UILabel _lbRank;

    [SerializeField] UILabel _lbCanBuyCount;
    [SerializeField] UILabel _lbCostNum;
    [SerializeField] UISprite _uiItem;
    [SerializeField] UIButton _btnExtra;
    [SerializeField] GameObject _goMaxContent;
    [SerializeField] GameObject _goCanBuy;
    [SerializeField] GameObject _goMaxExtra;
    [SerializeField] GameObject _goPnDialog;
    [SerializeField] UIKeyBinding _keyBack;

    //提供简易引用的接口
    private static UINpcWorkingController _instance = null;
    public static UINpcWorkingController instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = UIManager.instance.GetUI<UINpcWorkingController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        _wrap.onInitializeItem += ItemChange;
    }

    void OnDestroy()
    {
        _wrap.onInitializeItem -= ItemChange;
    }

    public override void Open (params object[] values)
	{
		base.Open();

        _workingList.Clear();
        _workingList.AddRange(Character.workingAry);
        // Reset followed by MoveNext places the enumerator on the first row before Current is
        // read.
        DBFManager.inStoreConfLib.Reset();
        DBFManager.inStoreConfLib.MoveNext();
        // Row GUIDs act as level thresholds: the last row whose GUID does not exceed the player's
        // level is kept. For example, with rows 1, 10 and 20 and level 15, row 10 is chosen and
        // the loop stops at 20.
        for (int i = 0; i < DBFManager.inStoreConfLib.Count; i++)
        {
            if (Character.ins.lv < (DBFManager.inStoreConfLib.Current as Model.DBF.InStoreConfLib).GUID)
            {
                break;
            }
            _configData = DBFManager.inStoreConfLib.Current as Model.DBF.InStoreConfLib;
            DBFManager.inStoreConfLib.MoveNext();
        }
        _maxCount = _configData.StoreCell + Character.ins.extraCount;
        _buffInfo = Character.workingBuff;

        NGUITools.SetActiveSelf(_goPnDialog, false);
		UpdateUI();
        UpdateDialog();
	}

	public override void Close ()
	{
        // The working list is written back to Character only when buff data was loaded, which
        // happens in Open.
        if (_buffInfo != null)
        {
            Character.SetWorkingAry(_workingList.ToArray());
        }
        base.Close();
	}

    public void OpenTweenEnd()
    {
        if (TutorialManager.instance.isActive)
        {
            TutorialManager.instance.NextFrame();
        }
    }

	void UpdateUI()
    {
        _data = DBFManager.snatchStageLib.GetList();
        // The wrap index never goes below 3: with 2 NPC rows maxIndex is 3, with 8 it is 7;
        // ItemChange ignores indices past the data.
        _wrap.maxIndex = Mathf.Max(3, _data.Length - 1);
        List<Transform> childList = _dataGrid.GetChildList();
        Transform childTrans = null;
        NpcWorkingSlot workingSlot = null;
        for (int i = 0; i < childList.Count; i++)
        {
            childTrans = childList[i];
            if (i < _data.Length)
            {
                workingSlot = childTrans.GetComponent<NpcWorkingSlot>();
                Model.DBF.SnatchStageLib data = _data[i] as Model.DBF.SnatchStageLib;
                // Each slot is named after its NPC GUID, and ChangeStatic and OnToggleValueChange
                // parse that name back.
                childTrans.name = data.GUID.ToString();
                // The third argument tells the slot that the working list is full, so unchecked
                // slots can show that no more NPCs can be added.
                workingSlot.SetData(data, _workingList.Contains(data.GUID), (_workingList.Count >= _maxCount));
            }
            else
            {
                NGUITools.SetActiveSelf(childTrans.gameObject, false);
            }
        }
        UpdateInfo();
        _dataGrid.Reposition();
        _scrollView.ResetPosition();
    }

    void ChangeStatic()
    {
        List<Transform> childList = _dataGrid.GetChildList();
        Transform childTrans = null;
        NpcWorkingSlot workingSlot = null;
        int npcID = 0;
        for (int i = 0; i < childList.Count; i++)                                     
        {
            childTrans = childList[i];
            if (i < _data.Length)
            {
                // The slot name is parsed as an NPC ID, so this depends on UpdateUI or ItemChange
                // having named the slot.
                npcID = System.Convert.ToInt32(childTrans.name);
                workingSlot = childTrans.GetComponent<NpcWorkingSlot>();
                workingSlot.SetStatic(_workingList.Contains(npcID), (_workingList.Count >= _maxCount));
            }
            else
            {
                NGUITools.SetActiveSelf(childTrans.gameObject, false);
            }
        }
    }

    void UpdateInfo()
    {
        _lbPeopleCount.text = _workingList.Count + " / " + _maxCount;
        // The count turns yellow once the list reaches the limit and stays white below it.
        _lbPeopleCount.color = _workingList.Count >= _maxCount ? new Color(252f / 255f, 246f / 255f, 125f / 255f) : Color.white;
        _lbTotalCoinBuff.text = _buffInfo.coinPer + " %";
        _lbTotalScoreBuff.text = _buffInfo.scorePer + " %";
    }

    void UpdateDialog()
    {
        DBFManager.inStoreConfLib.Reset();
        DBFManager.inStoreConfLib.MoveNext();
        int userRank = -1;
        // Finds the first configuration row whose level threshold is above the player's level,
        // giving the level that unlocks the next store size. With no such row, userRank stays -1
        // and the max-content view replaces the rank label.
        for (int i = 0; i < DBFManager.inStoreConfLib.Count; i++)
        {
            if (Character.ins.lv < (DBFManager.inStoreConfLib.Current as Model.DBF.InStoreConfLib).GUID)
            {
                userRank = (DBFManager.inStoreConfLib.Current as Model.DBF.InStoreConfLib).GUID;
                break;
            }
            DBFManager.inStoreConfLib.MoveNext();
        }
        _lbRank.text = string.Format(StrUtil.instance.Get(1653), userRank);
        NGUITools.SetActiveSelf(_lbRank.gameObject, !(userRank == -1));
        NGUITools.SetActiveSelf(_goMaxContent, (userRank == -1));

        Model.DBF.ExtraStoreCellLib nextExtra = DBFManager.extraStoreCellLib.Data(Character.ins.extraCount + 1) as Model.DBF.ExtraStoreCellLib;
        // Remaining purchases are the last extra-cell row's GUID minus the cells already bought;
        // for example, a last row of 5 with 2 bought shows 3.
        _lbCanBuyCount.text = ((DBFManager.extraStoreCellLib.Last as Model.DBF.ExtraStoreCellLib).GUID - Character.ins.extraCount).ToString();
        // Extra-cell rows are keyed by purchase number, so extraCount + 1 is the next purchase;
        // with no such row, the buy area and button are switched off.
        if (nextExtra != null)
        {
            _lbCostNum.text = nextExtra.Value.ToString();
            Model.DBF.ItemBaseData item = DBFManager.itemObjLib.Data(nextExtra.ItemID) as Model.DBF.ItemBaseData;
            if(item != null)
            {
                _uiItem.spriteName = item.Act;
                // The scale is saved and restored around MakePixelPerfect so resizing the sprite
                // does not change the icon's scale.
                Vector3 scale = _uiItem.transform.localScale;
                _uiItem.MakePixelPerfect();
                _uiItem.transform.localScale = scale;
            }
        }
        NGUITools.SetActiveSelf(_goCanBuy, !(nextExtra == null));
        NGUITools.SetActiveSelf(_goMaxExtra, (nextExtra == null));
        _btnExtra.isEnabled = !(nextExtra == null);
    }

    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        if (realIndex < 0 || realIndex >= _data.Length)
        {
            return;
        }
        if (go.activeInHierarchy)
        {
            NpcWorkingSlot ns = go.GetComponent<NpcWorkingSlot>();
            Model.DBF.SnatchStageLib data = _data[realIndex] as Model.DBF.SnatchStageLib;
            ns.name = data.GUID.ToString();
            ns.SetData(data, _workingList.Contains(data.GUID), (_workingList.Count >= _maxCount));
        }
    }

    public void OnToggleValueChange()
    {
        int npcID = System.Convert.ToInt32(UIToggle.current.name);
        // Unchecking a working NPC removes it; checking a new one adds it only while below the
        // limit.
        if (_workingList.Contains(npcID) && !UIToggle.current.value)
        {
            _workingList.Remove(npcID);
            Character.SetWorkingAry(_workingList.ToArray());
            _buffInfo = Character.workingBuff;
        }
        else if (!_workingList.Contains(npcID) && UIToggle.current.value)
        {
            // When full, the toggle is reset to unchecked. If that fires this handler again,
            // neither branch matches, because the ID is absent and the value is false.
            if (_workingList.Count >= _maxCount)
            {
                UIToggle.current.value = false;
                return;
            }
            _workingList.Add(npcID);
            // Each change is pushed to Character at once, and the buff totals are re-read so
            // UpdateInfo shows the new sums.
            Character.SetWorkingAry(_workingList.ToArray());
            _buffInfo = Character.workingBuff;
        }
        ChangeStatic();
        UpdateInfo();
    }

    public void OnBtnClick()
    {
        UIButton btn = UIButton.current;
        // During the tutorial, the tutorial step advances one fixed update after any button click.
        if (TutorialManager.instance.isActive)
        {
            StartCoroutine(CloseTutorial());
        }
        switch (btn.name)
        {
            case "btnOk":
                SoundManager.instance.PlayEventSound(EventSource.button_sound_check, true);
                Model.DBF.ExtraStoreCellLib nextExtra = DBFManager.extraStoreCellLib.Data(Character.ins.extraCount + 1) as Model.DBF.ExtraStoreCellLib;
                // When the player can pay, a loading state is shown and the purchase request is
                // sent. Otherwise a shortfall dialog opens for coin or gold costs, and for other
                // item types nothing happens.
                if (Character.CheckDelItem(nextExtra.ItemID, nextExtra.Value))
                {
                    LoadingManager.instance.SetLoading(true);
                    BelsaLix.NetworkLib.instance.SendBuyExtraStoreCell(Character.ins.uid);
                }
                else if (nextExtra.ItemID == GameBase.ITEM_COIN)
                {
                    UICashFlowDialogController.instance.OpenTween(StrUtil.instance.Get(1652), nextExtra.Value, 0);
                }
                else if (nextExtra.ItemID == GameBase.ITEM_GOLD)
                {
                    UICashFlowDialogController.instance.OpenTween(StrUtil.instance.Get(1652), 0, nextExtra.Value);
                }
                break;
            case "btnCancel":
                SoundManager.instance.PlayEventSound(EventSource.button_sound_back, true);
                btn.GetComponent<UIPlayAnimation>().Play(true);
                break;
            case "btnBack":
                LoadingManager.instance.SetLoading(true);
                // The chosen working list is sent to the server under a loading state.
                BelsaLix.NetworkLib.instance.SendSetStoreRole(Character.ins.uid, _workingList.ToArray());
                break;
            case "btnAdd":
                // The back key is unbound while the purchase dialog is open and restored to Escape
                // in OnAniEnd or BuyExtraStoreSuccess.
                _keyBack.keyCode = KeyCode.None;
                SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal, true);
                NGUITools.SetActiveSelf(_goPnDialog, true);
                break;
            default:
                SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
                break;
        }
    }

    IEnumerator CloseTutorial()
    {
        yield return new WaitForFixedUpdate();
        TutorialManager.instance.NextFrame();
    }

    public void OnAniEnd()
    {
        UIPlayAnimation ani = UIPlayAnimation.current;
        switch (ani.name)
        {
            case "btnCancel":
            case "btnOk":
                NGUITools.SetActiveSelf(_goPnDialog, false);
                _keyBack.keyCode = KeyCode.Escape;
                break;
        }
    }

    public void BuyExtraStoreSuccess()
    {
        LoadingManager.instance.SetLoading(false);
        _keyBack.keyCode = KeyCode.Escape;
        Character.ins.extraCount++;
        _maxCount++;
        // After the increment, extraCount points at the row just bought, because the request was
        // made for extraCount + 1; that row's cost is deducted locally.
        Model.DBF.ExtraStoreCellLib nextExtra = DBFManager.extraStoreCellLib.Data(Character.ins.extraCount) as Model.DBF.ExtraStoreCellLib;
        Character.DelItem(nextExtra.ItemID, nextExtra.Value);
        UpdateUI();
        UpdateDialog();
    }
}
