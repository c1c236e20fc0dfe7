/*
 * The school challenge gate list, one ModeASlot per challenge-stage row: the next challenge,
 * cleared gates (with their daily stone) and locked ones. Choosing a gate checks its cost, picks
 * the opponent (the boss of the next challenge, the day's stone NPC on a cleared gate's right
 * button, else one of the gate's NPCs by weight), stores the battle info, asks the server to enter
 * the stage and shows UIFindTargetController until the reply. When the next school's challenges
 * are done, its level-up dialog opens over the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Model.DBF;
using BelsaLix;

public class UIGateSelectController : UIFrameWork.UIController
{
    static UIGateSelectController _instance = null;
    public static UIGateSelectController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIGateSelectController>();

            return _instance;
        }
    }

    [SerializeField]
    UIGrid _dataGrid;
    UIMyWrapContent _wrap;

    [SerializeField]
    UIScrollView _scrollView;

    object[] _data = new object[0];
    int _mode = 0;

    void Awake()
    {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        _wrap.onInitializeItem += ItemChange;
    }

    void OnDestroy()
    {
        _wrap.onInitializeItem -= ItemChange;
    }

    /// <summary>
    /// values[0] is the battle mode (an Enum_BattleMode value as int), kept for the battle info.
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();
        if (values.Length > 0)
            _mode = (int)values[0];
        UpdateUI();
        if (Character.ins.CheckSchoolLvUp())
            UIMapUnlockController.instance.OpenTween();
    }

    public override void Close()
    {
        base.Close();
    }

    public void UpdateUI()
    {
        _data = DBFManager.challengeStageLib.GetList();
        _wrap.maxIndex = Mathf.Max(0, _data.Length - 1);

        List<Transform> childList = _dataGrid.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            if (i < _data.Length)
                SetSlot(childList[i].gameObject, _data[i] as ChallengeStageLib);
            else
                NGUITools.SetActiveSelf(childList[i].gameObject, false);
        }

        _dataGrid.Reposition();
        _scrollView.ResetPosition();
    }

    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        if (realIndex < 0 || realIndex >= _data.Length)
            return;

        if (go.activeInHierarchy)
            SetSlot(go, _data[realIndex] as ChallengeStageLib);
    }

    void SetSlot(GameObject go, ChallengeStageLib data)
    {
        go.name = data.GUID.ToString();
        go.GetComponent<ModeASlot>().SetData(data, Character.ins.GetSchoolName(data.GUID - 1));
    }

    /// <summary>
    /// Bound to the slots' left and right buttons; the slot's object name is the gate id.
    /// </summary>
    public void OnSelectGate()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        UIButton btn = UIButton.current;
        int gateID = int.Parse(btn.GetComponentInParent<ModeASlot>().name);
        ChallengeStageLib gate = DBFManager.challengeStageLib.Data(gateID) as ChallengeStageLib;
        if (gate == null || gate.GUID > Character.ins.schoolLv + 1)
            return;

        int costID = gate.RequireItem.ItemID;
        int costVal = gate.RequireItem.Value;
        if (costID > 0 && !Character.CheckDelItem(costID, costVal))
        {
            if (costID == GameBase.ITEM_STAMINA)
            {
                UIShopController.instance.OpenTween(UIShopController.Type.Hp);
            }
            else
            {
                ItemBaseData item = DBFManager.itemObjLib.Data(costID) as ItemBaseData;
                UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), item.Name), 0, costVal);
            }
            return;
        }

        ChallengeNpcLib npc = PickOpponent(gate, btn.name == "_btnRight");
        PlayerPrefManager.instance.SetBattleInfo((Enum_BattleMode)_mode, gateID, npc.NpcID);
        UIFindTargetController.instance.OpenTween(costID, costVal);
        NetworkLib.instance.SendEnterStage(Character.ins.uid, gateID, npc.GUID, _mode, 0);
    }

    ChallengeNpcLib PickOpponent(ChallengeStageLib gate, bool right)
    {
        if (gate.GUID == Character.ins.schoolLv + 1)
            return DBFManager.challengeNpcLib.Data(gate.BOSS) as ChallengeNpcLib;

        if (right)
        {
            if (Character.ins.schoolLv > Character.ins.everyDayNpcs.Length)
                Character.ins.RandEveryDayStone();
            return DBFManager.challengeNpcLib.Data(Character.ins.everyDayNpcs[gate.GUID - 1]) as ChallengeNpcLib;
        }

        int total = 0;
        for (int i = 0; i < gate.Appear.Length; i++)
            total += gate.Appear[i].Weight;

        int appearIndex = NLToolLib.ToolLib.IndexByWeight(System.Array.ConvertAll(gate.Appear, x => x.Weight), Random.Range(0, Mathf.Max(1, total)));
        int npcID = appearIndex >= 0 ? gate.Appear[appearIndex].NpcID : gate.BOSS;
        return DBFManager.challengeNpcLib.Data(npcID) as ChallengeNpcLib;
    }

    public void OnBtnClick()
    {
        switch (UIButton.current.name)
        {
            case "btnBack":
                SoundManager.instance.PlayEventSound(EventSource.button_sound_back, true);
                Close();
                UIModeController.instance.OpenTween();
                break;
        }
    }
}
