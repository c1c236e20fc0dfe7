/*
 * Drives the expedition screens, keeping one panel open at a time. ChangeMode only records the
 * target screen; the next Update closes the panel of the last applied mode, opens the new one,
 * sets the background and marks a tween as running. selectMode records whether the team flow
 * creates, joins or directly joins a room. Team invites pass through dialogs that check access,
 * stamina and coin before entering Connecting.
 */
using System;
using System.Collections.Generic;
using GameCommon;
using GameRoom;
using LitJson;
using Model.DBF;
using BelsaLix.Socket;
using UIFrameWork;
using UnityEngine;

public class UIExpeditionController : UIController {
    public enum Mode {
        None = -1,
        Menu,		// 選單
        Connecting,	// 配對中
        Stage,		// 關卡
        Room,		// 房間
        RoomList,	// 房間列表
        NpcSelect,	// NPC選單
        FriendSelect,	// 好友選單
        Shop	// 商店
    }

    /// <summary>
    /// None means no team action is pending, so OnGetFriendList does nothing; Open resets it to
    /// None.
    /// </summary>
    public enum SelectMode {
        None = 0,
        Create,		// 創建
        Join,		// 加入
        DirectJoin	// 直接加入
    }

    /// <summary>
    /// _mode is the requested screen and _lastMode the one whose panel is open; Update switches
    /// panels while they differ.
    /// </summary>
    private Mode _mode;
    [SerializeField]
    private TeamPlay.Menu _menu;
    public TeamPlay.Stage stage;
    [SerializeField]
    private TeamPlay.Room _room;
    [SerializeField]
    private TeamPlay.RoomList _roomList;
    [SerializeField]
    private TeamPlay.NpcSelect _npcSelect;
    [SerializeField]
    private TeamPlay.Connecting _connecting;
    [SerializeField]
    private TeamPlay.FriendSelect _friendSelect;
    public TeamPlay.Shop shop;
    public SelectMode selectMode = SelectMode.Create;

    /// <summary>
    /// Set true by Update on each screen switch and cleared by OpenTweenEnd.
    /// </summary>
    private bool _tweening = false;
    public bool tweening { get { return _tweening; } }

    private Mode _lastMode = Mode.None;

    #region Static Object Instance
    private static UIExpeditionController _instance = null;
    public static UIExpeditionController instance {
        get {
            if (_instance == null) {
                _instance = UIManager.instance.GetUI<UIExpeditionController>();
            }
            return _instance;
        }
    }
    #endregion

    #region UI OpenTween
    /// <summary>
    /// With fewer than two values the screen is Menu and the expedition type is unchanged;
    /// otherwise values[0] must be a Mode and values[1] an ExpeditionType, or the casts throw.
    /// </summary>
    public override void Open(params object[] values) {
        base.Open();
        Mode mode = Mode.Menu;
        if (values.Length >= 2) {
            mode = (Mode)values[0];
            Character.ins.expeditionInfo.type = (Character.ExpeditionType)values[1];
        }
        if (mode == Mode.Menu) _menu.Open();
        NGUITools.SetActiveSelf(stage.gameObject, mode == Mode.Stage);

        NGUITools.SetActiveSelf(_connecting.gameObject, false);
        NGUITools.SetActiveSelf(_room.gameObject, false);
        NGUITools.SetActiveSelf(_roomList.gameObject, false);
        NGUITools.SetActiveSelf(shop.gameObject, false);
        NGUITools.SetActiveSelf(_npcSelect.gameObject, false);
        NGUITools.SetActiveSelf(_friendSelect.gameObject, false);

        selectMode = SelectMode.None;

        _mode = mode;
        // _lastMode becomes Menu whatever was asked. Asking for Stage makes the next Update close
        // the menu and open stage, while Menu causes no switch because the menu was opened above.
        _lastMode = Mode.Menu;
    }

    public override void Close() {
        base.Close();
    }

    /// <summary>
    /// Advances an active tutorial, clears tweening and releases the mouse lock that Update took
    /// when the tutorial is stopped.
    /// </summary>
    public void OpenTweenEnd() {
        if (TutorialManager.instance.isActive) {
            TutorialManager.instance.NextFrame();
        }
        _tweening = false;
        if (TutorialManager.instance.tutorialStop) {
            MouseLocker.instance.SetMouseLock(false);
        }
    }

    public void OnGetFriendList() {
        // Ignored while selectMode is None, which Open sets; OnPlayEnd sets Create or Join before
        // asking for the friend list.
        if (selectMode == SelectMode.None) {
            return;
        }
        LoadingManager.instance.SetLoading(false);

        //因為都是team模式，移到這裡
        Character.ins.expeditionInfo.type = Character.ExpeditionType.Team;
        instance.ChangeMode(Mode.Connecting);
    }

    #endregion
    #region Button Callback
    public void OnPlayEnd() {
        UIPlayAnimation pa = UIPlayAnimation.current;
        // The team is cleared on every button, before the button name is checked.
        Character.ins.ClearTeam();
        switch (pa.name) {
            // 進入程度選擇
            case "btnSelf":
                Character.ins.expeditionInfo.type = Character.ExpeditionType.Personal;
                ChangeMode(Mode.Stage);
                break;
            // 隊伍模式 - 創建
            case "btnCreate":
                // The screen does not change here; OnGetFriendList moves to Connecting once
                // selectMode is no longer None.
                selectMode = SelectMode.Create;
                if (!CheckFB()) return;
                break;
            // 隊伍模式 - 加入
            case "btnJoin":
                selectMode = SelectMode.Join;
                if (!CheckFB()) return;
                break;
            // 進入商店
            case "btnStore":
                ChangeMode(Mode.Shop);
                break;
            default:
                break;
        }
    }
    #endregion
    #region FB Callback
    private bool CheckFB() {
        // When not logged in, the UI closes, a confirm dialog opens and false is returned;
        // otherwise loading shows and the friend list is requested.
        if (!FB.IsLoggedIn) {
            instance.Close();
            UIDialogController.instance.OpenTween(
                UIDialogController.DialogType.OKCancel,
                StrUtil.instance.Get(1701),
                "OnConfirm", this);
            return false;
        }

        LoadingManager.instance.SetLoading(true);
        FBManager.instance.CallGetFBList();
        return true;
    }

    public void OnConfirm(DialogOption.OptionType option) {
        // Either answer reopens the screen, which resets it to Menu and clears selectMode, so
        // Create or Join must be pressed again; OK also opens settings.
        instance.Open();
        if (option == DialogOption.OptionType.Cancel) return;
        UISettingController.instance.OpenTween();
    }
    #endregion
    #region Tools
    /// <summary>
    /// Only stores the request, so of two calls in one frame only the last mode opens.
    /// </summary>
    public void ChangeMode(Mode mode) {
        _mode = mode;
    }

    #endregion

    #region tool
    void Update() {
        // The old panel closes before the new one opens, and _lastMode is updated last so the Room
        // case can still see the previous mode.
        if (_lastMode != _mode) {
            switch (_lastMode) {
                case Mode.Menu:
                    _menu.Close();
                    break;
                case Mode.Connecting:
                    _connecting.Close();
                    break;
                case Mode.Stage:
                    stage.Close();
                    break;
                case Mode.Room:
                    _room.Close();
                    break;
                case Mode.RoomList:
                    _roomList.Close();
                    break;
                case Mode.NpcSelect:
                    _npcSelect.Close();
                    break;
                case Mode.FriendSelect:
                    _friendSelect.Close();
                    break;
                case Mode.Shop:
                    shop.Close();
                    break;
                default:
                    break;
            }

            switch (_mode) {
                case Mode.Menu:
                    if (GameMain_Main.instance!=null)
                        GameMain_Main.instance.SetBG(GameMain_Main.BgType.Main);
                    _menu.Open();
                    break;
                case Mode.Connecting:
                    _connecting.Open();
                    break;
                case Mode.Stage:
                    if (GameMain_Main.instance != null) {
                        if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal)
                            GameMain_Main.instance.SetBG(GameMain_Main.BgType.Personal);
                        if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
                            GameMain_Main.instance.SetBG(GameMain_Main.BgType.TeamBG);
                    }
                    stage.Open();
                    break;
                case Mode.Room:
                    if (GameMain_Main.instance != null && Character.ins.expeditionInfo.type == Character.ExpeditionType.Team) {
                        GameMain_Main.instance.SetBG(GameMain_Main.BgType.TeamBG);
                    }                    
                    // Coming from Stage opens the room with false; any other route uses the
                    // default argument.
                    if (_lastMode == Mode.Stage) {
                        _room.Open(false);
                    }
                    else {
                        _room.Open();
                    }
                    break;
                case Mode.RoomList:
                    if (GameMain_Main.instance != null && Character.ins.expeditionInfo.type == Character.ExpeditionType.Team) {
                        GameMain_Main.instance.SetBG(GameMain_Main.BgType.TeamBG);
                    }       
                    _roomList.Open();
                    break;
                case Mode.Shop:
                    shop.Open();
                    break;
                case Mode.NpcSelect:
                    _npcSelect.Open();
                    break;
                case Mode.FriendSelect:
                    _friendSelect.Open();
                    break;
                default:
                    break;
            }

            // Each switch starts a tween; the mouse is locked only while the tutorial is stopped,
            // and OpenTweenEnd unlocks it under the same condition.
            _tweening = true;
            if (TutorialManager.instance.tutorialStop) {
                MouseLocker.instance.SetMouseLock(true);
            }
            _lastMode = _mode;
        }
    }
    #endregion

    //打開邀請訊息盒
    public void OpenInviteDialog(Dictionary<string, object> args)
    {
        if (args == null)
        {
            return;
        }

        // param holds JSON with roomName, playName and stageId; stageId is parsed to int because
        // OnCallBack unboxes param[1] as an int.
        JsonData data = LitJson.JsonMapper.ToObject(args["param"].ToString());
        string roomName = data["roomName"].ToString();
        string playName = data["playName"].ToString();
        int stageId = Convert.ToInt32(data["stageId"].ToString());
        var content = string.Format(StrUtil.instance.Get(1717), playName);
        UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, content, "OnCallBack", this, new object[] { roomName, stageId });
    }

    private void OnCallBack(DialogOption.OptionType option, params object[] param)
    {
        if (option != DialogOption.OptionType.OK)
        {
            return;
        }
        string roomName = param[0].ToString();
        int sid = (int)param[1];

        // Any current activity can grant either benefit, combined by OR: Preferential[1] waives
        // the stamina check and HP cost, and Preferential[0] the coin check and coin cost.
        bool hasTeamTimeItem = false;
        bool hasTeamActionItem = false;
        var currentActivityList = ActivityTimeManager.instance.GetNowActivity();
        for (var i = 0; i < currentActivityList.Count; i++)
        {
            hasTeamTimeItem |= currentActivityList[i].Preferential[1];
            hasTeamActionItem |= currentActivityList[i].Preferential[0];
        }

        //檢查權限
        if (!Character.ins.CheckJoinStage(sid))
        {
            // Access is checked first, then stamina, then coin; the first failure shows its dialog
            // and ends the join.
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1724));
            return;
        }

        //負重計算失敗
        if (!hasTeamTimeItem && !Character.CheckIntoStage_Stamina(sid))
        {
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, StrUtil.instance.Get(668), "OnConfirmToShop", this);
            return;
        }

        //檢查金幣不足
        if (!hasTeamActionItem && !Character.CheckIntoStage_Cost(sid))
        {
            AnabasisStageLib stageLib = DBFManager.teamPlayStageLib.Data(sid) as AnabasisStageLib;
            ItemBaseData itemData = DBFManager.itemObjLib.Data(GameBase.ITEM_COIN) as ItemBaseData;

            UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), itemData.Name), stageLib.RequireCoin, 0);
            return;
        }

        AnabasisStageLib stageData = DBFManager.teamPlayStageLib.Data(sid) as AnabasisStageLib;

        var typeTex = StrUtil.instance.Get(1732);
        var condi = hasTeamTimeItem ? StrUtil.instance.Get(100007) : StrUtil.instance.Get(1733);
        // If either benefit is missing, a payment dialog lists only the unwaived costs (coin
        // benefit alone asks 0 coin and RequireHp HP), and OnConfirmKeepPlay joins; with both, the
        // join happens here.
        if (!hasTeamActionItem || !hasTeamTimeItem)
        {
            UIPayItemDialogController.instance.OpenTween(typeTex, condi, hasTeamActionItem ? 0 : stageData.RequireCoin, 0, hasTeamTimeItem ? 0 : stageData.RequireHp, 0, "OnConfirmKeepPlay", this, new object[] { roomName, sid });
        } else {
            UIManager.instance.CloseAllUI();
            // Open resets selectMode to None and the mode to Menu, so ChangeMode and DirectJoin
            // must follow it; the connecting panel gets the room name to join.
            Open();
            ChangeMode(UIExpeditionController.Mode.Connecting);
            Character.ins.expeditionInfo.type = Character.ExpeditionType.Team;
            Character.ins.expeditionInfo.targetStageID = (int)param[1];

            selectMode = SelectMode.DirectJoin;
            _connecting.directJoinRoomName = roomName;
        }
    }

    public void OnConfirmToShop(DialogOption.OptionType option) {
        if (option != DialogOption.OptionType.OK) return;
        UIShopController.instance.OpenTween(UIShopController.Type.Hp);
    }

    public void OnConfirmKeepPlay(DialogOption.OptionType option, params object[] param)
    {
        if (option != DialogOption.OptionType.OK)
        {
            return;
        }
        string roomName = param[0].ToString();
        // Same steps, in the same order, as the both-benefits branch of OnCallBack.
        UIManager.instance.CloseAllUI();
        Open();
        ChangeMode(UIExpeditionController.Mode.Connecting);
        Character.ins.expeditionInfo.type = Character.ExpeditionType.Team;
        Character.ins.expeditionInfo.targetStageID = (int)param[1];

        selectMode = SelectMode.DirectJoin;
        _connecting.directJoinRoomName = roomName;
    }

    /// <summary>
    /// These methods forward room events to the room panel.
    /// </summary>
    public void UpdateReadyStatus(string fbID, bool ready) {
        _room.UpdateSlotReadyStatus(fbID, ready);
    }

    public void ChangeRoomType(bool forAll) {
        _room.ChangeRoomType(forAll);
    }

    public void SynsRoomCustomComment(string comment) {
        _room.SynsRoomCustomComment(comment);
    }

    public void EnterStageCallBack() {
        _room.GoStart();    
    }
}
