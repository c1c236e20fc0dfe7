/*
 * Drives the companion screen. Its choice page lists every entry of snatchStageLib in a recycled,
 * wrapped grid, and its lottery page has two draw buttons whose prices come from config row 1.
 * Picking an entry asks Character whether it may be selected and opens the confirm dialog; on OK
 * the entry is selected locally, the list is redrawn and the server is told. SetResetUI opens the
 * skill-reset panel and loads the NPC and its current upgrade row into _npcID, _npc and _skillObj.
 * OnTweenEnd and OnPayItemConfirm read that state, OnPayItemConfirm keeps the NPC and row with the
 * request, and ResetSkillSucces applies the deduction and level change to them, then clears it.
 */
using UnityEngine;
using UIFrameWork;
using Model.DBF;

public class UIChangeNpcController : UIController
{
    public enum Mode
    {
        Lottery,
        Choice,
    }

    /// <summary>
    /// Set from outside to request a redraw. Update consumes it only while the choice page is
    /// shown, so a request made while the lottery page is up waits until the choice page returns.
    /// </summary>
    [HideInInspector]
    public bool dirty;

    [SerializeField]
    UIGrid _dataGrid;

    UIMyWrapContent _wrap;

    [SerializeField]
    UIScrollView _scrollView;

    [SerializeField]
    UIBackButton _btnBack;

    [SerializeField]
    GameObject _choicePage;

    [SerializeField]
    GameObject _lotteryPage;

    [SerializeField]
    UILabel _lbLotteryOneStone;

    [SerializeField]
    UILabel _lbLotteryChar;

    /// <summary>
    /// Holds the button pressed last. OnBtnClick records it and OnTweenEnd reads it, so OnBtnClick
    /// must run first for each press.
    /// </summary>
    UIButton _goto;

    [SerializeField]
    GameObject _reset;
    int _npcID;
    Character.NpcInfo _npc;
    SkillUpgradeLib _skillObj;
    object[] _data = new object[] { };
    /// <summary>
    /// 0 means roll back one level, 1 means reset to zero, and -1 means nothing has been requested
    /// yet; OnPayItemConfirm sets it and ResetSkillSucces reads it.
    /// </summary>
    int _resetType = -1;
    /// <summary>The NPC and cost row of the sent reset, kept if the panel closes before the reply.</summary>
    Character.NpcInfo _resetNpc;
    SkillUpgradeLib _resetSkillObj;

	private static UIChangeNpcController _instance = null;
	public static UIChangeNpcController instance
	{
		get
		{
			if (_instance == null)
			{
                _instance = UIManager.instance.GetUI<UIChangeNpcController>();
			}
			return _instance;
		}
	}

    public void OpenTweenEnd()
    {
        if (TutorialManager.instance.isActive && UIPlayAnimation.current.clipName == "OpenUI")
        {
            TutorialManager.instance.NextFrame();
        }
    }

    public override void Open(params object[] values)
    {
        base.Open();

        // With no arguments the screen opens on the choice page; a first argument picks the page
        // and also advances an active tutorial.
        var mode = Mode.Choice;
        if (values.Length > 0)
        {
            mode = (Mode)values[0];
            if(TutorialManager.instance.isActive)
            {
                TutorialManager.instance.NextFrame();
            }
        }
        _lotteryPage.SetActive(mode == Mode.Lottery);
        _choicePage.SetActive(mode == Mode.Choice);

        var config = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
        _lbLotteryOneStone.text = config.lotteryRole.Value.ToString();
        _lbLotteryChar.text = config.lotteryRole.DirectPrice.ToString();

        UpdateUI();
    }

    public override void Close()
    {
        base.Close();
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

    void Update()
    {
        if(dirty && _choicePage.activeSelf)
        {
            UpdateUI();
            dirty = false;
        }
    }

    public void UpdateUI()
    {
        _data = DBFManager.snatchStageLib.GetList();
        // The wrap range is the last data index but never below 3: 10 entries give 9, and 2
        // entries give 3.
        _wrap.maxIndex = Mathf.Max(3, _data.Length - 1);

        var child = _dataGrid.GetChildList();
        Transform t = null;
        SnatchSlot slot = null;
        // Only the grid's existing children are filled and children beyond the data are hidden;
        // entries beyond the child count are left to ItemChange as the wrap recycles.
        for(int i = 0; i < child.Count; ++i)
        {
            t = child[i];
            if(i < _data.Length)
            {
                slot = t.GetComponent<SnatchSlot>();
                slot.SetData(_data[i] as SnatchStageLib);
                slot.name = (_data[i] as SnatchStageLib).GUID.ToString();
            }
            else
            {
                NGUITools.SetActiveSelf(t.gameObject, false);
            }
        }

        _dataGrid.Reposition();
        _scrollView.ResetPosition();
        NGUITools.SetActiveSelf(_reset, false);
    }

    /// <summary>
    /// Refreshes each slot from the data it already holds without rebinding it; ResetSkillSucces
    /// and the skill dialog call this after levels change.
    /// </summary>
    public void UpdateSlot()
    {
        var child = _dataGrid.GetChildList();
        Transform t = null;
        SnatchSlot slot = null;
        for (int i = 0; i < child.Count; ++i)
        {
            t = child[i];
            slot = t.GetComponent<SnatchSlot>();
            if(slot != null)
            {
                slot.UpdateUI();
            }
        }
    }

    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        // The wrap calls this for recycled children; indices outside the data are ignored and
        // inactive children are left untouched.
        if (realIndex < 0 || realIndex >= _data.Length)
        {
            return;
        }
        if (go.activeInHierarchy)
        {
            var slot = go.GetComponent<SnatchSlot>();
            slot.SetData(_data[realIndex] as SnatchStageLib);
            slot.name = (_data[realIndex] as SnatchStageLib).GUID.ToString();

        }
    }

    public void OnNpcSelect()
    {
		SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        // The pressed button's name is parsed as the NPC ID, so a non-numeric name makes int.Parse
        // throw.
        var npcID = int.Parse(UIButton.current.name);
        var snatchData = DBFManager.snatchStageLib.Data(npcID) as SnatchStageLib;
        if(snatchData == null)
        {
            return;
        }
        if(!Character.CheckSelectNpc(npcID)) 
        {
            return;
        }
        UIChangeNpcDialogController.instance.OpenTween(npcID, "OnConfirm", this, new object[] { npcID });
    }

    public void OnConfirm(DialogOption.OptionType option, params object[] param)
    {
        if (option != DialogOption.OptionType.OK)
        {
            return;
        }
        var npcID = (int)param[0];
        Character.SelectNpc(npcID);
        UpdateUI();
        BelsaLix.NetworkLib.instance.SendChangeNpc(Character.ins.uid, npcID);
    }

    public void OnBtnClick()
    {
        _goto = UIButton.current;
        // Outside a tutorial, input stays locked from the press until OnTweenEnd releases it,
        // which blocks other clicks while the animation runs.
        if (!TutorialManager.instance.isActive)
        {
            MouseLocker.instance.SetMouseLock(true);
        }
        switch(_goto.name)
        {
            case "btnCancel":
                _goto.GetComponent<UIPlayAnimation>().Play(true, false);
                break;
            default:
			    SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
                break;    
        }
    }

    public void OnTweenEnd()
    {
        if(!TutorialManager.instance.isActive)
        {
            MouseLocker.instance.SetMouseLock(false);
        }
        switch(_goto.name)
        {
            case "btn1":
                LockBackKeyBinding();
			    UILotteryController.instance.LotteryOneTime();
                if (TutorialManager.instance.isActive)
                {
                    TutorialManager.instance.NextFrame();
                }
                break;
            case "btnCharacter":
                LockBackKeyBinding();
			    UILotteryController.instance.LotteryCharacter();
                break;
            case "btnChoice":
                _lotteryPage.SetActive(false);
                _choicePage.SetActive(true);
                break;
            case "btnLottery":
                _choicePage.SetActive(false);
                _lotteryPage.SetActive(true);
                if (TutorialManager.instance.isActive)
                {
                    TutorialManager.instance.NextFrame();
                }
                break;
            case "btnReset":
            {
                // The rollback cost goes to the dialog's coin amount only when its ItemID is
                // 200001, and to diamand only when it is 200002; any other item passes zero for
                // both.
                var coin = _skillObj.Rollback.ItemID == GameBase.ITEM_COIN ? _skillObj.Rollback.Value : 0;
                var diamand = _skillObj.Rollback.ItemID == GameBase.ITEM_GOLD ? _skillObj.Rollback.Value : 0;
                // If the player lacks the item, the cash-flow dialog is shown instead and nothing
                // is requested.
                if(!Character.CheckDelItem(_skillObj.Rollback.ItemID, _skillObj.Rollback.Value))
                {
                    var item = DBFManager.itemObjLib.Data(_skillObj.Rollback.ItemID) as ItemBaseData;
					UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), item.Name), coin, diamand);
                    return;
                }
                // The trailing 0 is handed back to OnPayItemConfirm as the reset type for a
                // one-level rollback.
                UIPayItemDialogController.instance.OpenTween(
                    StrUtil.instance.Get(359),
                    StrUtil.instance.Get(360), coin, diamand, 
                    0, 0,
                    "OnPayItemConfirm", this, new object[]{ 0 }
                );
            }
            break;
            case "btnZero":
            {
                var coin = _skillObj.ToZero.ItemID == GameBase.ITEM_COIN ? _skillObj.ToZero.Value : 0;
                var diamand = _skillObj.ToZero.ItemID == GameBase.ITEM_GOLD ? _skillObj.ToZero.Value : 0;
                if(!Character.CheckDelItem(_skillObj.ToZero.ItemID, _skillObj.ToZero.Value))
                {
                    var item = DBFManager.itemObjLib.Data(_skillObj.ToZero.ItemID) as ItemBaseData;
					UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), item.Name), coin, diamand);
                    return;
                }
                // Same flow as btnReset, but with the ToZero cost and reset type 1 for a full
                // reset.
                UIPayItemDialogController.instance.OpenTween(
                    StrUtil.instance.Get(361),
                    StrUtil.instance.Get(360), coin, diamand, 
                    0, 0,
                    "OnPayItemConfirm", this, new object[]{ 1 }
                );
            }
            break;
            case "btnCancel":
                SetResetUI(false);
                break;
        }
    }
    
    public void LockBackKeyBinding()
    {
        // Clearing the key stops Escape from triggering the back button while a lottery draw or
        // the reset panel is up.
        _btnBack.GetComponent<UIKeyBinding>().keyCode = KeyCode.None;
    }

    public void UnLockBackKeyBinding()
    {
        _btnBack.GetComponent<UIKeyBinding>().keyCode = KeyCode.Escape;
    }

    public void SetResetUI(bool open, int npcID = 0)
    {
        // Opening needs a non-zero ID; closing clears the reset state and restores Escape.
        if(open && npcID == 0) 
        {
            return;
        }
        if(open)
        {
            _npcID = npcID;
            _npc = Character.GetNpc(_npcID);
            if(_npc == null)
            {
                return;
            }
            // The cost row key is the ID × 1000 plus the current level, so NPC 12 with 3 upgrades
            // reads row 12003. If the NPC or the row is missing, the panel is not shown.
            _skillObj = DBFManager.skillUpgradeLib.Data(_npcID * 1000 + _npc.skillUpgradeList.Count) as SkillUpgradeLib;
            if(_skillObj == null) 
            {
                return;
            }
            LockBackKeyBinding();
        }
        else
        {
            UnLockBackKeyBinding();
            _npcID = 0;
            _npc = null;
            _skillObj = null;
        }
        NGUITools.SetActiveSelf(_reset, open);
        if(open)
        {
            _reset.GetComponent<UIPlayAnimation>().Play(true, false);
        }
    }

    void OnPayItemConfirm(DialogOption.OptionType option, params object[] param)
    {
        if(option == DialogOption.OptionType.Cancel)
        {
            return ;
        }
        _resetType = (int)param[0];
        _resetNpc = _npc;
        _resetSkillObj = _skillObj;
        // Nothing is deducted yet; ResetSkillSucces takes the cost.
        BelsaLix.NetworkLib.instance.SendRoleSkillReset(Character.ins.uid, _npcID, _resetType);
    }

    /// <summary>
    /// Uses the _resetType, _resetNpc and _resetSkillObj left by the request. Type 0 takes the
    /// Rollback cost and drops the last upgrade, and type 1 takes the ToZero cost and clears them
    /// all; the panel then closes and the slots refresh.
    /// </summary>
    public void ResetSkillSucces()
    {
        if(_resetType == 0)
        {
            Character.DelItem(_resetSkillObj.Rollback.ItemID, _resetSkillObj.Rollback.Value);
            _resetNpc.skillUpgradeList.RemoveAt(_resetNpc.skillUpgradeList.Count - 1);
        }
        else if (_resetType == 1)
        {
            Character.DelItem(_resetSkillObj.ToZero.ItemID, _resetSkillObj.ToZero.Value);
            _resetNpc.skillUpgradeList.Clear();
        }
        SetResetUI(false);
        UpdateSlot();
    }
}
