/*
 * The screen of the two-player battle (BattleModeB): the expedition battle screen with a second
 * grid for the opponent and a fight intro for rounds where a number can make a line. Open reads
 * the battle info saved before the battle (PlayerPrefManager.GetBattleInfo): the gate (a
 * ChallengeStageLib id), whose degree sets the question difficulty and the answer time, and the
 * opponent NPC. In a friend battle (RoomManager active) the opponent is the room's other player
 * instead. Rounds show both sides' attacks, the faster right answer
 * first. At the end the gate's experience and school points are computed and SendCleanStage
 * reports the result; its reply (ProcGameEnd) gives them, counts a challenge at the next school
 * and opens the result screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GamePlay;
using Model.DBF;
using BelsaLix;
using BelsaLix.Socket;

/// <summary>
/// Runs one two-player battle on the expedition battle screen. Open rebuilds the screen for a new
/// match: it reads the saved gate, difficulty and settings, builds both BattlePlayers and their
/// models, swaps in the two-player panel, and adds a fresh BattleModeB, plus a BattleNpc when no
/// room is active. During the match the round effects (ShowPickNumEffect, ShowAnsEffect,
/// ShowFightingStart, ShowBattleAni) also mirror each pick on the opponent grid and play both
/// sides' attacks. At the end the calls must come in order: GameEnd takes the mode's GameInfo into
/// _gameInfoB and plays the end animation, OnTweenEnd fills in experience and points and reports
/// them, and ProcGameEnd applies them and closes. OnTweenEnd and ProcGameEnd do nothing while
/// _gameInfoB is null.
/// </summary>
public class UIBattleController : UIExpeditionBattleController
{
    /// <summary>
    /// Filled on the first read of instance, so the UIManager lookup runs only while it is still
    /// null.
    /// </summary>
    private static UIBattleController _instanceB = null;

    /// <summary>
    /// The new modifier hides the base property, so code typed as UIExpeditionBattleController
    /// still reads the base class's instance.
    /// </summary>
    public static new UIBattleController instance
    {
        get
        {
            if (_instanceB == null)
            {
                _instanceB = UIManager.instance.GetUI<UIBattleController>();
            }
            return _instanceB;
        }
    }

    /// <summary>
    /// The two-player panel, placed in the screen's questionPlay field.
    /// </summary>
    public new BelsaLix.Socket.QuestionPlay questionPlay
    {
        // The as cast gives null while the base field still holds the plain panel; Open tests for
        // that null to swap the panel.
        get { return base.questionPlay as BelsaLix.Socket.QuestionPlay; }
    }

    //2P剩餘時間文字
    public UILabel lbRightToggleTime;

    //對決開場
    public UISprite fightingBG;
    public UISprite fightingTop;
    public GameObject goFightAttack;

    //對手Grid
    [SerializeField]
    private UIGrid _opponentGrid;

    private BattlePlayer _player1P;
    private BattlePlayer _player2P;
    private string _opponentName = string.Empty;
    private BattleModeB _modeB;
    /// <summary>
    /// Null until GameEnd takes the mode's result, and Open resets it to null.
    /// </summary>
    private GameInfo _gameInfoB;
    /// <summary>
    /// -1 until Open reads the saved gateID; OnTweenEnd and ProcGameEnd look the gate up again by
    /// this id.
    /// </summary>
    private int _gateID = -1;
    private BattleNpc _npc;

    /// <summary>
    /// The gate's NPC playing the other side when no room is active, else null.
    /// </summary>
    public BattleNpc npc
    {
        get { return _npc; }
    }

    public override BattlePlayer player1P
    {
        get { return _player1P; }
    }

    public override BattlePlayer player2P
    {
        get { return _player2P; }
    }

    protected override TTT myTTT
    {
        // Valid only after Open has added _modeB.
        get { return _modeB.GetMyTTT(); }
    }

    #region Open, Close
    public override void Open(params object[] values)
    {
        OpenScreen();
        // The info panels and the fight intro start hidden; ShowFightingStart turns the intro
        // parts on again.
        NGUITools.SetActiveSelf(battleInfo1P.gameObject, false);
        NGUITools.SetActiveSelf(battleInfo2P.gameObject, false);
        NGUITools.SetActiveSelf(fightingBG.gameObject, false);
        NGUITools.SetActiveSelf(fightingTop.gameObject, false);
        NGUITools.SetActiveSelf(goFightAttack, false);
        SetTTTVisible(false);

        LitJson.JsonData info = PlayerPrefManager.instance.GetBattleInfo();
        // A record without gateID reads as -1, so the gate lookup below decides whether Open goes
        // on.
        _gateID = info.Keys.Contains("gateID") ? (int)info["gateID"] : -1;
        ChallengeStageLib gate = DBFManager.challengeStageLib.Data(_gateID) as ChallengeStageLib;
        // These throws stop Open before the mode, the NPC or the time-sync handler is set up.
        if (gate == null) throw new Exception("wrong gate");
        diffcultLib = DBFManager.diffcultLib.Data(gate.Degree) as DiffcultLib;
        if (diffcultLib == null) throw new Exception("wrong degree");

        // Reset on every Open; without this, a second battle on this screen would start with
        // _gameEnd set, and GameEnd would then do nothing.
        tutorial = false;
        _gameEnd = false;
        _gameInfoB = null;
        leaveTimeTick = 0;

        //讀取設定
        bool custom = true;
        // With stored settings such as
        // {"Conversation":true,"Vibrate":false,"ConversationDefault":false}, vibrate is false,
        // chat is shown and custom stays true. In online mode the stored values are ignored.
        LitJson.JsonData json = PlayerPrefManager.instance.GetSetting();
        if (json.Keys.Contains("Conversation") && !onlineMode)
        {
            vibrate = json["Vibrate"].ToString() == "True";
            _showChat = json["Conversation"].ToString() == "True";
            custom = json["ConversationDefault"].ToString() == "False";
        }
        else
        {
            vibrate = false;
            _showChat = true;
        }

        // charID picks the opponent NPC; CreateBattlePlayer uses it only when no room player is
        // found.
        CreateBattlePlayer(gate, (int)info["charID"], custom);
        lbName1P.text = Character.ins.shortPlayName;
        lbName2P.text = _opponentName;
        // UpdateNpc reads _player1P and _player2P, so it must come after CreateBattlePlayer.
        UpdateNpc(0);
        UpdateNpc(1);

        // No room: the player hosts and the gate's NPC plays the other side.
        bool offline = !RoomManager.instance.isActive;
        if (offline)
        {
            RoomManager.instance.isServer = true;
        }

        // The screen's panel is the two-player one and its end animation reports to OnTweenEnd,
        // as the prefab has them.
        if (questionPlay == null)
        {
            GameObject panel = base.questionPlay.gameObject;
            Destroy(base.questionPlay);
            // Destroy only takes effect at the end of the frame, but the field points at the new
            // component at once, so questionPlay is non-null from here on.
            base.questionPlay = panel.AddComponent<BelsaLix.Socket.QuestionPlay>();
        }
        UIPlayAnimation pa = GetComponent<UIPlayAnimation>();
        // The check keeps a single OnTweenEnd handler; adding one on each Open would run
        // OnTweenEnd once per past Open.
        if (!pa.onFinished.Exists(e => e.methodName == "OnTweenEnd"))
        {
            pa.onFinished.Add(new EventDelegate(this, "OnTweenEnd"));
        }

        // A TimeLimit of 0 or below falls back to 10 seconds; a TimeLimit of 15 gives 15.
        int roundTime = diffcultLib.TimeLimit > 0 ? diffcultLib.TimeLimit : 10;
        // Close destroys this component, so each Open gets its own mode.
        _modeB = gameObject.AddComponent<BattleModeB>();
        _modeB.SetRoundTime(roundTime);
        if (offline)
        {
            // Added after the mode, so that its Update comes after the mode's.
            _npc = gameObject.AddComponent<BattleNpc>();
        }
        // Shows the full round time before any countdown has started.
        timeCircle.GetComponentInChildren<UILabel>().text = roundTime.ToString();

        // Removing before adding keeps exactly one subscription, even when Open runs twice without
        // a Close between.
        NLServerTime.ins.onSyncTime -= SyncTimeCallBackB;
        NLServerTime.ins.onSyncTime += SyncTimeCallBackB;
    }

    public override void Close()
    {
        CloseScreen();
        NLServerTime.ins.onSyncTime -= SyncTimeCallBackB;
        if (_modeB != null)
        {
            // The mode and the NPC are destroyed so that the next Open adds fresh ones.
            Destroy(_modeB);
            _modeB = null;
        }
        if (_npc != null)
        {
            Destroy(_npc);
            _npc = null;
        }
        // The match is over: the room is left and the manager's roles reset.
        RoomManager.instance.GameEnd();
    }

    //生成玩家
    void CreateBattlePlayer(ChallengeStageLib gate, int opponent, bool custom)
    {
        Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);
        // The character's level comes from its NPC record, or is 1 when there is none.
        _player1P = new BattlePlayer(Character.ins.lv, Character.ins.charID, npc == null ? 1 : npc.lv);
        _player1P.FBID = FB.UserId;

        string[] sentences2P = new string[12];
        // rp is null when the manager is missing or inactive, and then the opponent is built from
        // the saved charID and the gate's degree.
        RoomPlayer rp = RoomManager.instance != null && RoomManager.instance.isActive ? RoomManager.instance.roomPlayer : null;
        _opponentName = string.Empty;
        if (rp != null)
        {
            _player2P = new BattlePlayer(rp.playerLv, rp.charID, rp.charLv, rp.skillPower, rp.buff4Lv, rp.buff7Lv);
            _player2P.FBID = rp.fbID;
            _opponentName = rp.playerName;
            sentences2P = rp.sentences;
        }
        else
        {
            _player2P = new BattlePlayer(opponent, gate.Degree);
        }

        // The table name is also used when a room player has an empty name.
        if (string.IsNullOrEmpty(_opponentName))
        {
            Model.DBF.SnatchStageLib npcData = DBFManager.snatchStageLib.Data(_player2P.charID) as Model.DBF.SnatchStageLib;
            _opponentName = npcData != null ? npcData.NAME : string.Empty;
        }

        string sentence = string.Empty;
        string[] ansRight = new string[0];
        string win = string.Empty;
        Character.GetSentences(Character.ins.sentences, _player1P.charID, _player2P.charID, 0, custom,
            ref sentence, ref ansRight, ref win);
        _player1P.InitTalk(sentence, ansRight, win);

        // The ref variables are reused: 1P's InitTalk has already taken its lines, and this call
        // refills them for side 1, always without custom sentences.
        Character.GetSentences(sentences2P, _player2P.charID, _player1P.charID, 1, false,
            ref sentence, ref ansRight, ref win);
        _player2P.InitTalk(sentence, ansRight, win);
    }

    //更新NPC模型
    void UpdateNpc(int side)
    {
        GameObject holder = side == 0 ? npc1P : npc2P;
        BattlePlayer player = side == 0 ? _player1P : _player2P;

        // Every old model under the holder is removed before the new one is added, so each side
        // shows a single model.
        int childNum = holder.transform.childCount;
        for (int i = 0; i < childNum; i++)
        {
            NGUITools.Destroy(holder.transform.GetChild(i));
        }

        // charID 7 gives "NpcPrefabs/Npc007_Ani".
        string prefabName = string.Format("NpcPrefabs/Npc{0:000}_Ani", player.charID);
        var prefab = AssetsManager.instance.GetAsset(prefabName) as GameObject;
        NGUITools.AddChild(holder, prefab);

        if (side == 0)
        {
            // The motion methods act through these cached animator and panel references, so they
            // must be refreshed whenever the model is replaced.
            npcAnimator1P = holder.GetComponentInChildren<Animator>();
            npcPanel1P = holder.GetComponentInChildren<UIPanel>();
        }
        else
        {
            npcAnimator2P = holder.GetComponentInChildren<Animator>();
            npcPanel2P = holder.GetComponentInChildren<UIPanel>();
        }
        // 100 is the hp percent; ShowBattleAni later passes the real percent.
        ChangeNpcMotion_Hp(side, 100);
    }
    #endregion

    #region Grids
    public new void SetTTTVisible(bool v)
    {
        base.SetTTTVisible(v);
        // The opponent grid is shown or hidden together with the player's own grid.
        NGUITools.SetActiveSelf(_opponentGrid.gameObject, v);
    }

    //更新對手號碼
    public void UpdateOpponentTTT(TTT ttt)
    {
        var list = _opponentGrid.GetChildList();
        // When the grid sizes differ, the opponent grid is left untouched.
        if (ttt.grids.Length != list.Count) return;
        for (int i = 0; i < list.Count; i++)
        {
            var p = list[i];
            NGUITools.SetActiveSelf(p.FindChild("O").gameObject, false);
            NGUITools.SetActiveSelf(p.FindChild("X").gameObject, false);
            NGUITools.SetActiveSelf(p.FindChild("uiCurrent").gameObject, false);
            UILabel lb = p.FindChild("lbNo").GetComponent<UILabel>();
            lb.alpha = 1.0f;
            lb.text = ttt.grids[i].ID.ToString();
        }
    }

    //抽號碼效果: 也標出對手的格子
    public new IEnumerator ShowPickNumEffect(int num)
    {
        yield return StartCoroutine(base.ShowPickNumEffect(num));

        // IndexOf gives -1 when the drawn number is not on the opponent grid, and then nothing is
        // marked.
        int idx = _modeB.GetOpponentTTT().IndexOf(num);
        var list = _opponentGrid.GetChildList();
        if (idx != -1 && idx < list.Count)
        {
            NGUITools.SetActiveSelf(list[idx].FindChild("uiCurrent").gameObject, true);
        }
    }

    //回答效果: 2P在對手的格子
    public new IEnumerator ShowAnsEffect(int num, int side, bool correct)
    {
        // Side 0 plays the base effect on the player's own grid; side 1 marks the opponent grid
        // instead.
        if (side == 0)
        {
            yield return StartCoroutine(base.ShowAnsEffect(num, side, correct));
            yield break;
        }

        Animation ani = null;
        int idx = _modeB.GetOpponentTTT().IndexOf(num);
        var list = _opponentGrid.GetChildList();
        if (idx != -1 && idx < list.Count)
        {
            Transform p = list[idx];
            ani = p.FindChild(correct ? "O" : "X").GetComponent<Animation>();
            NGUITools.SetActiveSelf(ani.gameObject, true);
            // A wrong answer shows X and dims the number to 0.3; a right one shows O at full
            // alpha.
            p.FindChild("lbNo").GetComponent<UILabel>().alpha = correct ? 1.0f : 0.3f;
            NGUITools.SetActiveSelf(p.FindChild("uiCurrent").gameObject, false);
        }

        // Polls every 0.1 s until the mark's animation ends, and returns at once when no cell was
        // found.
        while (ani != null && ani.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }
    #endregion

    #region Motion
    //對決開場: side 0 左方, 1 右方, 3 雙方可連線
    public IEnumerator ShowFightingStart(int toggleNum, int side)
    {
        NGUITools.SetActiveSelf(fightingBG.gameObject, true);
        NGUITools.SetActiveSelf(fightingTop.gameObject, true);
        UILabel lb = fightingTop.GetComponentInChildren<UILabel>();
        if (lb != null)
        {
            lb.text = toggleNum.ToString();
        }
        NGUITools.SetActiveSelf(goFightAttack, true);

        // Any other side value shows the intro without changing either pose.
        if (side == 0 || side == 3) ChangeNpcMotion(0, NpcMotion.Battle);
        if (side == 1 || side == 3) ChangeNpcMotion(1, NpcMotion.Battle);

        Animation ani = goFightAttack.GetComponent<Animation>();
        while (ani != null && ani.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    //雙方進入或離開戰鬥姿勢
    public void ChangeNpcMotion_Battle(bool b)
    {
        ChangeNpcMotion(0, b ? NpcMotion.Battle : NpcMotion.Idle);
        ChangeNpcMotion(1, b ? NpcMotion.Battle : NpcMotion.Idle);
    }

    public new IEnumerator Chat2(int side)
    {
        // With chat off, no number is drawn at all.
        if (_showChat)
        {
            BattlePlayer player = side == 0 ? _player1P : _player2P;
            // Drawn even when there is nothing to say, so both players' randoms stay in step.
            int idx = random.Next(0, player.talk.ansRight.Length);
            if (player.talk.ansRight.Length > 0)
            {
                EffectControl ctrl = side == 0 ? effectCtrl1P : effectCtrl2P;
                yield return StartCoroutine(ctrl.ShowChat(player.talk.ansRight[idx], 1.5f, false));
            }
        }
    }

    /// <summary>
    /// The round's attacks: each side that answered right (PickMode.Connect) attacks, the faster one
    /// first; hpList[0] and hpList[1] are the hp after the first and the second attack.
    /// </summary>
    public IEnumerator ShowBattleAni(int status1P, int status2P)
    {
        float hpDelayTime = 0.4f;
        AnimatorClipInfo[] clipInfo = null;
        // When first is 1, the loop takes side 1 and then side 0.
        int first = GetFirstAttackSide();
        int stage = 0;

        for (int n = 0; n < 2; n++)
        {
            int side = n == 0 ? first : 1 - first;
            int other = 1 - side;
            // A side without Connect is skipped and does not advance stage.
            if ((side == 0 ? status1P : status2P) != (int)PickMode.Connect) continue;

            BattlePlayer atker = side == 0 ? _player1P : _player2P;
            BattlePlayer target = side == 0 ? _player2P : _player1P;
            BattleInfo info = GetBattleInfo(side);
            EffectControl ctrl = side == 0 ? effectCtrl1P : effectCtrl2P;
            EffectControl targetCtrl = side == 0 ? effectCtrl2P : effectCtrl1P;
            Animator animator = side == 0 ? npcAnimator1P : npcAnimator2P;

            // A side knocked out by the first attack does not strike back.
            if (stage > 0 && info.hpList[0] <= 0) continue;

            if (side == 0)
            {
                yield return StartCoroutine(ShowLineEffect());
            }
            // The skill animation is scaled by the lines this side linked.
            yield return StartCoroutine(ShowBattleSkillAni(side, atker.LinkSkillPer(info.lineLinked)));

            SoundManager.instance.StopAniEventSound();
            // A linked line plays the skill pose and waits out its current clip before the attack.
            if (info.lineLinked > 0)
            {
                ctrl.StopAtkBuffAni();
                ChangeNpcMotion(side, NpcMotion.BattleSkill);
                effectCtrl1P.UpdateSkillBuffValue(_player1P);
                effectCtrl2P.UpdateSkillBuffValue(_player2P);
                clipInfo = animator.GetCurrentAnimatorClipInfo(0);
                if (clipInfo.Length > 0)
                {
                    yield return new WaitForSeconds(clipInfo[0].clip.length);
                }
            }

            // Started without waiting, so the chat runs alongside the attack.
            StartCoroutine(Chat2(side));
            // The buff shows the net value when either part is set: attackPer 20 and deattackPer 5
            // show 15.
            if (_player1P.skillEffect.attackPer > 0 || _player1P.skillEffect.deattackPer > 0)
            {
                effectCtrl1P.PlayAtkBuffAni(_player1P.skillEffect.attackPer - _player1P.skillEffect.deattackPer);
            }
            if (_player2P.skillEffect.attackPer > 0 || _player2P.skillEffect.deattackPer > 0)
            {
                effectCtrl2P.PlayAtkBuffAni(_player2P.skillEffect.attackPer - _player2P.skillEffect.deattackPer);
            }

            StartCoroutine(ctrl.ShowHpAni(atker.healHp, hpDelayTime, true));
            StartCoroutine(targetCtrl.ShowHpAni(target.dmgHp, hpDelayTime, false));
            // stage picks the hp after the first attack (0) or the second (1); when only one side
            // attacks, only index 0 is used.
            StartCoroutine(SetHp(0, battleInfo1P.hpList[stage], hpDelayTime));
            StartCoroutine(SetHp(1, battleInfo2P.hpList[stage], hpDelayTime));

            SoundManager.instance.PlayEventSound(SoundManager.GetNpcSound(atker.charID), true);
            ChangeNpcMotion(side, NpcMotion.Attack);
            ChangeNpcMotion(other, NpcMotion.Hurt);

            clipInfo = animator.GetCurrentAnimatorClipInfo(0);
            if (clipInfo.Length > 0)
            {
                // The hit lands 0.334 s in with a shake, and the wait then covers the rest of the
                // clip plus 0.167 s.
                yield return new WaitForSeconds(0.334f);
                StartCoroutine(ShakeScreen(0.5f));
                yield return new WaitForSeconds(clipInfo[0].clip.length + 0.167f);
            }
            stage++;
        }

        ChangeNpcMotion(0, NpcMotion.Idle);
        ChangeNpcMotion(1, NpcMotion.Idle);

        // The old hp values let ShowHpChange show the change caused by heal or bleed.
        int firstOldHp = _player1P.nowHP;
        int secondOldHp = _player2P.nowHP;

        //自動恢復
        if (_player1P.CheckHealEffect() || _player2P.CheckHealEffect())
        {
            _player1P.TriggerHealEffect();
            _player2P.TriggerHealEffect();

            ShowHpChange(firstOldHp, secondOldHp);

            yield return new WaitForSeconds(1.5f);
        }

        // Bleed is checked only while both sides are still alive.
        if (_player1P.nowHP > 0 && _player2P.nowHP > 0)
        {
            firstOldHp = _player1P.nowHP;
            secondOldHp = _player2P.nowHP;

            if (_player1P.TriggerBleedEffect() || _player2P.TriggerBleedEffect())
            {
                ShowHpChange(firstOldHp, secondOldHp);

                yield return new WaitForSeconds(1.5f);
            }
        }

        // nowHP 37 of maxHP 120 gives 30.83, which rounds up to 31 percent.
        ChangeNpcMotion_Hp(0, Mathf.CeilToInt((float)_player1P.nowHP / (float)_player1P.maxHP * 100));
        ChangeNpcMotion_Hp(1, Mathf.CeilToInt((float)_player2P.nowHP / (float)_player2P.maxHP * 100));
    }

    #endregion

    #region End
    //遊戲結束
    public new void GameEnd()
    {
        // Only the first call acts; later calls return here.
        if (_gameEnd)
            return;

        _gameEnd = true;
        // Stops this screen's round animations so that none of them runs over the end animation.
        StopAllCoroutines();
        UIDialogController.instance.CloseTween();

        // If this cast gives null, OnTweenEnd and ProcGameEnd do nothing.
        _gameInfoB = _modeB.GameInfo() as GameInfo;

        SoundManager.instance.StopTimerSound();
        NGUITools.SetActiveSelf(effectCtrl1P.gameObject, false);
        NGUITools.SetActiveSelf(effectCtrl2P.gameObject, false);

        UIPlayAnimation pa = GetComponent<UIPlayAnimation>();
        // Plays forward; onFinished then calls OnTweenEnd, which Open registered.
        pa.Play(true);
    }

    /// <summary>
    /// After the end animation: the gate's experience for the result (GameInfo.winSide: 1 win,
    /// 0 lose, 2 tie) and its school points on a win, with the ability bonuses. SendCleanStage
    /// reports it; a stone at stake on a loss is the result screen's matter.
    /// </summary>
    public new void OnTweenEnd()
    {
        if (_gameInfoB == null) return;

        ChallengeStageLib gate = DBFManager.challengeStageLib.Data(_gateID) as ChallengeStageLib;
        if (gate != null)
        {
            // The gate's experience depends on winSide; with no Exp data it is 0.
            _gameInfoB.exp = gate.Exp != null ? gate.GetGameExp(_gameInfoB.winSide) : 0;
            _gameInfoB.schoolPoint = _gameInfoB.winSide == 1 ? gate.Score : 0;
        }

        if (_gameInfoB.exp > 0)
        {
            float fBonus = 1.0f + (float)Character.ins.abilityF.ExpPer / 100.0f;
            // Rounding to 3 decimals before ceiling removes float noise: 100 with ExpPer 15 gives
            // 115, where a product like 115.00001 would otherwise ceil to 116.
            _gameInfoB.exp = Mathf.CeilToInt((float)Math.Round((double)(_gameInfoB.exp * fBonus), 3, MidpointRounding.AwayFromZero));
        }
        if (_gameInfoB.schoolPoint > 0)
        {
            float fBonus = 1.0f + (float)Character.ins.abilityF.SchoolPointPer / 100.0f;
            _gameInfoB.schoolPoint = Mathf.CeilToInt((float)Math.Round((double)(_gameInfoB.schoolPoint * fBonus), 3, MidpointRounding.AwayFromZero));
        }

        // The reply to this report leads to ProcGameEnd, which applies what is computed here.
        NetworkLib.instance.SendCleanStage(Character.ins.uid, _gameInfoB.winSide, _gameInfoB.winCoin, _gameInfoB.stoneNpcID);
    }

    public new void ProcGameEnd()
    {
        if (_gameInfoB == null) return;

        // Each reward is applied only when it is positive.
        if (_gameInfoB.winCoin > 0)
        {
            Character.GiveItem(GameBase.ITEM_COIN, _gameInfoB.winCoin);
        }
        if (_gameInfoB.exp > 0)
        {
            Character.ins.AddExp(_gameInfoB.exp);
        }
        if (_gameInfoB.schoolPoint > 0)
        {
            Character.ins.AddPoint(_gameInfoB.schoolPoint);
        }
        // A challenge at the next school counts towards opening it, as the server counts it (not in a friend battle).
        LitJson.JsonData info = PlayerPrefManager.instance.GetBattleInfo();
        // With schoolLv 3, only gate 4 counts, and a ModeE battle never does.
        if (Convert.ToInt32(info["mode"].ToString()) != (int)Enum_BattleMode.ModeE && _gateID == Character.ins.schoolLv + 1)
        {
            Character.ins.schoolChallengeCount++;
        }

        UIBattleInfoController.instance.Open(_gameInfoB.winSide, _gameInfoB.winCoin, _gameInfoB.exp, _gameInfoB.stoneNpcID); //秀UI, 誰贏, exp
        // Close runs after the result screen opens, destroying the mode and leaving the room.
        Close();
    }

    public new void OnBtnQuitClick()
    {
        // A quit click is ignored while the panel does not allow giving up.
        if (!questionPlay.canGiveUp)
        {
            return;
        }

        // The dialog calls back by method name, so OnConfirmGiveUp must keep its name.
        UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel,
                 StrUtil.instance.Get(1105), "OnConfirmGiveUp", this);
    }

    void OnConfirmGiveUp(DialogOption.OptionType option)
    {
        if (option != DialogOption.OptionType.OK)
            return;
        // Only OK gives up; the mode then ends the match.
        _modeB.GiveUp();
    }

    // Away for more than 20 seconds gives up, as in the expedition.
    private void SyncTimeCallBackB()
    {
        // leaveTimeTick 0 means the player has not been away.
        if (null == _modeB || leaveTimeTick == 0 || _gameEnd)
        {
            return;
        }

        // The difference is in ticks: 25 s away gives 25 > 20, and the player gives up.
        if (new TimeSpan(NLServerTime.time - leaveTimeTick).TotalSeconds > 20)
        {
            _modeB.GiveUp();
        }
        // Cleared so that each absence is judged only once.
        leaveTimeTick = 0;
    }
    #endregion
}
