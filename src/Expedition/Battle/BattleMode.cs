/*
 * Runs a one-on-one expedition battle in which the local player (1P) answers timed questions
 * against an opponent (2P), either offline or in a Photon room. A mode state machine drives each
 * round: Update acts once per mode change, and ChangeMode waits until every peer has called Ready,
 * which sets its Signal property. Offline the local player switches modes directly; in a room the
 * server switches and broadcasts each new mode to clients by name. Each round dequeues one number
 * for the board, runs a question, and applies the 1P attack from LeftAnswer and then the 2P attack
 * from RightAnswer. When the numbers run out or someone dies, the player may pay to continue or
 * the battle ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using BelsaLix;
using BelsaLix.Socket.Team;
using GamePlay;
using Model.DBF;
using ToolLib = NLToolLib.ToolLib;

namespace Expedition.Battle {

// 遠征戰鬥控制器
public class BattleMode : MonoBehaviour {
    
    private const int baseATK = 80;
    
    private QuestionPlay _questPlay;
    private UIExpeditionBattleController _mainController;

    /// <summary>
    /// Board of numbers 1–9. A correct answer toggles the cell holding the round's number, and
    /// newly completed lines decide whether 1P attacks with a skill.
    /// </summary>
    private GamePlay.TTT _myTTT;

    private int _round = 1;
    /// <summary>
    /// Result of 1P's answer this round: 0 = not answered yet, 1 = wrong, 2 = right. RoundStart
    /// resets it, and LeftAnswer only runs while it is 0.
    /// </summary>
    private int _status1P;
    private int _winCount1P;

    private BattlePlayer _player1P;
    private BattlePlayer _player2P;

    /// <summary>
    /// Numbers still to be played, one per round. When it is empty, CheckGameEnd ends the run.
    /// </summary>
    private Queue<int> NumQueue;

    
    private int _continueWin1P;
    /// <summary>
    /// Highest 1P streak in this battle, kept up to date by the continueWin1P setter and reported
    /// through GameInfo.
    /// </summary>
    public int maxContinueWin1P;

    /// <summary>
    /// Set while the top-up dialog is open, so that Update can reopen the continue dialog once the
    /// shop and cash dialogs have both closed.
    /// </summary>
    private bool _shopping = false;
    

    private PhotonView _networkView;

    /// <summary>
    /// Battle phases in the order they are reached. Online play begins at SyncViewID and offline
    /// play at Start.
    /// </summary>
    public enum Mode { None, SyncViewID, SyncSeed, Start, Tutorial, TutorialEnd, Chat, CheckGameEnd, RoundStart, QAStart, KeepPlayConfirm, Die, RoundEnd, End, Quit }
    
    private Mode _mode;
    private Mode _lastMode;

    /// <summary>
    /// Number dequeued for the current round. It stays -1 until the first PickNum.
    /// </summary>
    private int toggleNum = -1;

    /// <summary>
    /// Seconds allowed per question. It also feeds the 1P bonus: with 10 seconds and a 5-second
    /// answer, the bonus is ceil((10-5)*0.2*100) = 100.
    /// </summary>
    private float _totalTime = 10f;

    // 連續答對才會加一
    private int continueWin1P {
        get {
            return _continueWin1P;
        }
        // Every write also raises maxContinueWin1P, so the best streak survives when the streak
        // resets to 0.
        set {
            _continueWin1P = value;
            maxContinueWin1P = Math.Max(_continueWin1P, maxContinueWin1P);
        }
    }

    /// <summary>
    /// Number of paid continues taken so far. Cost rows are looked up at index _keepPlayTimes + 1.
    /// </summary>
    private int _keepPlayTimes;
    /// <summary>
    /// Countdown of 2P attacks until its skill, reset from _toggleBossSkillRounds after each skill
    /// use.
    /// </summary>
    private int _bossSkillRounds;
    private int _toggleBossSkillRounds;


    void Awake() {
        _mainController = GetComponent<UIExpeditionBattleController>();
        
		// Clears the local ready signal before any mode handshake can read it.
		TeamRoomManager.SetPlayerProp(PhotonNetwork.player, BelsaLix.Socket.Team.PlayerField.Signal, false);

        _questPlay = _mainController.questionPlay;

        _networkView = GetComponent<PhotonView>();
        if(_onlineMode) {
            _networkView.viewID = PhotonNetwork.AllocateViewID();
            TeamRoomManager.instance.networkViewBattleMode = _networkView;
        }
        
        _questPlay.Close();

        _mode = Mode.None;
        // A value outside Mode, so the first Update sees a change and enters the switch for
        // Mode.None.
        _lastMode = (Mode)99;

		_player1P = _mainController.player1P;
		_player2P = _mainController.player2P;

        _bossSkillRounds = _toggleBossSkillRounds = _mainController.BossUseSkillRound;
        // A skill countdown of zero or less gets a fixed text instead of the formatted round
        // count.
        _mainController.lbBossSkillRounds.text = _bossSkillRounds <= 0 ? StrUtil.instance.Get(1953) :
            string.Format(StrUtil.instance.Get(1952), _bossSkillRounds);
        TeamRoomManager.instance.InGame();
    }

    void Start() {
        // Online play first waits for view IDs and the random seed to sync. Offline play skips
        // straight to Start and signals ready at once.
        if(_onlineMode) {
            
            StartCoroutine(ChangeMode(Mode.SyncViewID));
            StartCoroutine(TeamRoomManager.instance.SyncViewID());
            StartCoroutine(WaitSyncViewID());
        } else {
            StartCoroutine(ChangeMode(Mode.Start));
            Ready();
        }
    }

    public void SetRoundTime(int time) {
        _totalTime = time;
    }

    /// <summary>
    /// Polls every 0.1 s until the room manager reports the view ID sync, then signals ready so the
    /// pending ChangeMode(SyncViewID) can finish.
    /// </summary>
    IEnumerator WaitSyncViewID() {
        while(!TeamRoomManager.instance.syncViewID) {
            yield return new WaitForSeconds(0.1f);
        }
        Ready();
    }

    /// <summary>
    /// Rebuilds the board and the number queue. It runs at game start and again after each
    /// continue. A tutorial board is built without the shared random, and all other boards use it.
    /// </summary>
    void Init() {

        if(_mainController.tutorial) {
            _myTTT = new GamePlay.TTT();
        } else {
            _myTTT = new GamePlay.TTT(_mainController.random);
        }

        _mainController.UpdateMyTTT(_myTTT);
        _mainController.SetTTTVisible(true);

        InitNumQueue();

        _mainController.effectCtrl1P.Init();
        _mainController.effectCtrl2P.Init();
        _mainController.effectCtrl1P.UpdateSkillBuffValue(_player1P);
        _mainController.effectCtrl2P.UpdateSkillBuffValue(_player2P);
    }

    /// <summary>
    /// Marks this peer as done with the current step. The server's ChangeMode waits for this signal
    /// from every player.
    /// </summary>
    void Ready() {
        TeamRoomManager.SetPlayerProp(PhotonNetwork.player, BelsaLix.Socket.Team.PlayerField.Signal, true);
    }

    /// <summary>
    /// Forfeit: 1P's HP is zeroed and the controller ends the game. It has no effect once the
    /// battle has reached End or Quit.
    /// </summary>
    public void GiveUp() {
        if(_mode == Mode.End || _mode == Mode.Quit) { return; }
        _player1P.nowHP = 0;
        _mainController.GameEnd();
        _mode = Mode.Quit;
    }

    /// <summary>
    /// True when all nine numbers have been played or either side has no HP left.
    /// </summary>
    bool CheckGameEnd() {

        // 題目打完
        if(NumQueue.Count == 0) {
            return true;
        }

        // 死亡
        if(_player1P.nowHP <= 0 || _player2P.nowHP <= 0) {
            return true;
        }

        return false;
    }

    void InitNumQueue() {

        int[] list;
        if(_mainController.tutorial) {
            // Tutorial order always opens with 1, 5 and 9. Only the other six numbers are shuffled
            // into positions 3–8.
            list = new int[9] { 1, 5, 9, 2, 3, 4, 6, 7, 8, };
            int[] shuffle = new int[6] { 2, 3, 4, 6, 7, 8 };
            ToolLib.Shuffle<int>(shuffle, null);
            Array.Copy(shuffle, 0, list, 3, 6);

        } else {
            list = new int[9] { 1, 2, 3, 4, 5, 6, 7, 8, 9, };
            // The shared seeded random makes both peers shuffle into the same order.
            ToolLib.Shuffle<int>(list, _mainController.random);
        }
        NumQueue = new Queue<int>(list);
    }

    void GameStart() {

        Init();

        _continueWin1P = 0;
        maxContinueWin1P = 0;
        SoundManager.instance.PlayEventSound(10, true);
		StartCoroutine(_mainController.SetHp(0, _player1P.nowHP));
		StartCoroutine(_mainController.SetHp(1, _player2P.nowHP));

        _mode = Mode.Start;

        _player1P.target = _player2P;
        _player2P.target = _player1P;
    }

    IEnumerator Chat1() {

        yield return StartCoroutine(_mainController.Chat1());
        Ready();
    }

    IEnumerator Chat2(int side) {
        yield return StartCoroutine(_mainController.Chat2(side));
    }

    IEnumerator Chat3() {
        

        // A tie counts as a win for side 1.
        int winSide = _player1P.nowHP > _player2P.nowHP ? 0 : 1;
        _mainController.effectCtrl1P.Init();
        _mainController.effectCtrl2P.Init();
        _mainController.ChangeNpcMotion(0, winSide == 0 ? NpcMotion.Win : NpcMotion.Defeated);
        _mainController.ChangeNpcMotion(1, winSide == 1 ? NpcMotion.Win : NpcMotion.Defeated);
        yield return StartCoroutine(_mainController.Chat3(winSide));
        Ready();
    }

    /// <summary>
    /// Mode handshake. A client only waits until the server's RPC has set _mode to m. The server,
    /// or an offline player, waits until allReady, sets the mode, broadcasts it if it is the
    /// server, and then clears every signal for the next step.
    /// </summary>
    IEnumerator ChangeMode(Mode m) {
        while(TeamRoomManager.instance.isClient) {
            if(_mode != m) {
                yield return new WaitForSeconds(0.1f);
            } else {
                yield break;
            }
        }

        while(!allReady) {
            yield return new WaitForSeconds(0.1f);
        }
        _mode = m;
        if(TeamRoomManager.instance.isServer) {
            _networkView.RPC("ChangeMode_StoC", PhotonTargets.Others, _mode.ToString());
        }
        ClearAllSignal();
    }

    void ClearAllSignal() {
        // Only the server, or a game with no active room manager, resets signals.
        if(TeamRoomManager.instance.isActive && !TeamRoomManager.instance.isServer) { return; }
        for(int i=0; i<PhotonNetwork.playerList.Length; i++) {
            TeamRoomManager.SetPlayerProp(PhotonNetwork.playerList[i], PlayerField.Signal, false);
        }
    }

    [PunRPC]
    void ChangeMode_StoC(string m) {
        // The server already switched in ChangeMode. Clients adopt the mode and clear their own
        // signal for the next handshake.
        if(TeamRoomManager.instance.isServer) { return; }
        _mode = (Mode)Enum.Parse(typeof(Mode), m);
        TeamRoomManager.SetPlayerProp(PhotonNetwork.player, BelsaLix.Socket.Team.PlayerField.Signal, false);
    }

    /// <summary>
    /// The server picks the seed from the whole seconds of Time.time, seeds both its own randoms
    /// and sends the seed to clients, so question and number order match on every peer.
    /// </summary>
    void SyncSeend() {
        if(TeamRoomManager.instance.isClient) { return; }
        int seed = (int)Time.time;
        _mainController.random = new System.Random(seed);
        QuestionSys.instance.random = new System.Random(seed);
        _networkView.RPC("SyncSeed_StoC", PhotonTargets.Others, seed);
        Ready();
    }

    [PunRPC]
    void SyncSeed_StoC(int seed) {
        if(!TeamRoomManager.instance.isClient) { return; }
        _mainController.random = new System.Random(seed);
        QuestionSys.instance.random = new System.Random(seed);
        Ready();
    }

    /// <summary>
    /// The switch runs only on the frame _mode changes. The one exception is Tutorial, which is
    /// polled every frame until the tutorial closes.
    /// </summary>
    void Update() {

        if(_lastMode != _mode) {
            _lastMode = _mode;

        } else if(_mode != Mode.Tutorial) {
            // Once the player has closed both top-up dialogs, the continue prompt opens again.
            if(_mode == Mode.KeepPlayConfirm && _shopping && !UIShopController.instance.visible && !UICashFlowDialogController.instance.visible) {
                _shopping = false;
                KeepPlayConfirm();
            }
            return;
        }

        switch(_mode) {
            case Mode.None:
                break;
            case Mode.SyncViewID:
                StartCoroutine(ChangeMode(Mode.SyncSeed));
                SyncSeend();
                break;
            case Mode.SyncSeed:
                StartCoroutine(ChangeMode(Mode.Start));
                Ready();
                break;
            case Mode.Start:
                GameStart();
                StartCoroutine(ChangeMode(Mode.CheckGameEnd));
                // During a tutorial Chat1, and with it the ready signal, is held back until
                // TutorialEnd.
                if(TutorialManager.instance.isActive) {
                    _mode = Mode.Tutorial;
                } else {
                    StartCoroutine(Chat1());
                }
                break;
            case Mode.Tutorial:
                if(!TutorialManager.instance.isActive) {
                    _mode = Mode.TutorialEnd;
                }
                break;
            case Mode.TutorialEnd:
                if(!TutorialManager.instance.isActive) {
                    StartCoroutine(Chat1());
                }
                break;
            case Mode.CheckGameEnd:
                if(CheckGameEnd()) {
                    // Numbers ran out with 2P still alive, so a continue is offered. Otherwise the
                    // battle ends.
                    if(_player2P.nowHP > 0 && _mode != Mode.Quit) {
                        StartCoroutine(ChangeMode(Mode.KeepPlayConfirm));
                        Ready();
                    } else {
                        NGUITools.SetActive(_mainController.goBattleEnd.gameObject, true);
                        StartCoroutine(ChangeMode(Mode.End));
                        StartCoroutine(Chat3());
                    }
                    
                } else {
                    StartCoroutine(ChangeMode(Mode.RoundStart));
                    Ready();
                }
                break;
            case Mode.KeepPlayConfirm:
                KeepPlayConfirm();
                break;
            case Mode.RoundStart:
                StartCoroutine(RoundLoop());
                break;
            case Mode.QAStart:
                StartCoroutine(QAStart());
                break;
            case Mode.End:
                StartCoroutine(GameEnd());
                break;
            case Mode.Quit:
                break;
        }
	}

    void ShowWaitKeepPlay(bool show) {
        if(!show) {
            _mainController.keepPlayConfirm.Close();
        } else {
            // Tells a non-master player that the master client decides on continuing.
            _mainController.lbKeepPlayConfirm.text = string.Format(StrUtil.instance.Get(1954), PhotonNetwork.masterClient.name);
            _mainController.keepPlayConfirm.Open();
        }
    }

    public void OnDirectQuit(GameObject go) {
        ShowWaitKeepPlay(false);
        GiveUp();
    }

    void KeepPlayConfirm() {

        // Only the master client, or an offline player, pays for and chooses the continue.
        if(_onlineMode && !PhotonNetwork.isMasterClient) {
            ShowWaitKeepPlay(true);
            return;
        }

        // If no cost row exists for this continue count, the last row in the table is used.
        ContinueStageLib conData = DBFManager.teamPlayContinueLib.Data(_keepPlayTimes + 1) as ContinueStageLib;

        if(conData == null) {
            conData = DBFManager.teamPlayContinueLib.Last as ContinueStageLib;
        }

        // A row with no item or a zero cost gets a plain OK/Cancel prompt. Any other row shows its
        // cost in the coin, gold or stamina slot that matches its ItemID.
        if(conData.ItemID <= 0 || conData.Value == 0) {
            UIDialogController.instance.OpenTween(
                UIDialogController.DialogType.OKCancel,
                StrUtil.instance.Get(1955),
                "OnConfirmKeepPlay",
                this
            );    
        } else {
            string desc = StrUtil.instance.Get(1956);
            string title = StrUtil.instance.Get(100007);
            UIPayItemDialogController.instance.OpenTween(
                desc,
                title,
                conData.ItemID == GameBase.ITEM_COIN ? conData.Value : 0,
                conData.ItemID == GameBase.ITEM_GOLD ? conData.Value : 0,
                conData.ItemID == GameBase.ITEM_STAMINA ? conData.Value : 0,
                0,
                "OnConfirmKeepPlay",
                this
            ); 
        }
    }

    void OnConfirmKeepPlay(DialogOption.OptionType option, params object[] param) {
        // Declining ends the battle here and tells the other peers to end as well.
        if(option != DialogOption.OptionType.OK) {
            NGUITools.SetActive(_mainController.goBattleEnd.gameObject, true);
            StartCoroutine(ChangeMode(Mode.End));
            StartCoroutine(Chat3());
            if(_onlineMode) {
                _networkView.RPC("RPC_KeepPlay", PhotonTargets.Others, false);
            }
            return;
        }

        ContinueStageLib conData = DBFManager.teamPlayContinueLib.Data(_keepPlayTimes + 1) as ContinueStageLib;

        if(conData == null) {
            conData = DBFManager.teamPlayContinueLib.Last as ContinueStageLib;
        }
        
        // If the cost cannot be deducted, a top-up dialog opens, and _shopping makes Update reopen
        // the prompt afterwards.
        if(conData.ItemID > 0 && conData.Value > 0 && !Character.CheckDelItem(conData.ItemID, conData.Value)) {
            _shopping = true;
            UICashFlowDialogController.instance.OpenTween(
                StrUtil.instance.Get(1957),
                conData.ItemID == GameBase.ITEM_COIN ? conData.Value : 0,
                conData.ItemID == GameBase.ITEM_GOLD ? conData.Value : 0
            );
            return;
        }

        // Sends the continue request to the server. A successful reply arrives through
        // KeepStageServerOK.
        NetworkLib.instance.SendKeepExpeditionStage(Character.ins.uid);
    }

    /// <summary>
    /// Continues only if the local character accepts the continue. Online, the RPC goes to every
    /// peer including this one.
    /// </summary>
    public void KeepStageServerOK() {
        if(!Character.ins.KeepPlay(_keepPlayTimes)) { return; }
        if(_onlineMode) {
            _networkView.RPC("RPC_KeepPlay", PhotonTargets.All, true);
        } else {
            RPC_KeepPlay(true);
        }
    }

    [PunRPC]
    void RPC_KeepPlay(bool ok) {

        // A refused continue ends the battle on this peer.
        if(!ok) {
            Debug.Log("???");
            ShowWaitKeepPlay(false);
            NGUITools.SetActive(_mainController.goBattleEnd.gameObject, true);
            StartCoroutine(ChangeMode(Mode.End));
            StartCoroutine(Chat3());
            return;
        }

        ShowWaitKeepPlay(false);

        // Only 1P is healed. 2P keeps its current HP, and Init deals a fresh board and nine new
        // numbers.
        _player1P.nowHP = _player1P.maxHP;
        StartCoroutine(_mainController.SetHp(0, _player1P.nowHP));
        _player1P.skillEffect = new SkillEffect();
        _player2P.skillEffect = new SkillEffect();
        _mainController.effectCtrl1P.StopAllBuffAni();
        _mainController.effectCtrl2P.StopAllBuffAni();
        Init();
        _keepPlayTimes++;

        // Signals ready first so the server's ChangeMode(CheckGameEnd) can complete.
        Ready();
        StartCoroutine(ChangeMode(Mode.CheckGameEnd));
    }

    IEnumerator RoundLoop() {

        _mainController.effectCtrl1P.Init();
        _mainController.effectCtrl2P.Init();

        _questPlay.canGiveUp = true;

        PickNum();
        RoundStart();
       
        // _round is post-incremented, so the NPC-change animation plays from the second round
        // onward.
        if(_round++ > 1) {
            yield return StartCoroutine(_mainController.ShowChangeNPC());
        }
		// The player references are read again from the controller after the NPC change, and the
		// targets are linked again.
		_player1P = _mainController.player1P;
		_player2P = _mainController.player2P;
        _player1P.target = _player2P;
        _player2P.target = _player1P;

        yield return StartCoroutine(ShowPickNumAni());
        StartCoroutine(ChangeMode(Mode.QAStart));
        Ready();

    }

    /// <summary>
    /// One question round: 1P's answer reaches LeftAnswer during the question, then 2P attacks
    /// through RightAnswer, the animations play and the mode returns to CheckGameEnd.
    /// </summary>
    IEnumerator QAStart() {

        int qID = _mainController.PickQuestion();
        
        _questPlay.Open();
        yield return StartCoroutine(_questPlay.QAStart(qID, _totalTime));
        RightAnswer();

        _questPlay.Close();

		// Remaining HP as a 0–1 fraction for the battle animation.
		_mainController.GetBattleInfo(0).remainsHp = (float)_player1P.nowHP / (float)_player1P.maxHP;
		_mainController.GetBattleInfo(1).remainsHp = (float)_player2P.nowHP / (float)_player2P.maxHP;

		yield return StartCoroutine(_mainController.ShowBattleAni(_status1P));
        
        yield return new WaitForSeconds(0.6f);
        // RoundEnd is set locally so that Update reacts when the handshake later switches to
        // CheckGameEnd.
        _mode = Mode.RoundEnd;
        StartCoroutine(ChangeMode(Mode.CheckGameEnd));
        Ready();
    }

    void RoundStart() {
        _status1P = 0;
        _mainController.lbLeftToggleTime.text = string.Format(StrUtil.instance.Get(1101), 0);
        _mainController.lbBossSkillRounds.text = _bossSkillRounds <= 0 ? StrUtil.instance.Get(1953) :
            string.Format(StrUtil.instance.Get(1952), _bossSkillRounds);
        _mainController.ClearBattleInfo();
        // Both slots start at the current HP. Attack overwrites slot [side] with the HP after that
        // side's attack.
        _mainController.GetBattleInfo(0).hpList = new int[] {_player1P.nowHP, _player1P.nowHP};
        _mainController.GetBattleInfo(1).hpList = new int[] {_player2P.nowHP, _player2P.nowHP};
    }

    // 選號碼
    void PickNum() {
        // Dequeues the round's number and rebuilds the queue from what is left.
        toggleNum = NumQueue.Dequeue();
        NumQueue = new Queue<int>(NumQueue);
    }

    // 生成號碼確認特效
    IEnumerator ShowPickNumAni() {
        yield return StartCoroutine(_mainController.ShowPickNumEffect(toggleNum));
    }

    // 遊戲結束
    IEnumerator GameEnd() {
        
        // Waits 2 seconds before handing over to the controller's game-end and marking the battle
        // Quit.
        yield return new WaitForSeconds(2f);
        _mainController.GameEnd();
        _mode = Mode.Quit;
    }

    public GamePlay.TTT GetMyTTT() {
        return _myTTT;
    }

    /// <summary>
    /// 正解 
    /// </summary>
    void RightAnswer() {

        // 2P's attack reads 1P's recorded answer time. That time is 0 when 1P was wrong or did not
        // answer, and it is then treated as 10.
        float ansTime = _mainController.GetBattleInfo(0).answerTime;
        ansTime = ansTime == 0f ? 10f : ansTime;
        // For example, a 1P time of 3 gives (7+3)*0.2 = 2.0, so the bonus is 200.
        float rawPercent = (7f + ansTime) * 0.2f;
        int bonus = Mathf.CeilToInt(rawPercent * 100f);
        ShowAnsBonus(1, bonus);


        // 2P always attacks as if correct.
        StartCoroutine(Attack(1, true, true));

		// The coroutine runs synchronously up to its first yield, so HP is already updated here.
		if (_player1P.nowHP <= 0)
			_mode = Mode.Die;
    }

    /// <summary>
    /// 左下的Player答對或寫錯 
	/// NPC答題結束時觸發
    /// </summary>
    /// <param name="correct">答對或答錯.</param>
	public void LeftAnswer(bool correct, bool needShowAnsEffect=true)
    {
		
		// Only the first answer of a round counts.
		if (_status1P != 0)
			return;

		int side = 0;

		int idx = _myTTT.IndexOf(toggleNum);

        // Only a correct answer toggles the cell, and only when the number is on the board.
        if(idx != -1 && correct) {
		    _myTTT.Toggle( idx, correct );
        }

		float ansTime = (float)Math.Round(_mainController.questionPlay.status1P.ansTime, 2);
		// A wrong answer stores 0, which RightAnswer then turns into a time of 10.
		_mainController.GetBattleInfo(side).answerTime = correct ? ansTime : 0f;
		if (correct) {
		    _mainController.lbLeftToggleTime.text = string.Format(StrUtil.instance.Get(1101), ansTime);
			_winCount1P++;

			float rawPercent = (_totalTime - ansTime) * 0.2f;
			int bonus = Mathf.CeilToInt(rawPercent * 100);
			ShowAnsBonus(side, bonus);


		}

		StartCoroutine(Attack(side, correct, needShowAnsEffect));
        _status1P = correct ? 2 : 1;
		// A correct answer extends the streak, and a wrong one resets it to 0.
		continueWin1P = _status1P == 2 ? continueWin1P + 1 : 0;

        // Streak effects appear from the second correct answer in a row.
        if (continueWin1P > 1)
        {
            _mainController.effectCtrl1P.ShowContinuous(continueWin1P, _mainController.GetWinTimsBonus(continueWin1P));
        }

        // Attack has already applied damage before its first yield, so this check sees the new HP.
        if (_player2P.nowHP <= 0)
            _mode = Mode.Die;

        _mainController.ChangeNpcMotion(0, correct ? NpcMotion.GoodMove : NpcMotion.BadMove);
        _mainController.ChangeNpcMotion(1, correct ? NpcMotion.BadMove : NpcMotion.GoodMove);
    }

    //--- 特效 ---

    /// <summary>
    /// 能力加成效果生成
	/// 顯示有什麼方式可以提升輸出傷害
    /// </summary>
    void ShowAnsBonus(int side, int bonus) {

		// Side 0 uses the 1P effect controller, and any other value uses the 2P controller.
		EffectControl effectCtrl = side == 0 ? _mainController.effectCtrl1P : _mainController.effectCtrl2P;

		effectCtrl.ShowPowerBonus(bonus);
    }


    /// <summary>
    /// 攻擊 (正解)
    /// </summary>
	IEnumerator Attack(int side, bool correct, bool needShowAnsEffect) {
        
        // Once a side has died, no later attack this round is applied.
        if(_mode == Mode.Die) { yield break; }

        GamePlay.TTTLineFlag newLines = _myTTT.GetNewLine();

		BattlePlayer atker  = side == 0 ? _player1P : _player2P;
		BattlePlayer target = side == 1 ? _player1P : _player2P;

		BattleInfo atkerInfo  = _mainController.GetBattleInfo(side);
		BattleInfo targetInfo = _mainController.GetBattleInfo(side == 0 ? 1 : 0);
		int count = 0;
		if (correct) {

		    if (side == 0) {
				// Counts the TTTLineFlag values that share bits with the new lines, so two lines
				// completed at once give a skill level of 2.
				IEnumerator itor = Enum.GetValues(typeof(GamePlay.TTTLineFlag)).GetEnumerator();
		        itor.Reset();
		        while (itor.MoveNext()) {
		            if(((int)itor.Current & (int)newLines) > 0)
		                count++;
		        }

		    } else if(side == 1) {
                // The check is on the value before the decrement. A countdown of 3 fires the skill
                // on the fourth 2P attack, and a countdown of 0 fires on every attack.
                if(_bossSkillRounds-- == 0) {
                    count = 1;
                    _bossSkillRounds = _toggleBossSkillRounds;
                }
            }

			int oldHp = 0;
			int oldAtkerHp = 0;
            int dmg = 0;

			// Both sides scale their attack by 1P's recorded answer time.
			float ansTime = _mainController.GetBattleInfo(0).answerTime;

		    oldAtkerHp = atker.nowHP;
		    oldHp = target.nowHP;
            if(count > 0) {
                // count == 0 不會使用技能
                atker.UseSkill(count, ansTime);
                // In the tutorial a 1P skill always knocks out the target.
                if(_mainController.tutorial && side == 0) {
                    target.nowHP = 0;
                }
            } else {
                dmg = atker.CalAtk(ansTime);
                target.nowHP -= dmg;
            }

			// Changes in HP are recorded before clamping, so dmgHp is negative when damage is
			// taken and can exceed the HP that was left.
			atker.healHp = atker.nowHP - oldAtkerHp;
			target.dmgHp = target.nowHP - oldHp;
			target.nowHP = Mathf.Max(0, target.nowHP);

            LogUtil.instance.Log((side == 0 ? "2P" : "1P")+"原hp: "+oldHp+", 新hp: "+target.nowHP);

			atkerInfo.lineLinked = count;
			atkerInfo.newLines = newLines;
		}

		// Each info's list keeps its player's HP after the 1P attack in [0] and after the 2P
		// attack in [1].
		atkerInfo.hpList[side] = atker.nowHP;
		targetInfo.hpList[side] = target.nowHP;


		// The answer animation is the only yield, so all HP changes above take effect at once.
		if (needShowAnsEffect)
            yield return StartCoroutine( _mainController.ShowAnsEffect(toggleNum, side, correct));

    }

	public object GameInfo() {
		UIExpeditionBattleController.GameInfo gameInfo = new UIExpeditionBattleController.GameInfo();
		// winSide is 1 when 2P has no HP left, and 0 otherwise.
		gameInfo.winSide = _player2P.nowHP <= 0 ? 1 : 0;
		gameInfo.winTimes = maxContinueWin1P;
		return gameInfo;
	}

    /// <summary>
    /// Offline, only the local signal is checked. In a room, any player whose SyncViewID and Signal
    /// are both false blocks the handshake.
    /// </summary>
    private bool allReady {
        get {
            bool ready = false;
            if(!PhotonNetwork.inRoom) {
                ready = TeamRoomManager.GetPlayerProp<bool>(PhotonNetwork.player, BelsaLix.Socket.Team.PlayerField.Signal);
            } else {
                for(int i=0; i<PhotonNetwork.playerList.Length; i++) {
                    if(!TeamRoomManager.GetPlayerProp<bool>(PhotonNetwork.playerList[i], BelsaLix.Socket.Team.PlayerField.SyncViewID)
                        && !TeamRoomManager.GetPlayerProp<bool>(PhotonNetwork.playerList[i], BelsaLix.Socket.Team.PlayerField.Signal)) {
                        return false;
                    }
                }
                ready = true;
            }
            return ready;
        }
    }

    private bool _onlineMode {
        get {
            return PhotonNetwork.inRoom;
        }
    }
    #region Photon

	/// <summary>
	/// When the connection is lost before the battle has ended, a notice opens, and confirming it
	/// forfeits through OnConfirmLose.
	/// </summary>
	public void OnDisconnectedFromPhoton() {
		if(_mode == Mode.End || _mode == Mode.Quit) { return; }
        // 掉線
        UIDialogController.instance.OpenTween(
				        UIDialogController.DialogType.OK,
				        StrUtil.instance.Get(1958),
				        "OnConfirmLose",
				        this
				    );
	}

	void OnConfirmLose(){
		if (_mode == Mode.End || _mode == Mode.Quit) { return; }
        GiveUp();
	}

    /// <summary>
    /// Shows a notice that another player left, unless the battle has ended or the controller's
    /// leaveTimeTick is nonzero.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer player) {
        if(_mainController.leaveTimeTick != 0 || _mode == Mode.End || _mode == Mode.Quit) { return; }
        UIDialogController.instance.OpenTween(
                        UIDialogController.DialogType.OK,
                        player.name + StrUtil.instance.Get(1959));
        
    }
    #endregion
}

}
