/*
 * Runs the screen for one expedition battle, where a team of players answers questions against a
 * stage boss using a number grid, line links, skills and multi-segment HP bars. Open takes the
 * stage id, loads that stage's difficulty weights, builds the Team and the boss BattlePlayer with
 * their models, names and dialogue, then adds a BattleMode component and wires the quit button to
 * it; the public coroutines here play each step's effects. Update eases the HP bars toward targets
 * written by SetHp and scans idle teammates reported through Photon RPCs. GameEnd stops the battle
 * and captures a GameInfo, which OnTweenEnd turns into bonus-adjusted rewards and ProcGameEnd
 * grants. Being away for more than 20 seconds of server time makes the local player give up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UIFrameWork;
using GamePlay;
using Expedition.Battle;
using Model.DBF;
using BelsaLix;
using BelsaLix.Socket.Team;

//遠征對戰系統
public class UIExpeditionBattleController : UIController
{
    /// <summary>
    /// Filled lazily by the instance property from UIManager and cached there; it stays null until
    /// first access.
    /// </summary>
    private static UIExpeditionBattleController _instance = null;
    //答題
    public QuestionPlay questionPlay;
    
    //題庫類型
    public DiffcultLib diffcultLib;

    //隨機種子
    [HideInInspector]
    public System.Random random = new System.Random();

    #region GameInfo, Serialize, Public Property...
    //戰鬥GameInfo
    public class GameInfo
    {
        /// <summary>
        /// A value of 1 is the case OnTweenEnd rewards and the case ProcGameEnd uses to mark the
        /// stage as passed.
        /// </summary>
        public int winSide;                 //勝利方             
        public int costCoin;                //金幣消耗量
        public int winCoin;                 //贏得金幣
        public int exp;                     //經驗          
        /// <summary>
        /// Used as the index into GetWinTimsBonus's table when coin rewards are computed in
        /// OnTweenEnd.
        /// </summary>
        public int winTimes;                    //連續答對次數
        public int schoolPoint;             //貢獻
        public int stoneNpcID;                  //石化的NPC ID
    }
    /// <summary>
    /// Filled only by GameEnd from mode.GameInfo(). OnTweenEnd and ProcGameEnd read and rewrite it,
    /// so they must run after GameEnd.
    /// </summary>
    private GameInfo _gameInfo;
    /// <summary>
    /// Stays -1 until Open reads values[0]. Every stage table lookup in this class (boss prefab,
    /// boss name, difficulty, rewards, skill round) is keyed by it.
    /// </summary>
    private int _stageID = -1;

    //玩家Grid
    [SerializeField]
    private UIGrid _myGrid;

    [SerializeField]
    private Transform _LeftLines;

    [SerializeField]
    private GameObject _toggleNum;

    [SerializeField]
    private UIPlayTween _ptShaekScreen;
    #endregion

    //剩餘時間文字
    public UILabel lbLeftToggleTime;

    //特殊技能回合文字
    public UILabel lbBossSkillRounds;

    //對戰結束
    public GameObject goBattleEnd;

    public UILabel lbName1P;
    public UILabel lbName2P;
 
    //1P的HP Bar
    public UIProgressBar[] pbHp1P;
    //2P的HP Bar
    public UIProgressBar[] pbHp2P;

    //1P的虛血 Bar
    public UIProgressBar[] pbRedHp1P;
    //2P的虛血 Bar
    public UIProgressBar[] pbRedHp2P;

    //1P玩家單一戰鬥訊息
    public BattleInfo battleInfo1P;
    //2P玩家單一戰鬥訊息
    public BattleInfo battleInfo2P;

    //時間盤
    public TimeCircle timeCircle;

    //1P的特效控制
    public EffectControl effectCtrl1P;
    //2P的特效控制
    public EffectControl effectCtrl2P;

    //1P的NPC模型
    public GameObject npc1P;
    //2P的NPC模型
    public GameObject npc2P;

    //換人模型容器
    [SerializeField]
    private GameObject _goChangeNpc;

    //下一個出場的NPC
    [SerializeField]
    private UIGrid _nextNpcGrid;
    
    //1P的Animator(代表技能及像)
    [HideInInspector]
    public Animator npcAnimator1P;

    //2P的Animator(代表技能及像)
    [HideInInspector]
    public Animator npcAnimator2P;

    //1P的Panel
    [HideInInspector]
    public UIPanel npcPanel1P;

    //2P的Panel
    [HideInInspector]
    public UIPanel npcPanel2P;

    //1P的鑲金邊
    public GameObject RightLight1P;

    //2P的鑲金邊
    public GameObject RightLight2P;

    //是否為聯網模式
    public bool onlineMode
    {
        get
        {
            // Online mode means only that the client is in a Photon room. It decides whether saved
            // settings are read in Open and how the 1P name is found.
            return PhotonNetwork.inRoom;
        }
    }

    //戰鬥區分
    public BattleMode mode
    {
        get { return _battleMode; }
    }


    /// <summary>
    /// 1P玩家
    /// </summary>
    public virtual BattlePlayer player1P
    {
        // Whichever team member is current. It changes after team.ChangePlayer in NextPlayerProc,
        // so a BattlePlayer captured before that call refers to the previous player.
        get { return team.nowPlayer; } 
    }

    private BattlePlayer _boss;
    /// <summary>
    /// 2P玩家
    /// </summary>
    public virtual BattlePlayer player2P
    {
        get { return _boss; }
    }

    PhotonView _networkView;
    
    //隊伍
    [HideInInspector]
    public Team team;
    
    //是否遊戲開始
    [HideInInspector]
    public bool QAStart;
    
    //是否遊戲結束
    [HideInInspector]
    public bool _gameEnd;

    //1P HP狀態
    private float _hp1PVal;
    /// <summary>
    /// Each pair is a target value (Val, written by SetHp) and a displayed value (Old) that Update
    /// eases toward the target every frame.
    /// </summary>
    private float _hp1POld;
    //2P HP狀態
    private float _hp2PVal;
    private float _hp2POld;

    /// <summary>
    /// Trailing red-bar values. Update moves them toward the displayed HP, not toward the target.
    /// </summary>
    private float _hpRed1POld;
    private float _hpRed2POld;

    //Boss技能發動回合
    public int BossUseSkillRound
    {
        get
        {
            var anaStageLib = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
            // Falls back to 1 when the stage id does not resolve to an AnabasisStageLib.
            return anaStageLib != null ? anaStageLib.Boss.RoundsAttack : 1;
        }
    }
    
    private Vector3 _shaekScreenPosition;
    
    //生成難度表
    private void GenDiffcultLib()
    {
        AnabasisStageLib asl = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
        // A stage id that does not resolve throws here, so Open stops before any players are
        // built. The difficulty row chosen by the stage's Degree supplies the weights PickQuestion
        // draws from.
        if (asl == null) throw new Exception("wrong stage");
        diffcultLib = DBFManager.diffcultLib.Data(asl.Degree) as DiffcultLib;
    }
    
    //是否更新時間
    [HideInInspector]
    public bool updateTime;    
    
    //震動使用
    [HideInInspector]
    public bool vibrate;
    /// <summary>
    /// Passed to GetSentences for the team's lines. It becomes true when the saved
    /// ConversationDefault setting reads "False", and it is true whenever settings are not read.
    /// </summary>
    bool _custom;
    
    public static UIExpeditionBattleController instance
    {
        get { 
            // The first access looks the controller up through UIManager; later accesses return
            // the cached reference.
            if(_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIExpeditionBattleController>();
            }
            return _instance; 
        }
    }

    //顯示Chat
    protected bool _showChat = true;

    //是否為焦點
    bool _focus1P = true;

    //離開時刻
    [HideInInspector]
    public long leaveTimeTick;
    long _backTimeTick;

    //是否為教學
    [HideInInspector]
    public bool tutorial;
    #region Unity Motion..
    void Awake()
    {
        // The server-time callback is subscribed for the object's lifetime and removed in
        // OnDestroy. The two must stay paired, or time syncs would keep reaching a destroyed
        // controller.
        _networkView = GetComponent<PhotonView>();
        NLServerTime.ins.onSyncTime += SyncTimeCallBack;
    }

    void OnDestroy()
    {
        NLServerTime.ins.onSyncTime -= SyncTimeCallBack;
        // Clears the click handler that Open pointed at the BattleMode component.
        UIEventListener.Get(_btnDirectQuit.gameObject).onClick = null;
    }
    //開啟
    public override void Open(params object[] values)
    {
        base.Open();
        NGUITools.SetActiveSelf(battleInfo1P.gameObject, false);
        NGUITools.SetActiveSelf(battleInfo2P.gameObject, false);

        //進入關卡, 設定難度
        SetTTTVisible(false);
        // values[0] must be a boxed int stage id. It is set before GenDiffcultLib and before every
        // later stage lookup in this method.
        _stageID = (int)values[0];
        GenDiffcultLib();
        // Only personal expeditions run the tutorial check. On the team path the tutorial flag
        // keeps whatever value it already had.
        if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal)
        {
            TutorialManager.instance.CheckExpeditionBattleTutorial();
            tutorial = TutorialManager.instance.isActive;
        }

        // The round length passed to BattleMode and shown on the time circle label.
        int roundTime = 10;

        //讀取設定
        LitJson.JsonData json = PlayerPrefManager.instance.GetSetting();
        // Saved settings count only offline and only when a "Conversation" key exists; values are
        // compared with the text "True"/"False". Online, or with no saved key, vibration is off,
        // chat is shown and custom lines are used.
        if (json.Keys.Contains("Conversation") && !onlineMode)
        {
            vibrate = json["Vibrate"].ToString() == "True";
            _showChat = json["Conversation"].ToString() == "True";
            _custom = json["ConversationDefault"].ToString() == "False";
        }
        else
        {
            vibrate = false;
            _showChat = true;
            _custom = true;
        }

        // Keeps the unscaled shake offset so ShakeScreen can restore it after it multiplies the
        // tween target.
        _shaekScreenPosition = _ptShaekScreen.tweenTarget.GetComponent<TweenPosition>().to;

        // Order matters here. Players must exist before names, models and the next-player list
        // read player1P and _boss, and UpdatePic must create the Animators before
        // ChangeNpcMotion_Hp below uses them.
        UpdateBG();
        CreateBattlePlayer();
        UpdatePlayerName(0);
        UpdatePlayerName(1);
        UpdatePic(0);
        UpdatePic(1);
        UpdateNextNpcInfo();

        // A new BattleMode component is added on each Open and destroyed in Close. The mode
        // property returns it, and the quit button calls into it.
        _battleMode = gameObject.AddComponent<Expedition.Battle.BattleMode>();
        UIEventListener.Get(_btnDirectQuit.gameObject).onClick = _battleMode.OnDirectQuit;
        mode.SetRoundTime(roundTime);

        timeCircle.GetComponentInChildren<UILabel>().text = roundTime.ToString();

        // Both NPC animators start with a full hp parameter of 100.
        ChangeNpcMotion_Hp(0, 100);
        ChangeNpcMotion_Hp(1, 100);
    }

    //更新BG
    private void UpdateBG()
    {
        // Picks the personal or team background and table by expedition type. The backgrounds are
        // found by child name under the first UIRoot.
        NGUITools.SetActiveSelf(UIRoot.list[0].transform.FindChild("BG_mode1").gameObject, Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal);
        NGUITools.SetActiveSelf(UIRoot.list[0].transform.FindChild("BG_mode2").gameObject, Character.ins.expeditionInfo.type == Character.ExpeditionType.Team);

        NGUITools.SetActiveSelf(_goMode1Tabel, Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal);
        NGUITools.SetActiveSelf(_goMode2Tabel, Character.ins.expeditionInfo.type == Character.ExpeditionType.Team);
    }
    //生成玩家
    void CreateBattlePlayer()
    {
        // The team and boss are rebuilt on every open, and InitTalk needs both to exist.
        team = new Team();
        _boss = new BattlePlayer(_stageID);
        InitTalk();
    }

    //初始化對白
    void InitTalk()
    {
        BattlePlayer player = null;
        string sentence = string.Empty;
        string[] ansRight = new string[0];
        string win = string.Empty;
        // Each team member gets lines aimed at the boss with mode 0 and the custom flag.
        // team.sentencesList is indexed in step with team.list.
        for (int i = 0; i < team.list.Count; i++ )
        {
            player = team.list[i];
            Character.GetSentences(team.sentencesList[i], player.charID, _boss.charID, 0, _custom,
                ref sentence,
                ref ansRight,
                ref win);
            player.InitTalk(sentence, ansRight, win);
        }

        // The boss gets lines with the character ids swapped and mode 1, aimed at the current
        // player only. NextPlayerProc redoes this when the current player changes.
        player = team.nowPlayer;
        Character.GetSentences(Character.ins.sentences, 
                                _boss.charID, 
                                player.charID, 1, 
                                false,
                                ref sentence, 
                                ref ansRight, 
                                ref win);
        _boss.InitTalk(sentence, ansRight, win);
    }

    //下一位玩家發牌
    public void NextPlayerProc()
    {
        // After the switch only side 0 is refreshed; the boss model and name stay as they are.
        team.ChangePlayer();
        UpdatePic(0);
        UpdatePlayerName(0);
        UpdateNextNpcInfo();

        //更新1P對BOSS對白
        BattlePlayer player = team.nowPlayer;
        string sentence = string.Empty;
        string[] ansRight = new string[0];
        string win = string.Empty;
        Character.GetSentences(Character.ins.sentences,
                                _boss.charID,
                                player.charID, 1,
                                false,
                                ref sentence,
                                ref ansRight,
                                ref win);
        _boss.InitTalk(sentence, ansRight, win);
    }
    //更新照片
    void UpdatePic(int side)
    {
        string prefabName = string.Empty;
        int childNum = 0;
        if (side == 0)
        {
            //重新生成NPC模型
            prefabName = string.Format("NpcPrefabs/Npc{0:000}_Ani", player1P.charID);

            // The child count is read once before the loop, then every existing model child is
            // destroyed before the new prefab is added under the same parent.
            childNum = npc1P.transform.childCount;
            for (int i = 0; i < childNum; i++) 
            {
                NGUITools.Destroy(npc1P.transform.GetChild(i));
            }

            var prefab = AssetsManager.instance.GetAsset(prefabName) as GameObject;
            NGUITools.AddChild(npc1P, prefab);

            //重新取背後的Animator
            npcAnimator1P = npc1P.GetComponentInChildren<Animator>();
            npcPanel1P = npc1P.GetComponentInChildren<UIPanel>();
            // Converts HP to a percentage, rounded up. For example, nowHP 450 of maxHP 1000 gives
            // 45.
            ChangeNpcMotion_Hp(side,
                  Mathf.CeilToInt((float)player1P.nowHP / (float)player1P.maxHP * 100));
        }
        else
        {
            //取得生成NPC模型
            childNum = npc2P.transform.childCount;
            for (int i = 0; i < childNum; i++)
            {
                NGUITools.Destroy(npc2P.transform.GetChild(i));
            }

            AnabasisStageLib asl = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
            // The boss prefab comes from the stage's Boss.Clothing with an "_ani" suffix, or
            // "Boss001" when the stage has no entry.
            prefabName = string.Format("NpcPrefabs/{0}_ani", asl == null ? "Boss001" : asl.Boss.Clothing);

            var prefab = AssetsManager.instance.GetAsset(prefabName) as GameObject;
            NGUITools.AddChild(npc2P, prefab);

            //重新取背後的Animator
            npcAnimator2P = npc2P.GetComponentInChildren<Animator>();
            npcPanel2P = npc2P.GetComponentInChildren<UIPanel>();
        }
    }

    //更新姓名
    void UpdatePlayerName(int side)
    {
        if (side == 0)
        {
            // Offline, the local short name is used. Online, the Photon player matching the
            // current member's FBID is used, and the master client's name is the fallback when no
            // match is found.
            if (!onlineMode)
            {
                lbName1P.text = Character.ins.shortPlayName;
            }
            else
            {
                var photonPlayer = TeamRoomManager.GetPlayerByFBID(player1P.FBID);
                if (photonPlayer != null)
                {
                    lbName1P.text = photonPlayer.name;
                }
                else
                {
                    lbName1P.text = PhotonNetwork.masterClient.name;
                }
            }
        }
        else if (side == 1)
        {
            // Cleared first so that a missing stage leaves the label blank.
            lbName2P.text = string.Empty;
            AnabasisStageLib asl = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
            if (asl != null) lbName2P.text = asl.Boss.NPCName;
        }

    }
    //更新_nextNpcGrid
    void UpdateNextNpcInfo()
    {
        var list = _nextNpcGrid.GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            var trans = list[i];
            NextNpcSlot slot = trans.GetComponent<NextNpcSlot>();
            // Slot i shows the player i+1 positions after the current one. A slot can receive
            // null, which ShowChangeNPC also checks for.
            slot.SetData(team.GetNextPlayer(i + 1));
        }
       
    }
    protected void OpenScreen() { base.Open(); }
    protected void CloseScreen() { base.Close(); }
    /// <summary>
    /// The local number grid comes from the battle mode; the pick, answer and line effects all read
    /// it.
    /// </summary>
    protected virtual TTT myTTT { get { return mode.GetMyTTT(); } }

    //關閉
    public override void Close()
    {
        base.Close();
        // Removes the BattleMode component that Open added, so the next Open starts with a fresh
        // one.
        Destroy(mode);
    }
    
    public void Update()
    {
        long tick = NLServerTime.time;
        // The idle scan runs at most once per 10 seconds of server time, and only while someone is
        // listed. Because _lastIdleCheckTick starts at 0, the first scan happens as soon as an
        // entry appears.
        if(tick - _lastIdleCheckTick >= 10 * TimeSpan.TicksPerSecond && 
            _idleList.Count > 0)
        {
            _lastIdleCheckTick = tick;
            TimeSpan ts;
            string info = string.Empty;
            PhotonPlayer player = null;
            // i advances only when an entry is kept, because RemoveAt shifts the next entry into
            // slot i.
            for(int i = 0; i < _idleList.Count; )
            {
                ts = new TimeSpan(tick - _idleList[i].lostTimeTick);
                player = TeamRoomManager.GetPlayerByID(_idleList[i].userID);
                // An entry idle for more than 20 seconds is removed and that player is flagged
                // Quit through a room property. Otherwise it adds a line with the name and the
                // seconds left; for example, idle for 12.5 seconds shows 7.5.
                if(ts.TotalSeconds > 20)
                {
                    _idleList.RemoveAt(i);
                    TeamRoomManager.SetPlayerProp(player, PlayerField.Quit, true);
                }
                else
                {
                    if(player != null)
                    {
                        if(info.Length > 0)
                            info += "\n";
                        info += string.Format(StrUtil.instance.Get(1951), player.name, 20 - ts.TotalSeconds);
                    }
                    i++;
                }
            }

            // When no lines remain, the waiting panel closes.
            if(!string.IsNullOrEmpty(info))
            {
                lbWaitPlayer.text = info;
            }
            else
            {
                waitPlayer.Close();
            }
        }

        // Each frame the displayed value closes 10% of the gap to its target. For example, showing
        // 3000 with a target of 2000 gives 2900, then 2810, and so on.
        _hp1POld = Mathf.Lerp(_hp1POld, _hp1PVal, 0.1f);
        _hp2POld = Mathf.Lerp(_hp2POld, _hp2PVal, 0.1f);

        // Each bar in the pbHp arrays is one 3000-HP segment, stacked to show totals above 3000.
        float totalHp = 3000.0f;
        
        //1P HP
        int idx = Mathf.CeilToInt(_hp1POld / totalHp);
        float rest = _hp1POld % totalHp;
        rest /= totalHp;

        // Bars are rewritten only while the displayed value is still more than the tolerance away
        // from its target.
        if (Mathf.Abs(_hp1POld - _hp1PVal) > 5.0E-4f)
        {
            for (int i = 0; i < pbHp1P.Length; i++)
            {
                if (i + 1 < idx) pbHp1P[i].value = 1.0f;
                else if (i < idx) pbHp1P[i].value = rest;
                else pbHp1P[i].value = 0.0f;
            }
        }

        //Red HP
        if (_hp1POld - _hp1PVal < 15.0f)
        {
            _hpRed1POld = Mathf.Lerp(_hpRed1POld, _hp1POld, 0.1f);
            idx = Mathf.CeilToInt(_hpRed1POld / totalHp);
            rest = _hpRed1POld % totalHp;
            rest /= totalHp;

            if (Mathf.Abs(_hpRed1POld - _hp1POld) > 0.005f)
            {
                for (int i = 0; i < pbRedHp1P.Length; i++)
                {
                    if (i + 1 < idx) pbRedHp1P[i].value = 1.0f;
                    else if (i < idx) pbRedHp1P[i].value = rest;
                    else pbRedHp1P[i].value = 0.0f;
                }
            }
        }

        //2P HP
        idx = Mathf.CeilToInt(_hp2POld / totalHp);
        rest = _hp2POld % totalHp;
        rest /= totalHp;

        if (Mathf.Abs(_hp2POld - _hp2PVal) > 0.005f)
        {
            for (int i = 0; i < pbHp2P.Length; i++)
            {
                if (i + 1 < idx) pbHp2P[i].value = 1.0f;
                else if (i < idx) pbHp2P[i].value = rest;
                else pbHp2P[i].value = 0.0f;
            }

        }

        //Red HP
        if (_hp2POld - _hp2PVal < 15.0f)
        {
            _hpRed2POld = Mathf.Lerp(_hpRed2POld, _hp2POld, 0.1f);
            idx = Mathf.CeilToInt(_hpRed2POld / totalHp);
            rest = _hpRed2POld % totalHp;
            rest /= totalHp;

            if (Mathf.Abs(_hpRed2POld - _hp2POld) > 0.005f)
            {
                for (int i = 0; i < pbRedHp2P.Length; i++)
                {
                    if (i + 1 < idx) pbRedHp2P[i].value = 1.0f;
                    else if (i < idx) pbRedHp2P[i].value = rest;
                    else pbRedHp2P[i].value = 0.0f;
                }
            }
        }
    }

    #endregion
    #region Tool..
    //清除玩家戰鬥訊息
    public void ClearBattleInfo()
    {
        battleInfo1P.Init();
        battleInfo2P.Init();
    }
    //取得玩家戰鬥訊息
    public BattleInfo GetBattleInfo(int side)
    {
        // Any side other than 0 maps to 2P.
        return side == 0 ? battleInfo1P : battleInfo2P;
    }
    //哪一方先攻
    public int GetFirstAttackSide()
    {
        int s = 0;
        // A zero answer time on 1P hands the first attack to side 1. Otherwise a zero on 2P keeps
        // side 0, and if both are nonzero the smaller time wins with ties going to side 1.
        // Examples: 3 vs 5 gives 0; both zero gives 1.
        if(battleInfo1P.answerTime == 0)
        {
            s = 1;
        }
        else if(battleInfo2P.answerTime == 0)
        {
            s = 0;
        }
        else
        {
            s = battleInfo1P.answerTime < battleInfo2P.answerTime ? 0 : 1;
        }

        return s;
    }

    //設置血量
    // After a heal or bleed effect: both sides' HP bars set to what they have left, and each side's change since its old HP shown.
    protected void ShowHpChange(int firstOldHp, int secondOldHp)
    {
        // The battle info's remaining HP is set from current HP so it matches the bars about to
        // move.
        battleInfo1P.remainsHp = player1P.nowHP;
        battleInfo2P.remainsHp = player2P.nowHP;

        // No delay is given; Update eases the bars toward these targets.
        StartCoroutine(SetHp(0, battleInfo1P.remainsHp));
        StartCoroutine(SetHp(1, battleInfo2P.remainsHp));

        // Popups show the change from the captured HP. For example, going from 800 to 900 shows
        // +100, and a bleed shows a negative amount.
        StartCoroutine(effectCtrl1P.ShowHpAni(player1P.nowHP - firstOldHp, 0.0f, true));
        StartCoroutine(effectCtrl2P.ShowHpAni(player2P.nowHP - secondOldHp, 0.0f, true));
    }

    public IEnumerator SetHp(int side, float val, float delay = 0.0f)
    {
        // After an optional wait only the target is written; the visible bar movement happens in
        // Update.
        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (side == 0) _hp1PVal = val;
        else _hp2PVal = val;
    }

    //設定UI等訊息
    //設置顯示
    public void SetTTTVisible(bool v)
    {
        // Shows or hides the whole number grid; Open hides it.
        NGUITools.SetActiveSelf(_myGrid.gameObject, v);
    }
    //更新輪到我所配號碼地方
    public void UpdateMyTTT(TTT ttt)
    {
        //6 grids
        var list = _myGrid.GetChildList();
        // If the grid and the TTT disagree on cell count, nothing is changed.
        if (ttt.grids.Length != list.Count) return;
        for (int i = 0; i < list.Count; i++ )
        {
            var p = list[i];
            TTTData d = ttt.grids[i];
            // Resets each cell by hiding the O, X and current markers, restoring full label alpha
            // and showing the cell's number ID.
            NGUITools.SetActiveSelf(p.FindChild("O").gameObject, false);
            NGUITools.SetActiveSelf(p.FindChild("X").gameObject, false);
            NGUITools.SetActiveSelf(p.FindChild("uiCurrent").gameObject, false);
            UILabel lb = p.FindChild("lbNo").GetComponent<UILabel>();
            lb.alpha = 1.0f;
            lb.text = d.ID.ToString();
        }

    }
    #endregion
    #region Motion..
    //換人效果
    public IEnumerator ShowChangeNPC()
    {
        // Runs only when a next team member exists; otherwise the coroutine ends at once.
        if (team.GetNextPlayer(1) != null)
        {
            int newID = team.GetNextPlayer(1).charID;
            // The current id is captured before NextPlayerProc, because player1P points to the new
            // member after that call.
            int backID = player1P.charID;

            Vector3 npcPosition = npc1P.transform.localPosition;

            // The real 1P model is moved off-screen while the transition container plays with
            // copies of the old and new models, and it is put back afterwards.
            npc1P.transform.localPosition = new Vector3(-1000.0f, 76.0f);

            NGUITools.SetActiveSelf(_goChangeNpc, true);

            //換成新的NPC模型
            GameObject newNpc = _goChangeNpc.transform.FindChild("NPCNew").gameObject;
            GameObject backNpc = _goChangeNpc.transform.FindChild("NPCBack").gameObject;

            string prefabName = string.Format("NpcPrefabs/Npc{0:000}_Ani", backID);

            var prefab = AssetsManager.instance.GetAsset(prefabName) as GameObject;

            NGUITools.AddChild(backNpc, prefab);

            prefabName = string.Format("NpcPrefabs/Npc{0:000}_Ani", newID);

            prefab = AssetsManager.instance.GetAsset(prefabName) as GameObject;

            NGUITools.AddChild(newNpc, prefab);

            // NextPlayerProc rebuilds the npc1P model for the new player while that model is still
            // hidden.
            NextPlayerProc();

            // Waits for the container animation's clip length, then restores the position and
            // destroys both copies.
            yield return new WaitForSeconds(_goChangeNpc.GetComponent<Animation>().clip.length);

            npc1P.transform.localPosition = npcPosition;

            NGUITools.DestroyChildren(newNpc.transform);
            NGUITools.DestroyChildren(backNpc.transform);

            NGUITools.SetActiveSelf(_goChangeNpc, false);
        }
    }

    //抽號碼效果
    public IEnumerator ShowPickNumEffect(int num)
    {
        // Both NPCs return to idle before the number is shown.
        ChangeNpcMotion(0, NpcMotion.Idle);
        ChangeNpcMotion(1, NpcMotion.Idle);
        NGUITools.SetActiveSelf(_toggleNum, true);
        SoundManager.instance.PlayEventSound(12, true);
        _toggleNum.GetComponentInChildren<UILabel>().text = num.ToString();
        // Polls every 0.1 seconds until the popup animation stops.
        while (_toggleNum.GetComponent<Animation>().isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The clone keeps the popup's final look with its animation disabled, and the original is
        // hidden for the next use.
        GameObject copyGo = NGUITools.AddChild(_toggleNum.transform.parent.gameObject, _toggleNum);
        copyGo.GetComponent<Animation>().enabled = false;
        copyGo.transform.position = _toggleNum.transform.position;
        NGUITools.SetActiveSelf(_toggleNum, false);

        TTT ttt = myTTT;
        Animation ani = null;
        // IndexOf returns -1 when the drawn number is not on the grid. In that case there is no
        // flight, ani stays null and the final wait is skipped.
        int idx = ttt.IndexOf(num);   
        if (idx != -1)
        {
            var list = _myGrid.GetChildList();
            Transform p = list[idx];
            ani = p.FindChild("uiCurrent").GetComponent<Animation>();
            // Flies the clone to the cell over 0.1 seconds while shrinking it to half size, then
            // shows that cell's current marker.
            TweenPosition tp = TweenPosition.Begin(copyGo, 0.1f, p.position, true);
            TweenScale tps = TweenScale.Begin(copyGo, 0.1f, new Vector3(0.5f, 0.5f, 1.0f));               
            while (tp.enabled)
            {
                yield return new WaitForSeconds(0.1f);
            }
            NGUITools.SetActiveSelf(ani.gameObject, true);
        }
        // The copy goes once it has flown to the grid, and at once when the number is not on it.
        DestroyImmediate(copyGo);

        while (ani != null && ani.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }
    //回答成功效果
    public IEnumerator ShowAnsEffect(int num, int side, bool correct)
    {
        // Only side 0 has a visible grid, so other sides end at once.
        if (side != 0)
            yield break;

        TTT ttt = myTTT;
        Animation ani = null;
        Animation currentAni = null;

        int idx = ttt.IndexOf(num);   
        //改製作背景在號碼上, 使用文字之強度可出現特效
        if (idx != -1 && side == 0)
        {
            var list = _myGrid.GetChildList();
            Transform p = list[idx];
            // Shows O for a correct answer or X for a wrong one; a wrong answer also dims the
            // number to 0.3 alpha. The current marker is hidden either way.
            string childName = correct ? "O" : "X";
            ani = p.FindChild(childName).GetComponent<Animation>();
            NGUITools.SetActiveSelf(ani.gameObject, true);

            currentAni = p.FindChild("uiCurrent").GetComponent<Animation>();
            p.FindChild("lbNo").GetComponent<UILabel>().alpha = correct ? 1.0f : 0.3f;
            NGUITools.SetActiveSelf(currentAni.gameObject, false);
        }

        if (correct)
        {
            // The gold border is started without being waited on.
            StartCoroutine(ShowRightLight1(side));
        }

        while (ani != null && ani.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    //檢查連線動畫
    public IEnumerator ShowLineEffect()
    {
        //1P連線
        BattleInfo bi = battleInfo1P;
        var ttt = myTTT;
        UIGrid ug = _myGrid;
        List<UILabel> lbNoList = new List<UILabel>();
        // Walks every TTTLineFlag value against the newLines bit set. A flag with value zero never
        // matches the test.
        System.Collections.IEnumerator itor = Enum.GetValues(typeof(TTTLineFlag)).GetEnumerator();
        var linesTrans = _LeftLines;
        while (itor.MoveNext())
        {
            TTTLineFlag tf = (TTTLineFlag)itor.Current;
            if ((bi.newLines & tf) > 0)
            {
                SoundManager.instance.PlayEventSound(23, true);
                List<int> lineNum = ttt.GetLineNumIdx(tf);
                for(int i = 0; i < lineNum.Count; i++)
                {
                    // Each cell in a matched line gets a gradient and a white effect colour on its
                    // label, and the line object named after the flag is shown.
                    lbNoList.Add(ug.GetChild(lineNum[i]).FindChild("lbNo").GetComponent<UILabel>());
                    lbNoList[lbNoList.Count - 1].applyGradient = true;
                    lbNoList[lbNoList.Count - 1].effectColor = UnityEngine.Color.white;
                }
                NGUITools.SetActive(linesTrans.FindChild(tf.ToString()).gameObject, true);
            }
        }

        float mAniTime = 0.1f;

        // When any line was new, waits for the "Line1" clip length, then clears newLines so the
        // same lines are not replayed next call and restores the label colours.
        if (bi.newLines != 0)
        {
            mAniTime = _LeftLines.FindChild("Line1").GetComponent<Animation>().clip.length;
            yield return new WaitForSeconds(mAniTime);
            bi.newLines = TTTLineFlag.None;  //reset line

            for(int i = 0; i < lbNoList.Count; i++)
            {
                lbNoList[i].applyGradient = false;
                lbNoList[i].effectColor = new UnityEngine.Color(0.96862745f,0.9058824f,0.20392157f);
            }
            
        }
            
        // Every line object is hidden at the end, whether or not any line played.
        for(int i = 0; i < _LeftLines.childCount; i++)
        {
            NGUITools.SetActive(linesTrans.GetChild(i).gameObject, false);
        }

    }

    public IEnumerator ShowBattleSkillAni(int side, int skillPer)
    {
        //播放同色連線特效
        BattleInfo bi = side == 0 ? battleInfo1P : battleInfo2P;
        EffectControl ctrl = side == 0 ? effectCtrl1P : effectCtrl2P;
        EffectControl opponentCtrl = side == 1 ? effectCtrl1P : effectCtrl2P;
        BattlePlayer player = (side == 0 ? player1P : player2P);
        int skillID = player.skillID;

        SkillLib sk = null;
        SkillLib.LinkInfo linkInfo = null;
        string skillName = string.Empty;
        string skillEffect = string.Empty;
        UIPanel panelNpc = (side == 0 ? npcPanel1P : npcPanel2P);

        // The skill sequence plays only with at least one linked line and a skill id that resolves
        // in the skill table.
        if (bi.lineLinked > 0)
        {
            sk = DBFManager.skillLib.Data(skillID) as SkillLib;
            if(sk != null)
            {
                // Link info is chosen by link count. With no entry the name and effect text are
                // empty; otherwise Desc is formatted with skillPer, for example "{0}%" with 30.
                linkInfo = sk.GetLinkInfo(bi.lineLinked);

                skillName = linkInfo == null ? string.Empty : linkInfo.Name;
                skillEffect = linkInfo == null ? string.Empty : string.Format(sk.Desc, skillPer);

                // Raises the NPC panel to depth 7 for the skill, then restores its old depth after
                // ShowSkill finishes.
                int layer = panelNpc.depth;
                panelNpc.depth = 7;
             
                ChangeNpcMotion(side, NpcMotion.Battle);

                //攝影機搖拍
                Animation CameraAni = UICamera.list[0].GetComponent<Animation>();
                // The camera zoom clip is chosen per side and played on the first UI camera.
                CameraAni.clip = CameraAni.GetClip(side == 0 ? "CameraScale1P" : "CameraScale2P");
                CameraAni.Play();

                yield return StartCoroutine(ctrl.ShowSkill(skillName, GetLinkString(bi.lineLinked)));
                panelNpc.depth = layer;

                // The opponent's running skill effect is closed before this side's effect is
                // shown.
                opponentCtrl.CloseSkillEffectAni();
                ctrl.ShowSkillEffectAni(skillEffect);
            }
        }
    }

    string GetLinkString(int num)
    {
        string str = string.Empty;
        // Returns strings for 2 to 4 links; 1 or any other count gives an empty string.
        switch (num)
        {
            case 1:
                str = string.Empty;
                break;
            case 2:
                str = StrUtil.instance.Get(1102);
                break;
            case 3:
                str = StrUtil.instance.Get(1103);
                break;
            case 4:
                str = StrUtil.instance.Get(1104);
                break;
        }

        return str;
    }

    public void ChangeNpcMotion(int side, NpcMotion motion)
    {
        Animator animator = (side == 0 ? npcAnimator1P : npcAnimator2P);
        // Sets the Animator integer "status" to the motion value. The Animator fields are set in
        // UpdatePic, which Open runs first.
        animator.SetInteger("status", (int)motion);
    }

    public void ChangeNpcMotion_Hp(int side, int hp)
    {
        Animator animator = (side == 0 ? npcAnimator1P : npcAnimator2P);
        // Sets the Animator integer "hp", used here as a 0 to 100 percentage.
        animator.SetInteger("hp", hp);
    }

    public IEnumerator Chat1()
    {
        // With chat turned off in settings, the coroutine does nothing.
        if(_showChat)
        {
            // After one second, 1P speaks for 2 seconds and then the boss for 2 seconds, each in
            // the chat motion and then back to idle.
            yield return new WaitForSeconds(1.0f);

            SoundManager.instance.PlayEventSound(11, true);
            ChangeNpcMotion(0, NpcMotion.Chat);
            yield return StartCoroutine(effectCtrl1P.ShowChat(player1P.talk.InGame, 2.0f, true));
            ChangeNpcMotion(0, NpcMotion.Idle);  

            SoundManager.instance.PlayEventSound(11, true);
            ChangeNpcMotion(1, NpcMotion.Chat);      
            yield return StartCoroutine(effectCtrl2P.ShowChat(player2P.talk.InGame, 2.0f, true));
            ChangeNpcMotion(1, NpcMotion.Idle);
        }
    }

    public IEnumerator Chat2(int side)
    {
        if (_showChat)
        {
            BattlePlayer player = side == 0 ? player1P : player2P;
            // Picks a random line from the speaker's ansRight lines using the shared generator.
            string str = player.talk.ansRight[random.Next(0, player.talk.ansRight.Length)];
            EffectControl ctrl = side == 0 ? effectCtrl1P : effectCtrl2P;
            yield return StartCoroutine(ctrl.ShowChat(str, 1.5f, false));
        }
    }

    public IEnumerator Chat3(int side)
    {
        if (_showChat)
        {
            BattlePlayer player = side == 0 ? player1P : player2P;
            string str = player.talk.win;
            EffectControl ctrl = side == 0 ? effectCtrl1P : effectCtrl2P;
            if(side != 2)
            yield return StartCoroutine(ctrl.ShowChat(str, 2.5f, false));
        }
    }


    //遊戲結束
    public void GameEnd()
    {
        // Only the first call runs; later calls return at once.
        if (_gameEnd)  //終戰
            return;

        _gameEnd = true;
        // StopAllCoroutines stops every coroutine on this component, including pending SetHp calls
        // and battle sequences.
        StopAllCoroutines();
        UIDialogController.instance.CloseTween();

        
        // The result is cast to this class's GameInfo and kept for OnTweenEnd and ProcGameEnd.
        _gameInfo = mode.GameInfo() as GameInfo;
      
        //結束
        SoundManager.instance.StopTimerSound();
        NGUITools.SetActiveSelf(effectCtrl1P.gameObject, false);
        NGUITools.SetActiveSelf(effectCtrl2P.gameObject, false);

        // Plays the end animation forward.
        UIPlayAnimation pa = GetComponent<UIPlayAnimation>();
        pa.Play(true);
    }
    //對戰出題位置(globle)
    public int PickQuestion()
    {
        //挑題表
        var enumor = System.Enum.GetValues(typeof(QuestionLib.QuestionType)).GetEnumerator();

        // Weights per QuestionType in enum order, with per in 1..100. With {0,100,0}: i=0 reaches
        // 0 and fails, i=1 reaches 100, which covers every per, so the second enum value is chosen
        // as long as the enum has at least two values.
        int[] targetTable = new int[]{0, 100, 0};
        int per = random.Next(0, 100) + 1;
        int curPer = 0;
        //pick q type
        for (int i = 0; i < targetTable.Length; i++)
        {
            curPer += targetTable[i];
            if (!enumor.MoveNext()) break;
            if (per <= curPer)
            {
                break;
            }
        }
        var qt = (QuestionLib.QuestionType)enumor.Current;

        //pick diffcult
        DiffcultLib dl = diffcultLib;
        curPer = 0;
        per = random.Next(0, 100) + 1;
        // Picks the difficulty index by the Degree weights. For example, {20,50,30} with per 60
        // gives running totals 20 and then 70, so diff is 1. It stays 5 in the tutorial or when
        // the weights total less than per.
        int diff = 5;
        //pick diffcult
        if (!tutorial)
        {
            for (int i = 0; i < dl.Degree.Length; i++)
            {
                curPer += dl.Degree[i];
                if (per <= curPer)
                {
                    diff = i;
                    break;
                }
            }
        }
        //pick type
        int type = -1;
        if (!tutorial)
        {
            var qtls = DBFManager.questionTypeLib.GetList();
            // Question types are drawn out of 10000: per is 1..10000, and the first entry whose
            // running Weight total reaches it is chosen. Its GUID is passed to RandQuestion.
            int questionTypePer = random.Next(0, 10000) + 1;
            curPer = 0;
            int targetQuestionType = 0;
            for (targetQuestionType = 0; targetQuestionType < qtls.Length; targetQuestionType++)
            {
                curPer += (qtls[targetQuestionType] as QuestionTypeLib).Weight;
                if (questionTypePer <= curPer)
                {
                    break;
                }
            }
            //取得出題編號
            QuestionTypeLib qtl = qtls[targetQuestionType] as QuestionTypeLib;
            type = qtl.GUID;
            return QuestionSys.instance.RandQuestion(qt, type, diff);
        }
        //Student Tutrial
        return QuestionSys.instance.RandTutorialQuestion(qt, diff);
    }

    //震動畫面
    public IEnumerator ShakeScreen(float scale)
    {
        TweenPosition tp = _ptShaekScreen.tweenTarget.GetComponent<TweenPosition>();
        // Scales the shake offset for this shake, then restores the base offset saved in Open once
        // the tween duration has passed.
        tp.to = tp.to * scale;    
        _ptShaekScreen.Play(true);  
        yield return new WaitForSeconds(tp.duration);
        tp.to = _shaekScreenPosition; 
    }

    private IEnumerator ShowRightLight1(int side)
    {
        GameObject RightLight = (side == 0 ? RightLight1P : RightLight2P);
        // Shows the gold border, waits for its default clip, then switches to "RightLight_02".
        // ShowRightLight2 later plays "RightLight_03" and hides it.
        NGUITools.SetActiveSelf(RightLight, true);
        Animation ani = RightLight.GetComponent<Animation>();
        yield return new WaitForSeconds(ani.clip.length);
        ani.Play("RightLight_02", PlayMode.StopAll);
    }

    private IEnumerator ShowRightLight2(int side)
    {
        GameObject RightLight = (side == 0 ? RightLight1P : RightLight2P);
        Animation ani = RightLight.GetComponent<Animation>();
        // After 0.3 seconds plays the closing clip, then hides the border once that clip's length
        // has passed.
        yield return new WaitForSeconds(0.3f);
        ani.Play("RightLight_03", PlayMode.StopAll);
        yield return new WaitForSeconds(ani.GetClip("RightLight_03").length);
        NGUITools.SetActiveSelf(RightLight, false);
    }

    public IEnumerator ShowBattleAni(int status1P)
    {
        AnimatorClipInfo[] clipInfo = null;

        // HP popups and bar targets in both attack phases are applied 0.4 seconds after they are
        // started.
        float hpDelayTime = 0.4f;

        //Connect玩家
        //連線中
        if (status1P == (int)PickMode.Connect)
        {
            // Only a Connect status gives 1P an attack phase (lines, skill, attack). Any other
            // status goes straight to the boss phase.
            yield return StartCoroutine(ShowLineEffect());
            // The skill percentage comes from 1P's link count for this round.
            yield return StartCoroutine(ShowBattleSkillAni(0, player1P.LinkSkillPer(battleInfo1P.lineLinked)));

            SoundManager.instance.StopAniEventSound();
            //執行技能(NPC)
            if (battleInfo1P.lineLinked > 0)
            {
                // Stops the running buff, plays the skill motion, refreshes both buff displays,
                // and waits for the length of the current clip on layer 0.
                effectCtrl1P.StopAtkBuffAni();
                ChangeNpcMotion(0, NpcMotion.BattleSkill);
                clipInfo = npcAnimator1P.GetCurrentAnimatorClipInfo(0);

                effectCtrl1P.UpdateSkillBuffValue(player1P);
                effectCtrl2P.UpdateSkillBuffValue(player2P);

                //clipinfo = 技能執行動畫
                if (clipInfo.Length > 0)
                {
                    yield return new WaitForSeconds(clipInfo[0].clip.length);
                }
            }


            // The answer line plays alongside the attack and is not waited on.
            StartCoroutine(Chat2(0));
            //技能增強
            if (player1P.skillEffect.attackPer > 0 || player1P.skillEffect.deattackPer > 0)
            {
                // The buff animation gets the net percentage, attack minus deattack. For example,
                // 30 and 10 give 20.
                effectCtrl1P.PlayAtkBuffAni(player1P.skillEffect.attackPer - player1P.skillEffect.deattackPer);
            }

            if (player2P.skillEffect.attackPer > 0 || player2P.skillEffect.deattackPer > 0)
            {
                effectCtrl2P.PlayAtkBuffAni(player2P.skillEffect.attackPer - player2P.skillEffect.deattackPer);
            }

            // Heal and damage popups and bar targets start together. hpList[0] holds the values
            // for the 1P attack phase and hpList[1] those for the boss phase.
            StartCoroutine(effectCtrl1P.ShowHpAni(player1P.healHp, hpDelayTime, true));

            StartCoroutine(effectCtrl2P.ShowHpAni(player2P.dmgHp, hpDelayTime, false));

            StartCoroutine(SetHp(0, battleInfo1P.hpList[0], hpDelayTime));

            StartCoroutine(SetHp(1, battleInfo2P.hpList[0], hpDelayTime));

            StartCoroutine(ShowRightLight2(0));

            SoundManager.instance.PlayEventSound(SoundManager.GetNpcSound(player1P.charID), true);
            ChangeNpcMotion(0, NpcMotion.Attack);

            ChangeNpcMotion(1, NpcMotion.Hurt);

            //搞不懂這裏ChangeNpcMotion成Hurt後爲什麽還可以接上一個攻擊動畫的審後時間，
            //所以乾脆在這裏硬接掉
            clipInfo = npcAnimator1P.GetCurrentAnimatorClipInfo(0);
            if (clipInfo.Length > 0)
            {
                // The hit lands 0.334 seconds in with a half-scale shake, then the coroutine waits
                // the rest of the clip plus 0.167 seconds.
                yield return new WaitForSeconds(0.334f);
                StartCoroutine(ShakeScreen(0.5f));
                yield return new WaitForSeconds(clipInfo[0].clip.length + 0.167f);
            }
        }
    
        //玩家是否還活著
        if (player2P.nowHP > 0)
        {
            // The boss phase mirrors the 1P phase and runs only while the boss still has HP.
            yield return StartCoroutine(ShowBattleSkillAni(1, player2P.LinkSkillPer(battleInfo2P.lineLinked)));

            SoundManager.instance.StopAniEventSound();
            if (battleInfo2P.lineLinked > 0)
            {
                effectCtrl2P.StopAtkBuffAni();
                ChangeNpcMotion(1, NpcMotion.BattleSkill);

                effectCtrl1P.UpdateSkillBuffValue(player1P);
                effectCtrl2P.UpdateSkillBuffValue(player2P);

                clipInfo = npcAnimator2P.GetCurrentAnimatorClipInfo(0);
                if (clipInfo.Length > 0)
                {
                    yield return new WaitForSeconds(clipInfo[0].clip.length);
                }
            }


            StartCoroutine(Chat2(1));
            if (player1P.skillEffect.attackPer > 0 || player1P.skillEffect.deattackPer > 0)
            {
                effectCtrl1P.PlayAtkBuffAni(player1P.skillEffect.attackPer - player1P.skillEffect.deattackPer);
            }

            if (player2P.skillEffect.attackPer > 0 || player2P.skillEffect.deattackPer > 0)
            {
                effectCtrl2P.PlayAtkBuffAni(player2P.skillEffect.attackPer - player2P.skillEffect.deattackPer);
            }

            //NPC 反擊傷害斷定
            StartCoroutine(effectCtrl2P.ShowHpAni(player2P.healHp, hpDelayTime, true));
            StartCoroutine(effectCtrl1P.ShowHpAni(player1P.dmgHp, hpDelayTime, false));
            // Bar targets for the boss phase come from hpList[1].
            StartCoroutine(SetHp(0, battleInfo1P.hpList[1], hpDelayTime));
            StartCoroutine(SetHp(1, battleInfo2P.hpList[1], hpDelayTime));
            StartCoroutine(ShowRightLight2(1));

            SoundManager.instance.PlayEventSound(SoundManager.GetNpcSound(player2P.charID), true);
            ChangeNpcMotion(1, NpcMotion.Attack);
            ChangeNpcMotion(0, NpcMotion.Hurt);

            //搞不懂這裏ChangeNpcMotion成Hurt後爲什麽還可以接上一個攻擊動畫的審後時間，
            //所以乾脆在這裏硬接掉
            clipInfo = npcAnimator2P.GetCurrentAnimatorClipInfo(0);
            if (clipInfo.Length > 0)
            {
                yield return new WaitForSeconds(0.334f);
                StartCoroutine(ShakeScreen(0.5f));
                yield return new WaitForSeconds(clipInfo[0].clip.length + 0.167f);
            }
        }

        // Both NPCs return to idle before the end-of-turn effects.
        ChangeNpcMotion(0, NpcMotion.Idle);
        ChangeNpcMotion(1, NpcMotion.Idle);

        //上次的生命值
        int firstOldHp = player1P.nowHP;
        int secondOldHp = player2P.nowHP;

        //自動恢復
        if (player1P.CheckHealEffect() || player2P.CheckHealEffect())
        {
            // If either side has a heal effect, both trigger theirs. The HP captured just before
            // is used for the popup deltas, followed by a 1.5 second pause.
            player1P.TriggerHealEffect();
            player2P.TriggerHealEffect();

            ShowHpChange(firstOldHp, secondOldHp);

            yield return new WaitForSeconds(1.5f);
        }

        // Bleed is checked only while both are alive, with the HP snapshots refreshed after any
        // healing.
        if (player1P.nowHP > 0 && player2P.nowHP > 0)
        {
            firstOldHp = player1P.nowHP;
            secondOldHp = player2P.nowHP;

            if (player1P.TriggerBleedEffect() || player2P.TriggerBleedEffect())
            {
                ShowHpChange(firstOldHp, secondOldHp);

                yield return new WaitForSeconds(1.5f);
            }
        }

        // The hp motion uses team totals for side 0 and the boss's own HP for side 1. For example,
        // a team at 1200 of 3000 gives 40.
        ChangeNpcMotion_Hp(0,
                  Mathf.CeilToInt((float)team.nowHp / (float)team.maxHp * 100));
        ChangeNpcMotion_Hp(1,
                  Mathf.CeilToInt((float)_boss.nowHP / (float)_boss.maxHP * 100));
    }
    #endregion

    #region Button..

    
    public void OnTweenEnd()
    {
        // With a missing stage, no rewards are computed and nothing further happens.
        AnabasisStageLib asl = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
        if (asl == null) return;

        // On winSide 1, or in the tutorial, the school points, exp and coin come from the stage's
        // Reward list, which stops at the first ItemID of 0 or below. Otherwise only LoseExp is
        // set.
        if (_gameInfo.winSide == 1 || tutorial)
        {
            _gameInfo.schoolPoint = asl.Score;
            AnabasisStageLib.Item item = null;
            for(int i = 0; i < asl.Reward.Length; i++)
            {
                item = asl.Reward[i];
                if (item.ItemID <= 0) break; 
                switch(item.ItemID)
                {
                    case GameBase.ITEM_EXP:
                        _gameInfo.exp = item.Value;
                        break;
                    case GameBase.ITEM_COIN:
                        _gameInfo.winCoin = item.Value;
                        break;
                }
            }
            
        }
        else
        {
            _gameInfo.exp = asl.LoseExp;
        }

        if (!tutorial)
        {
            // The multiplier becomes 2 only on a team expedition with an active activity whose E
            // preferential flag is set.
            int bonus = 1;
            if (Character.ins.expeditionInfo.activeID != 0 &&
            Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
            {
                ActivityTimeManager.Activity activity = ActivityTimeManager.instance.GetActivityByID(
                    Character.ins.expeditionInfo.activeID);

                //優遇課程[遠征2倍]
                if (activity.Preferential[(int)Character.PreferentialFlag.E] == true)
                {
                    bonus = 2;
                }
            }

            //給與獎勵(錢, 經驗, 點數)
            if (_gameInfo.winTimes > 1 && _gameInfo.winCoin > 0)
            {
                // Example: 100 coins, a streak of 3 (20%) and a BonusPer of 10 give 1.3 and 130,
                // then 260 with the double. Rounding to three decimals before CeilToInt snaps a
                // float product such as 130.00001 to 130 instead of 131.
                float fBonus = 1.0f + (float)(GetWinTimsBonus(_gameInfo.winTimes)
                    + Character.ins.abilityF.BonusPer) / 100.0f;

                int oldWinCoin = _gameInfo.winCoin;
                _gameInfo.winCoin = 
                    Mathf.CeilToInt(
                    (float)Math.Round(
                        (double)(_gameInfo.winCoin * fBonus), 3, MidpointRounding.AwayFromZero)) * bonus;
                LogUtil.instance.Log("原來贏的錢: " + oldWinCoin + ", 連續答題加成: " +
                    GetWinTimsBonus(_gameInfo.winTimes) + ", Buff加成: " +
                    Character.ins.abilityF.BonusPer + ", 最終的錢: " + _gameInfo.winCoin);
            }
            else
            {
                // Without a streak above 1, only the activity multiplier is applied.
                _gameInfo.winCoin *= bonus;
            }

            if (_gameInfo.exp > 0)
            {
                // Exp is scaled the same way. For example, 50 exp with an ExpPer of 20 gives 60,
                // then 120 with the double.
                float fBonus = 1.0f + (float)Character.ins.abilityF.ExpPer / 100.0f;

                int oldExp = _gameInfo.exp;
                _gameInfo.exp =
                    Mathf.CeilToInt(
                    (float)Math.Round(
                        (double)(_gameInfo.exp * fBonus), 3, MidpointRounding.AwayFromZero)) * bonus;

                LogUtil.instance.Log("原Exp: " + oldExp +", Buff加成: " + 
                    Character.ins.abilityF.ExpPer + ", 最終的Exp: " + _gameInfo.exp);
            }

            if (_gameInfo.schoolPoint > 0)
            {
                float fBonus = 1.0f + (float)Character.ins.abilityF.SchoolPointPer / 100.0f;

                int oldSchoolPoint = _gameInfo.schoolPoint;
                _gameInfo.schoolPoint =
                    Mathf.CeilToInt(
                    (float)Math.Round(
                        (double)(_gameInfo.schoolPoint * fBonus), 3, MidpointRounding.AwayFromZero)) * bonus;

                // The final, bonus-adjusted points are added to the character here. The tutorial
                // path adds the unscaled value instead.
                Character.ins.AddPoint(_gameInfo.schoolPoint);

                LogUtil.instance.Log("原貢獻: " + oldSchoolPoint + ", Buff加成: " + 
                    Character.ins.abilityF.SchoolPointPer + ", 最終的貢獻值: " + _gameInfo.schoolPoint);
            }

            // Outside the tutorial the result is sent to the server, and ProcGameEnd is not called
            // from this method.
            NetworkLib.instance.SendPassExpeditionStage(Character.ins.uid, _gameInfo.winSide);
        }
        else
        {
            // The tutorial adds its points directly and finishes at once through ProcGameEnd.
            Character.ins.AddPoint(_gameInfo.schoolPoint);
            ProcGameEnd();
        }
    }

    /// <summary>
    /// Gives coins, takes costCoin and adds exp, each only when positive. It marks the stage passed
    /// on winSide 1 outside the tutorial, then opens the result screen and closes this one, which
    /// destroys the mode component.
    /// </summary>
    public void ProcGameEnd()
    {
        //發.獎勵(錢, 經驗, 點數)
        if (_gameInfo.winCoin > 0)
        {
            //贏得的獎勵
            Character.GiveItem(GameBase.ITEM_COIN, _gameInfo.winCoin);
        }

        if (_gameInfo.costCoin > 0)
        {
            Character.DelItem(GameBase.ITEM_COIN, _gameInfo.costCoin);
        }

        if (_gameInfo.exp > 0)
        {
            Character.ins.AddExp(_gameInfo.exp);
        }

        if(_gameInfo.winSide == 1 && !tutorial)
        {
            Character.ins.PassTheStage(_stageID, Character.ins.expeditionInfo.type);
        }
        UIExpeditionBattleInfoController.instance.Open(
            _gameInfo, _stageID, Character.ins.charID); //秀UI, 誰贏, exp
        Close();
    }

    public int GetWinTimsBonus(int winTimes)
    {
        int win = winTimes;
        // Indexed by streak length: 2 gives 15 and 9 gives 120. A negative streak or one of 10 or
        // more gives 0.
        int[] wBonus = new int[] { 0, 0, 15, 20, 30, 40, 60, 80, 100, 120 };
        int wB = 0;
        if (win >= 0 && win < wBonus.Length)
        {
            wB = wBonus[win];
        }
        return wB;
    }

    [SerializeField]
    private GameObject _goMode1Tabel;
    [SerializeField]
    private GameObject _goMode2Tabel;
    //結束
    [SerializeField]
    private UIButton _btnDirectQuit;
    public void OnBtnQuitClick()
    {
        //教學模式不能放棄
        if(tutorial)
        {
            return;
        }

        if (!questionPlay.canGiveUp)
        {
            return;
        }

        // The dialog calls back by method name, so "OnConfirm" must match the method below.
        UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel,
                 StrUtil.instance.Get(1105), "OnConfirm", this);
    }

    void OnConfirm(DialogOption.OptionType option)
    {
        // Only an OK choice abandons the battle.
        if (option != DialogOption.OptionType.OK)
            return;
        mode.GiveUp();
    }

    private void OnApplicationFocus(bool focus)
    {
        // When focus is lost, the server time is stored. When focus returns, a time sync is
        // requested, and its callback SyncTimeCallBack measures the absence.
        _focus1P = focus;
        
        //紀錄Focus狀態
        if(_focus1P)
        {
            NetworkLib.instance.SendSyncTime();
        }
        else
        {
            leaveTimeTick = NLServerTime.time;
        }

        if(TeamRoomManager.instance.isActive)
        {
            // Tells the other clients about the focus change; SendOutgoingCommands pushes the
            // queued RPC out right away instead of waiting for the next regular send.
            _networkView.RPC("RpcIdle", PhotonTargets.Others, PhotonNetwork.player.ID, focus);
            PhotonNetwork.networkingPeer.SendOutgoingCommands();
        }
    }

    private void SyncTimeCallBack()
    {
        // Does nothing without a mode, without a stored leave time, in the tutorial, or after the
        // game has ended.
        if(null == mode ||
            leaveTimeTick == 0 ||
            tutorial ||
            _gameEnd)
        {
            return;
        }

        _backTimeTick = NLServerTime.time;
        // An absence longer than 20 seconds, for example 25 seconds, abandons the battle.
        if(new TimeSpan(_backTimeTick - leaveTimeTick).TotalSeconds > 20)
        {
            mode.GiveUp();
        }
        // Reset so that later time syncs do not count the same absence again.
        leaveTimeTick = 0;
    }
    #endregion


    /// <summary>
    /// Received from other clients' OnApplicationFocus. Regaining focus removes every entry for
    /// that user, while losing it appends one, so repeated losses add duplicate entries.
    /// </summary>
    [PunRPC]
    private void RpcIdle(int userID, bool focus)
    {
        if (focus)
        {
            _idleList.RemoveAll(x => { return x.userID == userID; });
        }
        else
        {
            IdleInfo idleInfo = new IdleInfo();
            idleInfo.userID = userID;
            idleInfo.lostTimeTick = NLServerTime.time;
            _idleList.Add(idleInfo);
        }

        CheckIdle();
    }

    public void CheckIdle()
    {
        // With no entries the panel closes. Otherwise, only before QA has started, it opens the
        // panel with each idle player's countdown; after that, only Update's scan keeps the text
        // current.
        if (_idleList.Count <= 0)
        {
            waitPlayer.Close();
        }
        //開始QA,停掉倒數
        else if (!QAStart)
        {
            long tick = NLServerTime.time;
            TimeSpan ts;
            string info = string.Empty;
            PhotonPlayer player = null;
            for (int i = 0; i < _idleList.Count; i++)
            {
                ts = new TimeSpan(tick - _idleList[i].lostTimeTick);
                player = TeamRoomManager.GetPlayerByID(_idleList[i].userID);
                if (player != null)
                {
                    if (info.Length > 0)
                        info += "\n";
                    info += string.Format(StrUtil.instance.Get(1951), player.name, 20 - ts.TotalSeconds);
                }
            }

            waitPlayer.Open();
            lbWaitPlayer.text = info;
            
        }
    }
    private class IdleInfo
    {
        public int userID;

        /// <summary>
        /// Server-time tick at which the player reported losing focus; the 20 second limit is
        /// measured from it.
        /// </summary>
        public long lostTimeTick;
    }

    private List<IdleInfo> _idleList = new List<IdleInfo>();

    private long _lastIdleCheckTick;

    public UIOpenClose keepPlayConfirm;

    public UILabel lbKeepPlayConfirm;

    public UIOpenClose waitPlayer;

    public UILabel lbWaitPlayer;

    /// <summary>
    /// Set in Open, returned by the mode property and destroyed in Close.
    /// </summary>
    private BattleMode _battleMode;
}
