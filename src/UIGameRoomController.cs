/*
 * Drives the friend-battle room screen: Open records whether this player hosts or joins, starts a
 * RoomManager connection and switches to Master mode, and Update then reacts to flags set by
 * Photon and Facebook callbacks. A host goes to gate selection once connected, and OnSelectGate
 * adds a Server component. A joiner waits for the friend list, the connection and a room list,
 * then gets a Client component. The mode field is only a request: Update compares it with
 * _lastMode and redraws once per change. Starting a battle charges a free or paid battle, then
 * runs GameStart locally and by RPC on the other player.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

using Parse;

using SimpleJson;

using Model.DBF;

using UIFrameWork;

using BelsaLix;
using BelsaLix.Socket;
using GameRoom;


public class UIGameRoomController : UIController
{
    /// <summary>
    /// TestConnection and Master show the connecting panel, Player shows the two player slots, and
    /// Room shows the room list; None draws nothing.
    /// </summary>
    public enum Mode
    {
        None,
        TestConnection,
        Master,
        Player,
        Room
    }

    private static UIGameRoomController _instance = null;
    /// <summary>
    /// Looked up from UIManager on first use and cached; a null result is looked up again on the
    /// next call.
    /// </summary>
    public static UIGameRoomController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIGameRoomController>();
            }

            return _instance;
        }
    }

    [HideInInspector]
    public Mode mode = Mode.None;
    /// <summary>
    /// Holds the mode already drawn; Init resets both fields so nothing is drawn until the next
    /// ChangeMode.
    /// </summary>
    [HideInInspector]
    public Mode _lastMode = Mode.None;

    /// <summary>
    /// Players in the room as this screen knows it; Init and a kick reset it to 1, and at 1 or less
    /// the kick button is hidden and start is disabled.
    /// </summary>
    [HideInInspector]
    public int playerCount = 1;

    /// <summary>
    /// True when this client created the room; it picks which slot shows the local player, and
    /// whether leaving closes the room or only clears it.
    /// </summary>
    private bool _host = false;
    private int _gateID;

    [SerializeField]
    private GameObject btnBack;
    [SerializeField]
    private UIKeyBinding _backBtnKeyBinding;

    [SerializeField]
    private UIButton _btnReset;
    public UIButton btnRetry;
    [SerializeField]
    public UIButton btnKick;
    [SerializeField]
    public UIButton btnStart;

    public GameObject goConnecting;
    public GameObject goMain;
    public GameObject goRoom;

    [SerializeField]
    private RoomPlayerSlot _masterSlot;
    [SerializeField]
    private RoomPlayerSlot _slaveSlot;
    [SerializeField]
    private GameObject _goWait;

    [SerializeField]
    private GameObject _goNoneRoom;

    [SerializeField]
    private UIGrid _dataGrid;
    private UIMyWrapContent _wrap;

    [SerializeField]
    private UIScrollView _scrollView;

    public UILabel lbCreateConnection;

    /// <summary>
    /// The Server or Client component added for the current session; it is destroyed in Close and
    /// EndService.
    /// </summary>
    private MonoBehaviour _mono;

    /// <summary>
    /// Set by any path, including RoomManager's sync event, and consumed once per frame in Update,
    /// so slot redraws happen on the main loop.
    /// </summary>
    [HideInInspector]
    public bool playerDirty = false;

    private PhotonView _photonView;

    void Awake()
    {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        _wrap.onInitializeItem += ItemChange;

        _photonView = GetComponent<PhotonView>();
        // A fixed view ID, the same on every client, lets this screen's PhotonView.RPC calls reach
        // the matching view on the other player.
        _photonView.viewID = 20;

        NGUITools.SetActiveSelf(goConnecting, false);
        NGUITools.SetActiveSelf(goRoom, false);
        NGUITools.SetActiveSelf(goMain, false);
        NGUITools.SetActiveSelf(btnBack, false);
    }

    /// <summary>
    /// Set by callbacks and consumed in Update: a joiner needs friend list, connection and room
    /// list before its Client is created, while a host needs only the connection.
    /// </summary>
    bool _getFriendList = false;
    bool _getRoomList = false;
    bool _connected = false;
    bool _playing = false;

    void OnDestroy()
    {
        UIEventListener.Get(btnRetry.gameObject).onClick = null;
        _wrap.onInitializeItem -= ItemChange;
    }

    void OnGetFriendList()
    {
        _getFriendList = true;
    }

    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        // Wrap callbacks can arrive before any room list exists; this return keeps roomList from
        // being indexed while it is empty.
        if (RoomManager.instance.roomList.Count <= 0)
        {
            return;
        }

        if (go.activeInHierarchy)
        {
            go.GetComponent<RoomSlot>().SetData(RoomManager.instance.roomList[realIndex]);
            UpdateButton(go.transform, realIndex);
        }
    }

    public void ChangeMode(Mode m)
    {
        mode = m;
    }

    void Update()
    {
        // Redraws only on a change, so UpdateUI runs once per transition instead of every frame.
        if (mode != _lastMode)
        {
            UpdateUI();
            _lastMode = mode;
        }

        switch (_lastMode)
        {
            case Mode.Player:
            case Mode.Room:
                {
                    // In Player or Room mode, a peer back in its initial state, as after a
                    // disconnect, sends the screen back to the connecting panel.
                    if (PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated)
                    {
                        ChangeMode(Mode.Master);
                    }
                }
                break;
        }

        if (playerDirty)
        {
            UpdatePlayerInfo();
            playerDirty = false;
        }

        // A host waits only for the connection, then hands over to gate selection; the Server is
        // added later by OnSelectGate.
        if (_host && _connected)
        {
            _connected = false;
            NGUITools.SetActiveSelf(goConnecting, false);
            UIFriendGateSelectController.instance.OpenTween();
            LoadingManager.instance.SetLoading(false);
        }
        else if (!_host && _getFriendList && _connected && _getRoomList)
        {
            // Clearing all three flags keeps a second Client from being added on the next frame.
            _mono = gameObject.AddComponent<Client>();
            _connected = false;
            _getFriendList = false;
            _getRoomList = false;
            LoadingManager.instance.SetLoading(false);
        }
    }

    /// <summary>
    /// The remote player's data goes into the slot opposite the local one: a host shows it in the
    /// slave slot, a joiner in the master slot. A host with no remote player sees the waiting
    /// marker.
    /// </summary>
    void UpdatePlayerInfo()
    {
        if (RoomManager.instance.roomPlayer != null)
        {
            if (_host)
            {
                NGUITools.SetActiveSelf(_goWait, false);
                _slaveSlot.SetData(RoomManager.instance.roomPlayer);
            }
            else
            {
                _masterSlot.SetData(RoomManager.instance.roomPlayer);
            }
        }
        else if (_host)
        {
            NGUITools.SetActiveSelf(_goWait, true);
        }

        // Kick needs a second player. Start is shown only to the host, and it stays disabled until
        // UpdatePlayerData enables it; it is forced off again whenever playerCount is 1 or less.
        NGUITools.SetActiveSelf(btnKick.gameObject, _host && playerCount > 1);
        NGUITools.SetActiveSelf(btnStart.gameObject, _host);

        if (playerCount <= 1)
        {
            btnStart.isEnabled = false;
        }
    }

    /// <summary>
    /// Out-of-range indexes are ignored. The slot's object name becomes its room index, which
    /// OnClickJoinRoom parses back to find the clicked room.
    /// </summary>
    void UpdateButton(Transform t, int idx)
    {
        if (idx < 0 || idx >= RoomManager.instance.roomList.Count)
        {
            return;
        }

        t.GetComponent<RoomSlot>().SetData(RoomManager.instance.roomList[idx]);
        t.gameObject.name = idx.ToString();
    }

    public void Init()
    {
        // Undoes a countdown left running by ResetBtnTimer: the timer label is hidden, the reset
        // icon is shown and the button is enabled again.
        NGUITools.SetActiveSelf(_btnReset.transform.FindChild("lbTime").gameObject, false);
        NGUITools.SetActiveSelf(_btnReset.transform.FindChild("uiReset").gameObject, true);
        _btnReset.isEnabled = true;

        _playing = false;

        playerCount = 1;
        // With both fields at None, Update sees no change and draws nothing until Connect sets
        // Master.
        ChangeMode(Mode.None);
        _lastMode = Mode.None;

        NGUITools.SetActiveSelf(goConnecting, false);
        NGUITools.SetActiveSelf(goRoom, false);
        NGUITools.SetActiveSelf(goMain, false);
        NGUITools.SetActiveSelf(btnBack, false);

        btnStart.isEnabled = false;
    }

    /// <summary>
    /// values[0] must be a bool, true for host and false for joiner; an empty array or another type
    /// throws. Handlers added here are removed in Close, so every Open needs a matching Close.
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();

        FBManager.instance.onGetFriendList += OnGetFriendList;

        RoomManager.instance.OnSyncPlayerData += UpdatePlayerData;

        Init();

        if ((bool)values[0])
        {
            _host = true;

            // The back key is disabled for a host while gate selection is pending; OnSelectGate
            // turns it back on.
            _backBtnKeyBinding.enabled = false;
        }
        else
        {
            _host = false;

            _backBtnKeyBinding.enabled = true;

            LoadingManager.instance.SetLoading(true);

            // The friend list result reaches OnGetFriendList, which sets the flag that Update
            // waits for.
            FBManager.instance.CallGetFBList();
        }
        Connect();
    }

    /// <summary>
    /// Also bound as the retry handler in ShowConnection, hence the GameObject parameter. Clearing
    /// _connected makes Update wait for a new OnConnectedToPhoton.
    /// </summary>
    void Connect(GameObject go = null)
    {
        lbCreateConnection.text = "建立連線中...";
        NGUITools.SetActiveSelf(btnRetry.gameObject, false);

        _connected = false;

        RoomManager.instance.Connect();

        LoadingManager.instance.SetLoading(true);

        ChangeMode(Mode.Master);
    }

    public override void Close()
    {
        DestroyImmediate(_mono);

        FBManager.instance.onGetFriendList -= OnGetFriendList;

#region Event

        RoomManager.instance.OnSyncPlayerData -= UpdatePlayerData;

#endregion

        // Cleared so that a later Open does not act on callbacks from this session.
        _connected = false;
        _getRoomList = false;

        base.Close();
    }

    /// <summary>
    /// The pressed button's object name picks the role; any other name keeps the previous _host. A
    /// host hides this screen and opens gate selection, while a joiner gets its Client at once.
    /// </summary>
    public void ServerOrClient()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);

        switch (UIButton.current.name)
        {
            case "btnCreateRoom":
                {
                    _host = true;
                }
                break;
            case "btnJoinRoom":
                {
                    _host = false;
                }
                break;
        }

        if (_host)
        {
            _backBtnKeyBinding.enabled = false;

            UIFriendGateSelectController.instance.OpenTween();
            NGUITools.SetActiveSelf(gameObject, false);
        }
        else
        {
            _mono = gameObject.AddComponent<Client>();
        }
    }

    public void OnSelectGate(int gateID)
    {
        _backBtnKeyBinding.enabled = true;

        // -1 means gate selection ended without a choice, so no Server is created; otherwise the
        // gate is kept for SendEnterStage in GameStart.
        if (gateID == -1)
        {
            return;
        }

        _gateID = gateID;

        _mono = gameObject.AddComponent<Server>();
    }

    public void UpdateUI()
    {
        switch (mode)
        {
            case Mode.TestConnection:
            case Mode.Master:
                {
                    ShowConnection();
                }
                break;
            case Mode.Player:
                {
                    ShowPlayer();
                }
                break;
            case Mode.Room:
                {
                    ShowRoom();
                }
                break;
        }
    }

    public void ShowConnection()
    {
        // Rebound every time this panel shows, so retry always calls Connect.
        UIEventListener.Get(btnRetry.gameObject).onClick = Connect;

        NGUITools.SetActiveSelf(goConnecting, true);
        NGUITools.SetActiveSelf(goRoom, false);
        NGUITools.SetActiveSelf(goMain, false);
        NGUITools.SetActiveSelf(btnBack, false);

        goConnecting.GetComponentInChildren<UILabel>().text = (mode == Mode.TestConnection) ? "測試網路環境中" : "建立連線中...";
    }

    /// <summary>
    /// Builds the local player's record from Character. Win rate is stored in thousandths, so 0.625
    /// becomes 625, and a character with no NPC record counts as level 1.
    /// </summary>
    public void ShowPlayer()
    {
        _playing = false;

        var player = new RoomPlayer();

        NGUITools.SetActiveSelf(_goWait, true);

        NGUITools.SetActiveSelf(goConnecting, false);
        NGUITools.SetActiveSelf(goRoom, false);
        NGUITools.SetActiveSelf(goMain, true);
        NGUITools.SetActiveSelf(btnBack, false);

        player.playerLv = Character.ins.lv;
        player.charID = Character.ins.charID;
        player.playerName = Character.ins.shortPlayName;
        player.schoolLv = Character.ins.schoolLv;
        player.schoolName = Character.ins.schoolName;
        player.winRateThousandth = Mathf.RoundToInt(Character.ins.winRate * 1000);
        player.fbID = FB.UserId;

        var npc = Character.GetNpc(player.charID);
        player.charLv = (npc == null) ? 1 : npc.lv;
        player.skillPower = Character.GetSkillPower(player.charID);

        // A host shows itself in the master slot; a joiner shows itself in the slave slot and
        // never shows the waiting marker.
        if (_host)
        {
            _masterSlot.SetData(player);
        }
        else
        {
            _slaveSlot.SetData(player);
            NGUITools.SetActiveSelf(_goWait, false);
        }

        // Lets Update's UpdatePlayerInfo fill the remote slot and the buttons on the next frame.
        playerDirty = true;
    }

    void ShowRoom()
    {
        NGUITools.SetActiveSelf(goConnecting, false);
        NGUITools.SetActiveSelf(goRoom.gameObject, true);
        NGUITools.SetActiveSelf(goMain, false);
        NGUITools.SetActiveSelf(btnBack, false);

        SetRoom();
    }

    public void SetRoom()
    {
        // Keeps the wrap at five or more positions even with fewer rooms: with 2 rooms maxIndex is
        // 4, and with 10 rooms it is 9.
        _wrap.maxIndex = Mathf.Max(4, RoomManager.instance.roomList.Count - 1);

        var childs = _dataGrid.GetChildList();
        Transform t = null;
        for (int i = 0; i < childs.Count; i++)
        {
            t = childs[i];
            if (i < RoomManager.instance.roomList.Count)
            {
                NGUITools.SetActiveSelf(t.gameObject, true);
                UpdateButton(t, i);
                continue;
            }

            NGUITools.SetActiveSelf(t.gameObject, false);
        }

        // The empty-list marker shows only when there are no rooms at all.
        NGUITools.SetActiveSelf(_goNoneRoom, RoomManager.instance.roomList.Count == 0);

        // Lays out the grid after the children are toggled, then resets the scroll so the list
        // starts from its beginning.
        _dataGrid.Reposition();
        _scrollView.ResetPosition();
    }
    
    #region UI

    public void OnClickResetRoom()
    {
        // UIButton.current is read now, during the click, because the coroutine runs later, after
        // it has changed.
        UIButton btn = UIButton.current;

        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);

        RoomManager.instance.RequestRoom();
        StartCoroutine(ResetBtnTimer(btn));
    }

    /// <summary>
    /// Shows loading for half a second while the room list arrives, then redraws and locks the
    /// button through a 5-to-1 countdown of one second per step.
    /// </summary>
    IEnumerator ResetBtnTimer(UIButton btn)
    {
        LoadingManager.instance.SetLoading(true);
        // wait for RPC invoke
        yield return new WaitForSeconds(0.5f);
        LoadingManager.instance.SetLoading(false);

        SetRoom();
        var goReset = btn.transform.FindChild("uiReset").gameObject;
        var lbTime = btn.transform.FindChild("lbTime").GetComponent<UILabel>();

        NGUITools.SetActiveSelf(lbTime.gameObject, true);
        NGUITools.SetActiveSelf(goReset, false);

        btn.isEnabled = false;

        int i = 5;
        while (i > 0)
        {
            lbTime.text = i.ToString();
            yield return new WaitForSeconds(1f);
            i--;
        }

        NGUITools.SetActiveSelf(goReset, true);
        NGUITools.SetActiveSelf(lbTime.gameObject, false);

        btn.isEnabled = true;
    }

    /// <summary>
    /// The slot name is its room index, set in UpdateButton; a non-numeric name makes int.Parse
    /// throw.
    /// </summary>
    public void OnClickJoinRoom()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);

        var idx = int.Parse(UIButton.current.name);
        if (idx < 0 || idx >= RoomManager.instance.roomList.Count)
        {
            return;
        }

        var room = RoomManager.instance.roomList[idx];

        // The room's "json" property must decode to string pairs holding "stage" and "fbID"; a
        // missing key throws.
        var data = (string)room.customProperties["json"];
        var jsonData = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(data);

        var question = string.Format("確定加入{0}?", room.name);
        var gateID = int.Parse(jsonData["stage"]);

        // Checks run in order and only the first failure is shown: own room, then full room, then
        // a gate above schoolLv. For example, gate 3 with schoolLv 2 is refused.
        var message = string.Empty;
        if (jsonData["fbID"] == FB.UserId)
        {
            message = "你無法加入自己的房間";
        }
        else if (room.maxPlayers <= room.playerCount)
        {
            message = "玩家已滿";
        }
        else if (gateID > Character.ins.schoolLv)
        {
            message = "學力不足";
        }

        if (!string.IsNullOrEmpty(message))
        {
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, message);
        }
        else
        {
            _gateID = gateID;
            // On confirm, the dialog calls OnConfirm on _mono, the Client added for a joiner, and
            // passes the room index.
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, question, "OnConfirm", _mono, idx);
        }
    }

    public void OnAniEnd()
    {
        // Only the end of the CloseUI clip ends the session; other clips on this screen are
        // ignored.
        if(UIPlayAnimation.current.clipName != "CloseUI")
        {
            return;
        }
        EndService();
    }

    /// <summary>
    /// Runs on RoomManager's player sync: it requests a slot redraw and allows the host to start.
    /// </summary>
    public void UpdatePlayerData()
    {
        playerDirty = true;
        btnStart.isEnabled = true;
    }

    public void OnBackClick()
    {
        switch (mode)
        {
            case Mode.Player:
            case Mode.Room:
                {
                    EndService();
                }
                break;
        }
    }
    private void EndService()
    {
        // GameStart sets _playing before CloseTween, so the close animation's OnAniEnd does not
        // tear down a battle that has begun.
        if (_playing)
        {
            return;
        }

        if (_host)
        {
            RoomManager.instance.CloseRoom();
        }
        else
        {
            RoomManager.instance.ClearRoom();
        }

        // The room is closed or cleared first, then the role component is destroyed, and the
        // disconnect comes last.
        DestroyImmediate(_mono);

        RoomManager.instance.Disconnect();
    }


    public void OnClickKickBtn()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);

        RoomManager.instance.KickPlayer();
        // With the count back at 1, the next UpdatePlayerInfo hides kick and disables start.
        playerCount = 1;
        playerDirty = true;
    }

    public void OnBtnStartClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);

        // Once friendBattleCount reaches FreeFriendBattle, the price comes from buyFriendBattleLib
        // row count+1, or from its last row when the table runs out. With 3 free and 3 used, row 4
        // is charged.
        var configLib = DBFManager.configLib.Data(1) as ConfigLib;
        if (Character.ins.friendBattleCount >= configLib.FreeFriendBattle)
        {
            var message = string.Empty;
            var title = StrUtil.instance.Get(666);

            var data = DBFManager.buyFriendBattleLib.Data(Character.ins.friendBattleCount + 1) as BuyBattleCountLib;
            if (data == null)
            {
                data = DBFManager.buyFriendBattleLib.Last as BuyBattleCountLib;
            }

            message = "免費次數已滿，繼續將花費";

            // The payment dialog reports the choice to OnConfirmBattleMax on this controller.
            UIPayItemDialogController.instance.OpenTween(message, title, 0, data.Pay.Value, 0, 0, "OnConfirmBattleMax", this);

            return;
        }

        // A free battle is counted, then started here and on the other client by RPC.
        Character.ins.friendBattleCount++;
        GameStart();
        _photonView.RPC("GameStart", PhotonTargets.Others);
    }

    private void OnConfirmBattleMax(DialogOption.OptionType option)
    {
        if (option == DialogOption.OptionType.Cancel)
        {
            return;
        }

        // The price is looked up again the same way as in OnBtnStartClick, so the amount charged
        // matches the one shown.
        var data = DBFManager.buyFriendBattleLib.Data(Character.ins.friendBattleCount + 1) as BuyBattleCountLib;
        if (data == null)
        {
            data = DBFManager.buyFriendBattleLib.Last as BuyBattleCountLib;
        }

        // If the items cannot be taken, a dialog naming the item and the price opens and nothing
        // starts; otherwise the battle is counted, paid for and started on both clients.
        if (!Character.CheckDelItem(data.Pay.ItemID, data.Pay.Value))
        {
            var itemBaseData = DBFManager.itemObjLib.Data(data.Pay.ItemID) as ItemBaseData;
            var noteText = string.Format(StrUtil.instance.Get(100001), itemBaseData.Name);
            UICashFlowDialogController.instance.OpenTween(noteText, 0, data.Pay.Value);
        }
        else
        {
            Character.ins.friendBattleCount++;
            Character.DelItem(data.Pay.ItemID, data.Pay.Value);
            GameStart();
            _photonView.RPC("GameStart", PhotonTargets.Others);
        }
    }

    /// <summary>
    /// Runs on both clients, locally and by RPC. The master client hides the room from the list,
    /// and _playing is set before CloseTween so EndService ignores the close animation.
    /// </summary>
    [PunRPC]
    void GameStart()
    {
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.visible = false;
        }

        RoomManager.instance.GameStart();
        _playing = true;
        CloseTween();
        // The last argument is 1 on the master client and 0 on the other.
        NetworkLib.instance.SendEnterStage(Character.ins.uid, _gateID, 0, (int)Enum_BattleMode.ModeE, PhotonNetwork.isMasterClient ? 1 : 0);

        // Battle info takes gate and character from RoomManager's roomPlayer, the remote player.
        PlayerPrefManager.instance.SetBattleInfo(Enum_BattleMode.ModeE, RoomManager.instance.roomPlayer.gateID, RoomManager.instance.roomPlayer.charID);

        UIFindTargetController.instance.OpenTween();
    }

    #endregion

    #region Event

    /// <summary>
    /// Both failure callbacks show the same message and bring back the retry button, which
    /// ShowConnection bound to Connect.
    /// </summary>
    void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        lbCreateConnection.text = "建立連線失敗\n請檢查您的連線環境...";
        NGUITools.SetActiveSelf(btnRetry.gameObject, true);
    }


    void OnConnectionFail(DisconnectCause cause)
    {
        lbCreateConnection.text = "建立連線失敗\n請檢查您的連線環境...";
        NGUITools.SetActiveSelf(btnRetry.gameObject, true);
    }

    /// <summary>
    /// Consumed by Update, which hands over to gate selection or the Client and then clears it.
    /// </summary>
    void OnConnectedToPhoton()
    {
        _connected = true;
    }

    void OnDisconnectedFromPhoton()
    {
        Debug.Log("Disconnect");
    }

    /// <summary>
    /// Needed only by a joiner; Update waits for it before adding the Client.
    /// </summary>
    void OnReceivedRoomListUpdate()
    {
        _getRoomList = true;
    }

    #endregion

}
