/*
 * Runs a two-player networked quiz battle as a state machine over _mode. The master client changes
 * mode only after the other client reports ready, then sends the new mode by name, and each side
 * runs the matching step when Update sees _mode change. Both sides seed System.Random from a value
 * the master sends, so their shuffled numbers and boards match. Each round draws one number from 1
 * to 9, checks both boards for new lines, runs a timed question, and turns LeftAnswer/RightAnswer
 * results into attacks through BattlePlayer. The game ends when the nine numbers run out, a
 * player's HP reaches zero, or someone gives up or leaves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BelsaLix.Socket;
using ToolLib = NLToolLib.ToolLib;
using GamePlay;

public class BattleModeB : MonoBehaviour, IBattleMode
{
	/// <summary>
	/// Update acts once on each change of _mode; Die and RoundEnd have no case there and only hold
	/// state between steps.
	/// </summary>
	public enum Mode
	{
		None,
		SyncSeed,
		Start,
		Chat,
		CheckGameEnd,
		RoundStart,
		QAStart,
		Die,
		RoundEnd,
		End,
		Quit,
	}

	const int baseATK = 80;

	QuestionPlay _questPlay;
	UIBattleController _mainController;
	TTT _myTTT;
	TTT _opponentTTT;
	/// <summary>
	/// Answer state of each side in the current round: 0 unanswered, 1 wrong, 2 correct. RoundStart
	/// resets it, and Attack reads it to pick an hpList slot.
	/// </summary>
	int _status1P;
	int _status2P;
	int _winCount1P;
	int _winCount2P;
	/// <summary>
	/// True when the drawn number formed a new line on either board this round; it is passed to the
	/// question step.
	/// </summary>
	bool _fightMode;
	BattlePlayer _player1P;
	BattlePlayer _player2P;
	
	/// <summary>
	/// Shuffled numbers from 1 to 9 still to be drawn; an empty queue ends the game in
	/// CheckGameEnd.
	/// </summary>
	Queue<int> NumQueue;
	/// <summary>
	/// Writes through this property keep maxContinueWin1P in step, while GameStart resets both
	/// backing fields directly.
	/// </summary>
	int _continueWin1P;
	int continueWin1P {
		get {
			return _continueWin1P;
		}
		set {
			_continueWin1P = value;
			maxContinueWin1P = Math.Max(_continueWin1P, maxContinueWin1P);
		}
	}
	public int maxContinueWin1P;

	int _continueWin2P;
	int continueWin2P {
		get {
			return _continueWin2P;
		}
		set {
			_continueWin2P = value;
			maxContinueWin2P = Math.Max(_continueWin2P, maxContinueWin2P);
		}
	}
	public int maxContinueWin2P;

	/// <summary>
	/// Set on the master when the client calls RecvClientReady_C; ChangeMode waits on it and then
	/// clears it, so each mode change uses up one ready signal.
	/// </summary>
	bool _clientReady;
	/// <summary>
	/// Number drawn this round, -1 before the first draw.
	/// </summary>
	int toggleNum = -1;
	/// <summary>
	/// Round time in seconds used for the answer bonus; SetRoundTime overrides it.
	/// </summary>
	float _totalTime = 10f;
	PhotonView _networkView;
	Mode _mode;
	/// <summary>
	/// Starting at a value outside the enum makes the first Update run the None case.
	/// </summary>
	Mode _lastMode;

	void Awake()
	{
		_mainController = GetComponent<UIBattleController>();
		_questPlay = _mainController.questionPlay;
		_networkView = GetComponent<PhotonView>();
		// Only the master allocates a view ID; the client waits in WaitSyncViewID for RoomManager
		// to sync it before reporting ready.
		if (RoomManager.instance.isServer) _networkView.viewID = PhotonNetwork.AllocateViewID();
		RoomManager.instance.networkViewBattleModeB = _networkView;
		_questPlay.Close();
		_mode = Mode.None;
		_lastMode = (Mode)99;
		_player1P = _mainController.player1P;
		_player2P = _mainController.player2P;
		RoomManager.instance.IamReady();
	}
	
	public void SetRoundTime(int time)
	{
		_totalTime = time;
	}
	
	void Start()
	{
		StartCoroutine(RoomManager.instance.SyncViewID());
		StartCoroutine(WaitSyncViewID());
	}

	IEnumerator WaitSyncViewID()
	{
		// The master skips the wait; ClientReady_CtoS does nothing on the master anyway.
		if (RoomManager.instance.isClient) while (!RoomManager.instance.syncViewID) yield return new WaitForSeconds(0.1f);
		ClientReady_CtoS();
	}

	void Init()
	{
		// Both sides use the same seeded random but build the boards in opposite order. The first
		// board built on each side therefore comes from the same draws, so the master's own board
		// matches the client's opponent board and the other way round.
		if (RoomManager.instance.isServer){
			_myTTT = new TTT(_mainController.random);
			_opponentTTT = new TTT(_mainController.random);
		}else{
			_opponentTTT = new TTT(_mainController.random);
			_myTTT = new TTT(_mainController.random);
		}
		
		_mainController.UpdateMyTTT(_myTTT);
		_mainController.UpdateOpponentTTT(_opponentTTT);
		_mainController.SetTTTVisible(true);
		// On the client this answers the master's wait for the switch from SyncSeed to Start.
		ClientReady_CtoS();
	}

	void ClientReady_CtoS()
	{
		if (!RoomManager.instance.isServer) _networkView.RPC("RecvClientReady_C", PhotonTargets.MasterClient);
	}

	[PunRPC]
	void RecvClientReady_C()
	{
		_clientReady = true;
	}

	/// <summary>
	/// The local player forfeits: their HP goes to zero, the game ends, and the other side is told
	/// through RpcGiveUp. The End/Quit guard stops repeat calls from ending the game twice.
	/// </summary>
	public void GiveUp()
	{
		if (_mode == Mode.End || _mode == Mode.Quit) return;
		UnityEngine.Debug.Log("giveup");
		_player1P.nowHP = 0;
		_mainController.GameEnd();
		_mode = Mode.Quit;
		if (PhotonNetwork.inRoom)
			_networkView.RPC("RpcGiveUp", PhotonTargets.Others);
	}

	[PunRPC]
	public void RpcGiveUp()
	{
		if (_mode == Mode.End || _mode == Mode.Quit) return;
		UnityEngine.Debug.Log("rpcgiveup");
		_player2P.nowHP = 0;
		_mainController.GameEnd();
		_mode = Mode.Quit;
	}

	/// <summary>
	/// The game ends when all nine numbers have been drawn or when either player is at zero HP or
	/// below.
	/// </summary>
	bool CheckGameEnd()
	{
		if (NumQueue.Count == 0) return true;
		if (_player1P.nowHP <= 0 || _player2P.nowHP <= 0) return true;
		return false;
	}

	void GameStart()
	{
		// Shuffling with the shared seeded random gives both sides the same draw order.
		int[] numArray = {1, 2, 3, 4, 5, 6, 7, 8, 9};
		ToolLib.Shuffle(numArray, _mainController.random);
		NumQueue = new Queue<int>(numArray);
		_continueWin1P = 0;
		_continueWin2P = 0;
		maxContinueWin1P = 0;
		maxContinueWin2P = 0;

		SoundManager.instance.PlayEventSound(10, true);
		StartCoroutine(_mainController.SetHp(0, _player1P.nowHP));
		StartCoroutine(_mainController.SetHp(1, _player2P.nowHP));
		_mode = Mode.Start;

		// Links each player to the other so that skills which hit or debuff their target reach the
		// opponent.
		_player1P.target = _player2P;
		_player2P.target = _player1P;
	}

	IEnumerator Chat1()
	{
		yield return StartCoroutine(_mainController.Chat1());
		ClientReady_CtoS();
	}

	IEnumerator Chat2(int side)
	{
		yield return StartCoroutine(_mainController.Chat2(side));
	}

	/// <summary>
	/// Side 0 is chosen only when 1P has strictly more HP, so a tie shows 2P as the winner here.
	/// </summary>
	IEnumerator Chat3()
	{
		int winSide = _player1P.nowHP > _player2P.nowHP ? 0 : 1;
		_mainController.effectCtrl1P.Init();
		_mainController.effectCtrl2P.Init();
		_mainController.ChangeNpcMotion(0, winSide == 0 ? NpcMotion.WIN : NpcMotion.LOSE);
		_mainController.ChangeNpcMotion(1, winSide == 1 ? NpcMotion.WIN : NpcMotion.LOSE);
		yield return StartCoroutine(_mainController.Chat3(winSide));
		ClientReady_CtoS();
	}

	/// <summary>
	/// Runs only on the master: it waits for the client's ready signal, switches mode locally,
	/// sends the mode name, then clears the flag. On the client it ends at once, so the client
	/// changes mode only through ChangeMode_StoC.
	/// </summary>
	IEnumerator ChangeMode(Mode m)
	{
		if (!RoomManager.instance.isServer) yield break;
		while (!_clientReady) yield return new WaitForSeconds(0.1f);
		_mode = m;
		_networkView.RPC("ChangeMode_StoC", PhotonTargets.Others, _mode.ToString());
		_clientReady = false;
	}

	[PunRPC]
	void ChangeMode_StoC(string m)
	{
		if (RoomManager.instance.isServer) return;
		_mode = (Mode)Enum.Parse(typeof(BattleModeB.Mode), m, false);
	}

	/// <summary>
	/// Runs only on the master. The seed is Time.time cut to an int, applied to both the battle
	/// random and the question random, then sent so that SyncSeed_StoC builds the same boards and
	/// questions.
	/// </summary>
	void SyncSeend()
	{
		if (!RoomManager.instance.isServer) return;
		int randomSeed = (int)UnityEngine.Time.time;
		_mainController.random = new System.Random(randomSeed);
		QuestionSys.instance.random = new System.Random(randomSeed);
		_networkView.RPC("SyncSeed_StoC", PhotonTargets.Others, randomSeed);
		Init();
	}

	[PunRPC]
	void SyncSeed_StoC(int seed)
	{
		if (RoomManager.instance.isServer) return;
		_mainController.random = new System.Random(seed);
		QuestionSys.instance.random = new System.Random(seed);
		Init();
	}

	// Update is called once per frame
	void Update () 
	{
		// If the room is active, no leave countdown is running and no other player remains, the
		// local player wins. The Quit guard in RpcGiveUp stops this from repeating every frame.
		if (RoomManager.instance.isActive && _mainController.leaveTimeTick == 0 && PhotonNetwork.otherPlayers.Length == 0) RpcGiveUp();
		// Each mode's step runs once, on the first frame after _mode changes.
		if (_lastMode == _mode) return;
		_lastMode = _mode;
		switch (_mode) {
		case Mode.None:
			StartCoroutine(ChangeMode(Mode.SyncSeed));
			break;

		case Mode.SyncSeed:
			SyncSeend();
			StartCoroutine(ChangeMode(Mode.Start));
			break;

		case Mode.Start:
			GameStart();
			StartCoroutine(Chat1());
			StartCoroutine(ChangeMode(Mode.CheckGameEnd));
			break;

		case Mode.CheckGameEnd:
			// At game end, Chat3 sends the client's ready signal after the closing chat. Otherwise
			// the client signals at once, so the next round starts without waiting.
			if (CheckGameEnd()) {
				NGUITools.SetActive(_mainController.goBattleEnd.gameObject, true);
				StartCoroutine(Chat3());
				StartCoroutine(ChangeMode(Mode.End));
			} else {
				ClientReady_CtoS();
				StartCoroutine(ChangeMode(Mode.RoundStart));
			}
			break;

		case Mode.RoundStart:
			StartCoroutine(RoundLoop());
			break;

		case Mode.QAStart:
			StartCoroutine(QAStart());
			break;
		
		// Moving straight to Quit stops GameEnd from running again and makes later give-up or
		// disconnect handlers return early.
		case Mode.End:
			_mainController.GameEnd();
			_mode = Mode.Quit;
			break;
			
		case Mode.Quit:
			break;
		}
	}

	IEnumerator RoundLoop()
	{
		_mainController.effectCtrl1P.Init();
		_mainController.effectCtrl2P.Init();
		_questPlay.canGiveUp = true;
		PickNum();
		RoundStart();
		yield return StartCoroutine(ShowPickNumAni());

		// The drawn number is checked on both boards. A positive flag on either board turns on
		// fight mode and shows the fight intro for side 0 (only 1P), 1 (only 2P) or 3 (both); for
		// example, a new 1P line and no 2P line gives 0.
		TTTLineFlag newLine1P = _myTTT.CheckNewLine(toggleNum);
		TTTLineFlag newLine2P = _opponentTTT.CheckNewLine(toggleNum);
		_fightMode = false;
		if ((int)newLine1P > 0 || (int)newLine2P > 0) {
			_fightMode = true;
			yield return StartCoroutine(ShowFightStart((int)newLine1P > 0 ? ((int)newLine2P > 0 ? 3 : 0) : 1));
		}
		ClientReady_CtoS();
		StartCoroutine(ChangeMode(Mode.QAStart));
	}

	IEnumerator QAStart()
	{
		int qID = _mainController.PickQuestion();
		_questPlay.Open();
		yield return StartCoroutine(_questPlay.QAStart(qID, _totalTime, _fightMode));
		
		_questPlay.Close();
		_mainController.GetBattleInfo(0).remainsHp = (float)_player1P.nowHP/(float)_player1P.maxHP;
		_mainController.GetBattleInfo(1).remainsHp = (float)_player2P.nowHP/(float)_player2P.maxHP;
		yield return StartCoroutine(_mainController.ShowBattleAni(_status1P, _status2P));
		_mainController.ChangeNpcMotion_Battle(false);
		yield return new WaitForSeconds(0.6f);
		// RoundEnd has no Update case; it holds _mode until the master switches to CheckGameEnd.
		_mode = Mode.RoundEnd;

		SoundManager.instance.StopTimerSound();
		NGUITools.SetActiveSelf(_mainController.fightingBG.gameObject, false);
		NGUITools.SetActiveSelf(_mainController.fightingTop.gameObject, false);
		NGUITools.SetActiveSelf(_mainController.goFightAttack, false);

		ClientReady_CtoS();
		StartCoroutine(ChangeMode(Mode.CheckGameEnd));

	}

	IEnumerator ShowFightStart(int side)
	{
		yield return StartCoroutine(_mainController.ShowFightingStart(toggleNum, side));
	}

	void RoundStart()
	{
		_status1P = 0;
		_status2P = 0;
		_mainController.lbRightToggleTime.text = string.Format(StrUtil.instance.Get(1101), 0);
		_mainController.lbLeftToggleTime.text = string.Format(StrUtil.instance.Get(1101), 0);
		_mainController.ClearBattleInfo();
		// Both hpList slots start at current HP; Attack later overwrites slot 0 or slot 1
		// depending on the order of answers.
		_mainController.GetBattleInfo(0).hpList = new int[] {_player1P.nowHP, _player1P.nowHP};
		_mainController.GetBattleInfo(1).hpList = new int[] {_player2P.nowHP, _player2P.nowHP};
	}

	void PickNum()
	{
		toggleNum = NumQueue.Dequeue();
		NumQueue = new Queue<int>(NumQueue);
	}

	IEnumerator ShowPickNumAni()
	{
		yield return StartCoroutine(_mainController.ShowPickNumEffect(toggleNum));
	}

	public TTT GetMyTTT()
	{
		return _myTTT;
	}

	public TTT GetOpponentTTT()
	{
		return _opponentTTT;
	}

	/// <summary>
	/// Applies 1P's answer only once per round; later calls return while _status1P is set. A
	/// correct answer toggles the drawn number on 1P's board if it is there, records the rounded
	/// time, shows a speed bonus and attacks. A wrong answer still runs Attack, which then only
	/// records HP. For example, _totalTime 10 and ansTime 3.25 give a bonus of ceil(6.75 × 0.2 ×
	/// 100) = 135.
	/// </summary>
	public void LeftAnswer(bool correct, bool needShowAnsEffect = true, bool isFight = false)
	{
		if (_status1P != 0) return;
		int side = 0;
		
		int toggleIdx = _myTTT.IndexOf(toggleNum);
		if (toggleIdx != -1 && correct) _myTTT.Toggle(toggleIdx, correct);

		float ansTime = (float)Math.Round(_mainController.questionPlay.status1P.ansTime, 2);
		_mainController.GetBattleInfo(side).answerTime = correct ? ansTime : 0;
		if (correct) {
			_mainController.lbLeftToggleTime.text = string.Format(StrUtil.instance.Get(1101), ansTime);
			++_winCount1P;
			if (!isFight) ShowFirstOrLast(side, _mainController.GetFirstAttackSide() == side);
			int bonus = Mathf.CeilToInt((_totalTime - ansTime)*0.2f*100);
			ShowAnsBonus(side, bonus);
		}
		else {
		}
		// Attack runs synchronously up to its first yield, so damage is dealt before _status1P is
		// set below; Attack relies on this order to choose the hpList slot.
		StartCoroutine(Attack(side, correct, needShowAnsEffect));
		_status1P = correct ? 2 : 1;
		if (_status1P == 2)
			continueWin1P++;
		else
			continueWin1P = 0;

		// The streak effect appears from the second correct answer in a row.
		if (continueWin1P > 1) {
			_mainController.effectCtrl1P.ShowContinuous(continueWin1P, _mainController.GetWinTimsBonus(continueWin1P));
		}
		// Marking Die makes any Attack started later this round return without effect, so a
		// defeated player does not strike back.
		if (_player2P.nowHP <= 0) {
			_mode = Mode.Die;
		}
		_mainController.ChangeNpcMotion(0, correct ? NpcMotion.ATTACK : NpcMotion.HURT);
	}

	void ShowFirstOrLast(int side, bool first)
	{
		EffectControl effCtrl = side == 0 ? _mainController.effectCtrl1P : _mainController.effectCtrl2P;
		effCtrl.ShowFirstOrLast(first);
	}

	void ShowAnsBonus(int side, int bonus)
	{
		EffectControl effCtrl = side == 0 ? _mainController.effectCtrl1P : _mainController.effectCtrl2P;
		effCtrl.ShowPowerBonus(bonus);
	}

	/// <summary>
	/// Same flow as LeftAnswer for 2P, with sound cues for right and wrong answers and no streak
	/// effect.
	/// </summary>
	public void RightAnswer(bool correct, bool needShowAnsEffect = true, bool isFight = false)
	{
		if (_status2P != 0) return;
		int side = 1;
		
		int toggleIdx = _opponentTTT.IndexOf(toggleNum);
		if (toggleIdx != -1 && correct) _opponentTTT.Toggle(toggleIdx, correct);
		
		float ansTime = (float)Math.Round(_mainController.questionPlay.status2P.ansTime, 2);
		_mainController.GetBattleInfo(side).answerTime = correct ? ansTime : 0;
		if (correct) {
			if (needShowAnsEffect) SoundManager.instance.PlayEventSound(5, true);
			_mainController.lbRightToggleTime.text = string.Format(StrUtil.instance.Get(1101), ansTime);
			++_winCount2P;
			if (!isFight) ShowFirstOrLast(side, _mainController.GetFirstAttackSide() == side);
			int bonus = Mathf.CeilToInt((_totalTime - ansTime)*0.2f*100);
			ShowAnsBonus(side, bonus);
		}
		else {
			if (needShowAnsEffect) SoundManager.instance.PlayEventSound(8, true);
		}
		StartCoroutine(Attack(side, correct, needShowAnsEffect));
		_status2P = correct ? 2 : 1;
		continueWin2P = _status2P == 2 ? continueWin2P+1 : 0;
		if (_player1P.nowHP <= 0) {
			_mode = Mode.Die;
		}
		_mainController.ChangeNpcMotion(1, correct ? NpcMotion.ATTACK : NpcMotion.HURT);
	}

	/// <summary>
	/// count is the number of TTTLineFlag values that share a bit with the new lines. Any line
	/// makes the attacker use its skill, which damages the target inside UseSkill; with no line,
	/// the target takes CalAtk damage directly.
	/// </summary>
	IEnumerator Attack(int side, bool correct, bool needShowAnsEffect)
	{
		if (_mode == Mode.Die) yield break;
		TTTLineFlag newLines = (side == 0 ? _myTTT : _opponentTTT).GetNewLine();
		BattlePlayer atker = side == 0 ? _player1P : _player2P;
		BattlePlayer target = side == 1 ? _player1P : _player2P;
		BattleInfo atkerInfo = _mainController.GetBattleInfo(side);
		BattleInfo targetInfo = _mainController.GetBattleInfo(side == 0 ? 1 : 0);
		int count = 0;
		if (correct) {
			foreach (TTTLineFlag e in Enum.GetValues(typeof(TTTLineFlag))) {
				if (((int)e & (int)newLines) > 0) count++;
			}
			int oldHp = 0;
			int oldAtkerHp = 0;
			int dmg = 0;
			float ansTime = _mainController.GetBattleInfo(side).answerTime;
			oldAtkerHp = atker.nowHP;
			oldHp = target.nowHP;
			if (count > 0) {
				atker.UseSkill(count, ansTime);
			}
			else {
				dmg = atker.CalAtk(ansTime);
				target.nowHP -= dmg;
			}
			// healHp and dmgHp are HP differences taken before the target is clamped at zero.
			// dmgHp is therefore negative and can exceed the HP that was left: a target at 30
			// taking 50 gives dmgHp -50 and nowHP 0.
			atker.healHp = atker.nowHP - oldAtkerHp;
			target.dmgHp = target.nowHP - oldHp;
			target.nowHP = Mathf.Max(0, target.nowHP);
			
			LogUtil.instance.Log((side == 0 ? "2P" : "1P") + "原hp: " + oldHp + ", 新hp: " + target.nowHP);
			_mainController.GetBattleInfo(side).lineLinked = count;
			_mainController.GetBattleInfo(side).newLines = newLines;
		}
		// The caller sets its own status only after this line, so slot 1 is written only when the
		// other side already answered correctly this round. Otherwise slot 0 is written, and a
		// second answer can overwrite it.
		atkerInfo.hpList[(_status1P != 2 && _status2P != 2) ? 0 : 1] = atker.nowHP;
		targetInfo.hpList[(_status1P != 2 && _status2P != 2) ? 0 : 1] = target.nowHP;
		if (needShowAnsEffect) yield return StartCoroutine(_mainController.ShowAnsEffect(toggleNum, side, correct));
	}

	/// <summary>
	/// winSide is 2 on equal HP, 1 when 1P has more HP, and 0 otherwise; winTimes reports only 1P's
	/// best streak.
	/// </summary>
	public object GameInfo()
	{
		UIBattleController.GameInfo info = new UIBattleController.GameInfo();
		
		info.winSide = _player1P.nowHP == _player2P.nowHP ? 2 : _player1P.nowHP > _player2P.nowHP ? 1 : 0;
		info.winTimes = maxContinueWin1P;
		return info;
	}

	#region Network

	/// <summary>
	/// Photon callback for losing the local connection; confirming the dialog calls OnConfirmLose,
	/// which forfeits.
	/// </summary>
	public void OnDisconnectedFromPhoton()
	{
		if (_mode == Mode.End || _mode == Mode.Quit) return;
		UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, "失去連線, 請在穩定的網路環境下進行遊戲", "OnConfirmLose", this);
	}

	void OnConfirmLose()
	{
		GiveUp();
	}

	/// <summary>
	/// Photon callback for the opponent leaving. It is ignored during a leave countdown or after
	/// the game has ended; otherwise confirming the dialog gives the win through RpcGiveUp.
	/// </summary>
	public void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		if (_mainController.leaveTimeTick != 0 || _mode == Mode.End || _mode == Mode.Quit) return;
		UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, "對方已失去連線", "OnConfirmWin", this);
	}

	void OnConfirmWin()
	{
		RpcGiveUp();
	}
	#endregion

}
