// The expedition battle: personal rounds against a stage's boss, the results, the team path, the tutorial battle.
using System;
using System.Reflection;
using GamePlay;
using UnityEngine;
using Xunit;
using static GameRun;

public class ExpeditionBattleTests
{
	static UIExpeditionBattleController Battle { get { return UIExpeditionBattleController.instance; } }

	// A guest at the menu, its companion and a second one in the personal team, entered into stage 10001.
	static void ToBattle(bool tutorialDone)
	{
		// Clearing FB's private static user id through reflection makes the sign-in a guest's.
		typeof(FB).GetField("_userId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
		GameRun.SignIn();
		// The menu's tutorials done (and, unless the battle's own is due, the expedition's).
		Character.ins.tutorialFlag.SetFlagValue(tutorialDone ? 0x7FFu : 0x0FFu, 0, 11);
		TutorialManager.instance.isActive = false;
		Character.ins.expeditionInfo.type = Character.ExpeditionType.Personal;
		Character.ins.expeditionInfo.targetStageID = tutorialDone ? 10001 : 30001;
		Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);
		Assert.True(Character.ins.JoinTeam(npc.roleID, npc.lv, 0));
		// The second member is role 2 unless the character itself is role 1, so it never repeats
		// the first; it is levelled on the client before joining at place 1.
		int second = npc.roleID == 1 ? 2 : 1;
		Character.NpcLevelUPClient(second);
		Assert.True(Character.ins.JoinTeam(second, 1, 1));
		if (tutorialDone)
			BelsaLix.NetworkLib.instance.SendEnterExpeditionStage(Character.ins.uid, 10001, new int[] { npc.roleID, second }, Character.ins.uid);
		else
			UIExpeditionController.instance.EnterStageCallBack(); // the tutorial's start skips the server, as Room.GameStart does
		// The wait holds until the battle scene is loaded, the UI is ready and the battle
		// controller is visible with a mode set; Tail supplies the recent log when it fails.
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.ExpeditionBattle) && UIManager.instance != null && UIManager.instance.isReady && Battle.visible && Battle.mode != null), GameRun.Tail());
		BattleCells();
	}

	// The question panel's four option buttons and the nine cells of the grid, as the prefab holds; returns the options' grid.
	internal static UIGrid BattleCells()
	{
		GameObject blank = Resources.Load<GameObject>("cell");
		UIGrid options = Battle.questionPlay.transform.FindChild("_optionGrid").GetComponent<UIGrid>();
		options.hideInactive = false; // the panel hides its options between questions and shows them again
		for (int i = 0; i < 4; i++)
			NGUITools.AddChild(options.gameObject, blank).transform.FindChild("bg").parent.name = i.ToString();
		for (int i = 0; i < 9; i++)
			NGUITools.AddChild(Battle.transform.FindChild("_myGrid").gameObject, blank);
		return options;
	}

	/// <summary>
	/// The charID of the first player at each question, so a test can see which team member
	/// answered.
	/// </summary>
	static readonly System.Collections.Generic.List<int> answering = new System.Collections.Generic.List<int>();

	// Answers each question as it opens, right or wrong as told, until stop; returns the questions answered.
	static int Play(Func<bool> right, Func<bool> stop)
	{
		int asked = 0;
		answering.Clear();
		// Each pass waits up to 3000 steps for either the stop condition or an open question whose
		// first player's status is still 0, and the loop ends once stop holds.
		while (GameRun.Until(() => stop() || (Battle.QAStart && Battle.questionPlay.status1P.status == 0), 3000) && !stop())
		{
			string ans = QuestionSys.instance.GetAns();
			answering.Add(Battle.player1P.charID);
			bool r = right();
			// The button whose label equals the answer is picked when r is true, and one whose
			// label differs when it is false; it is left in UIButton.current before OnAnswer is
			// called.
			foreach (Transform t in Battle.questionPlay.transform.FindChild("_optionGrid").GetComponent<UIGrid>().GetChildList())
				if ((t.GetComponentInChildren<UILabel>().text == ans) == r)
					UIButton.current = t.GetComponent<UIButton>();
			Battle.questionPlay.OnAnswer();
			// Forty questions is the ceiling, so a battle that never ends fails here instead of
			// looping.
			Assert.True(++asked < 40);
		}
		// Getting here without stop holding means a wait timed out with no new question.
		Assert.True(stop(), "battle stuck\n" + GameRun.Tail());
		return asked;
	}

	static ServerAccount Account()
	{
		// The local server's record for the signed-in uid, used to compare server state with the
		// client's.
		return GameRun.server.api.accounts[Character.ins.uid];
	}

	static void Choose(UIFrameWork.UIController dialog, DialogOption.OptionType option)
	{
		Assert.True(GameRun.Until(() => dialog.visible), GameRun.Tail());
		dialog.GetComponent<DialogRoot>().OnChooseOption(option);
	}

	// The battle's end animation reports to OnTweenEnd (the prefab's link); the server's reply opens the results.
	static UIExpeditionBattleInfoController Results()
	{
		Assert.True(GameRun.Until(() => Battle._gameEnd), GameRun.Tail());
		Battle.OnTweenEnd();
		Assert.True(GameRun.Until(() => UIExpeditionBattleInfoController.instance.visible), GameRun.Tail());
		return UIExpeditionBattleInfoController.instance;
	}

	static string Label(Component ui, string name)
	{
		return ui.transform.FindChild(name).GetComponent<UILabel>().text;
	}

	[Fact]
	public void PersonalBattleRightAnswersBeatTheBossAndGiveTheStageRewards()
	{
		ToBattle(true);
		uint coin = Character.ins.coin;
		int passes = GameRun.Requests("passAnabasis");
		long score = Account().score;
		Play(() => true, () => Battle._gameEnd);
		int streak = Battle.mode.maxContinueWin1P;
		Assert.True(answering.Count >= 2);
		Assert.NotEqual(answering[0], answering[1]); // the team's members take turns
		// Streaks of 0 and 1 give no bonus, 2 gives 15, 3 gives 20, 9 gives 120, and 10 gives 0.
		Assert.Equal(new[] { 0, 0, 15, 20, 120, 0 }, Array.ConvertAll(new[] { 0, 1, 2, 3, 9, 10 }, Battle.GetWinTimsBonus));
		// The coin reward is 100 raised by the streak bonus and the ability bonus in per cent,
		// rounded up; a streak of 3 with no ability bonus gives ceil(100 * 120 / 100.0) = 120.
		int won = (int)Math.Ceiling(100 * (100 + Battle.GetWinTimsBonus(streak) + Character.ins.abilityF.BonusPer) / 100.0);
		UIExpeditionBattleInfoController info = Results();

		// One passAnabasis request per win moves the personal stage to 1 on both the client and
		// the server, and the shown school points match the server score's rise of 20.
		Assert.Equal(passes + 1, GameRun.Requests("passAnabasis"));
		Assert.Equal(1, Character.ins.expeditionInfo.personalStage);
		Assert.Equal(1, Account().personalStage);
		Assert.Equal(coin + (uint)won, Character.ins.coin);
		Assert.Equal("+" + won, Label(info, "_lbCoin"));
		Assert.Equal("+20", Label(info, "_lbSchoolPoint"));
		Assert.Equal(score + 20, Account().score);

		// Leaving the results sets the expedition to reopen on its stage list and returns to the
		// main scene.
		info.OnClickOthers();
		Assert.Equal(UIExpeditionController.Mode.Stage, Character.ins.backToMode);
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Main)), GameRun.Tail());
	}

	[Fact]
	public void PersonalBattleLostOffersAPaidContinueThenGivingUpLoses()
	{
		ToBattle(true);
		// Client and server are both set to 1000 coin so the continue can be paid and the two can
		// be compared afterwards.
		Account().coin = 1000;
		Character.ins.coin = 1000;
		int keeps = GameRun.Requests("keepAnabasis");
		// Nine wrong answers fill the nine grid cells, and the pay dialog opens while neither
		// side's HP has reached zero.
		Assert.Equal(9, Play(() => false, () => UIPayItemDialogController.instance.visible)); // the numbers ran out
		Assert.True(Battle.player1P.nowHP > 0 && Battle.player2P.nowHP > 0);
		// The boss (RoundsAttack 3) counts three rounds down and uses its skill on the fourth.
		int round = 0;
		var skillRounds = new System.Collections.Generic.List<int>();
		// Each log line carrying the first marker opens a new round; each line carrying the second
		// records the round it falls in, so skills on rounds 4 and 8 of 9 show the
		// every-fourth-round pattern.
		foreach (string l in GameRun.log)
			if (l.Contains("Boss攻擊力")) round++;
			else if (l.Contains("技能%數")) skillRounds.Add(round);
		Assert.Equal(9, round);
		Assert.Equal(new[] { 4, 8 }, skillRounds.ToArray());
		// Paying the continue refills the first player's HP, sends one keepAnabasis request and
		// takes 200 coin on both sides (1000 to 800).
		Choose(UIPayItemDialogController.instance, DialogOption.OptionType.OK);
		Assert.True(GameRun.Until(() => Battle.player1P.nowHP == Battle.player1P.maxHP), GameRun.Tail());
		Assert.Equal(keeps + 1, GameRun.Requests("keepAnabasis"));
		Assert.Equal(800u, Character.ins.coin);
		Assert.Equal(800, Account().coin);

		// Quitting is only offered once give-up is allowed and a question is open; confirming it
		// loses the battle.
		Assert.True(GameRun.Until(() => Battle.questionPlay.canGiveUp && Battle.QAStart), GameRun.Tail());
		Battle.OnBtnQuitClick();
		Choose(UIDialogController.instance, DialogOption.OptionType.OK);
		UIExpeditionBattleInfoController info = Results();
		// A loss leaves the personal stage at 0, still gives 5 exp and shows the lose panel.
		Assert.Equal(0, Account().personalStage);
		Assert.Equal("+5", Label(info, "_lbExp"));
		Assert.True(info.transform.FindChild("_goLose").gameObject.activeSelf);
	}

	[Fact]
	public void FirstExpeditionTutorialBattleWaitsForTheAnswerAndEndsInItsRewards()
	{
		ToBattle(false);
		Assert.True(Battle.tutorial);
		Assert.True(GameRun.Until(() => TutorialManager.instance.isActive));
		TutorialManager.instance.TutorialEnd(); // the player goes through the tutorial's frames
		// Bit 8 was left clear by 0x0FF, and ending the battle's tutorial sets it.
		Assert.True(Character.ins.tutorialFlag.GetFlag(8));
		uint coin = Character.ins.coin;
		int passes = GameRun.Requests("passAnabasis");
		Assert.True(GameRun.Until(() => Battle.QAStart, 3000), GameRun.Tail());
		// Three hundred more steps with the question still open show that the tutorial battle
		// waits for an answer instead of timing out.
		Engine.RunUntil(() => false, 300);
		Assert.True(Battle.QAStart);
		// A yes/no question answered right counts as right.
		Field(Battle.questionPlay, "questionLib").SetValue(Battle.questionPlay, DBFManager.questionList.Data(QuestionSys.instance.RandQuestion(Model.DBF.QuestionLib.QuestionType.YorN, 0, 1)));
		Press(QuestionSys.instance.GetAns(), Battle.questionPlay.OnAnswer);
		Assert.Equal(2, Battle.questionPlay.status1P.status);
		Play(() => true, () => Battle._gameEnd);
		// The tutorial grid is not shuffled: its cells hold ids 1 to 9 in order.
		Assert.Equal(0, Battle.player2P.nowHP);
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, Array.ConvertAll(Battle.mode.GetMyTTT().grids, g => g.ID));

		UIExpeditionBattleInfoController info = Results();
		// The tutorial win sends no passAnabasis request and leaves the personal stage at 0, but
		// still gives 100 coin and opens the next tutorial.
		Assert.Equal(passes, GameRun.Requests("passAnabasis"));
		Assert.Equal(coin + 100, Character.ins.coin);
		Assert.Equal("+100", Label(info, "_lbCoin"));
		Assert.True(info.transform.FindChild("_goWin").gameObject.activeSelf);
		Assert.Equal(0, Character.ins.expeditionInfo.personalStage);
		Assert.True(TutorialManager.instance.isActive);
		Assert.NotNull(GameObject.Find("Tutorial10"));

		// The server gave the same when the battle's tutorial was reported done: a restart shows it.
		Func<string> shown = () => Character.ins.coin + " " + Character.ins.lv + " " + Character.ins.exp + " " + Character.ins.schoolScore;
		string state = shown();
		// After the restart, the wait holds until login and the main info screen before the values
		// are read again.
		GameRun.Restart();
		Assert.True(GameRun.Until(() => GameBase.login && UIMainInfoController.instance.visible), GameRun.Tail());
		Assert.Equal(state, shown());
	}

	// ---- rules ----

	static void Tables()
	{
		// Booting and reaching the main scene leaves the game's tables loaded for the rule tests.
		GameRun.Boot();
		GameRun.StartToMain();
	}

	[Fact]
	public void GridLinesCountOnlyRightCellsAndAreReportedOnce()
	{
		TTT ttt = new TTT();
		ttt.Toggle(ttt.IndexOf(1), true);
		ttt.Toggle(ttt.IndexOf(5), true);
		ttt.Toggle(ttt.IndexOf(3), false);
		Assert.Equal(TTTLineFlag.Line7, ttt.CheckNewLine(9));
		Assert.Equal(TTTLineFlag.None, ttt.CheckNewLine(7));
		Assert.Equal(TTTLineFlag.None, ttt.GetNewLine());
		ttt.Toggle(ttt.IndexOf(9), true);
		ttt.Toggle(ttt.IndexOf(2), true);
		Assert.Equal(TTTLineFlag.Line7, ttt.GetNewLine());
		Assert.Equal(TTTLineFlag.None, ttt.GetNewLine());
		Assert.Equal(TTTLineFlag.None, ttt.CheckNewLine(9));
		Assert.Equal(new[] { 0, 1, 2, 3, 6 }, ttt.GetLineNumIdx(TTTLineFlag.Line1 | TTTLineFlag.Line4).ToArray());

		// The same seed gives the same layout, and the ids sum to 45, as 1 to 9 do.
		Func<int[]> layout = () => Array.ConvertAll(new TTT(new System.Random(7)).grids, g => g.ID);
		Assert.Equal(layout(), layout());
		Assert.Equal(45, System.Linq.Enumerable.Sum(layout()));
	}

	[Fact]
	public void QuestionsKeepTypeCategoryAndNearestDifficultyAndCategoriesFollowTheirWeights()
	{
		Tables();
		QuestionSys qs = QuestionSys.instance;
		// A seeded random makes the draws below repeat run after run.
		qs.random = new System.Random(1);
		var q = (Model.DBF.QuestionLib)DBFManager.questionList.Data(qs.RandQuestion(Model.DBF.QuestionLib.QuestionType.YorN, 3, 3));
		// Asked for category 3 at difficulty 3, the drawn question keeps type 1 and category 3 but
		// has difficulty 2.
		Assert.Equal(new[] { 1, 3, 2 }, new[] { q.Type, q.Catalog, q.Difficult });
		Assert.True(qs.Answer(q.Option1));
		Assert.False(qs.Answer(q.Option2));

		int[] byCatalog = new int[4];
		for (int i = 0; i < 4000; i++)
			byCatalog[((Model.DBF.QuestionLib)DBFManager.questionList.Data(qs.RandQuestion(Model.DBF.QuestionLib.QuestionType.Choose, 0, 1))).Catalog]++;
		// With weights 4000 : 3500 : 2500 out of 10000, 4000 draws expect 1600, 1400 and 1000 per
		// category; the ranges allow 150 either side.
		Assert.InRange(byCatalog[1], 1450, 1750); // weights 4000 : 3500 : 2500
		Assert.InRange(byCatalog[3], 850, 1150);
	}

	[Fact]
	public void DamageSkillTypesAndLastingEffects()
	{
		Tables();
		BattlePlayer boss = new BattlePlayer(10001);
		Assert.Equal(187, boss.CalAtk(0)); // ATK 55, an unanswered round counts 10 s: 55 * 17 * 0.2
		// 110 is 55 * 10 * 0.2.
		Assert.Equal(110, boss.CalAtk(3));

		// Skill type 1 at 11 per cent; a quicker answer (2) hits harder than a slower one (5).
		BattlePlayer striker = new BattlePlayer(1, 1, 1, 11, 0, 0) { target = boss };
		int hit = striker.CalAtk(2);
		Assert.True(hit > striker.CalAtk(5));
		striker.UseSkill(2, 2); // type 1: the hit raised by the skill per cent, 20% more for two lines
		// Two lines raise 11 per cent by a fifth to ceil(13.2) = 14, so the hit times 1.14,
		// rounded up, comes off the boss's 1200 HP.
		Assert.Equal(1200 - (int)Math.Ceiling(hit * (1 + Math.Ceiling(11 * 1.2) / 100)), boss.nowHP);

		BattlePlayer weakener = new BattlePlayer(1, 6, 1, 16, 0, 0) { target = boss };
		weakener.UseSkill(1, 2); // type 6: lowers the boss's attack
		Assert.Equal(16, boss.skillEffect.deattackPer);
		// With the attack lowered by 16 per cent, 110 becomes 110 * 0.84 = 92.4, rounded up to 93.
		Assert.Equal(93, boss.CalAtk(3));

		BattlePlayer healer = new BattlePlayer(1, 2, 1, 12, 0, 0) { target = boss };
		healer.nowHP = 10;
		healer.UseSkill(1, 2); // type 2: heals a share of the maximum
		Assert.Equal(10 + (int)Math.Ceiling(healer.maxHP * 0.12), healer.nowHP);

		BattlePlayer mender = new BattlePlayer(1, 4, 1, 14, 0, 0) { target = boss };
		mender.UseSkill(1, 2); // type 4: heals each round, never above the maximum
		mender.nowHP = mender.maxHP - 1;
		// The lasting heal is checked and applied; from one below the maximum, it stops at the
		// maximum.
		Assert.True(mender.CheckHealEffect() && mender.TriggerHealEffect());
		Assert.Equal(mender.maxHP, mender.nowHP);

		BattlePlayer bled = new BattlePlayer(10001);
		bled.skillEffect.AddEffect(Model.DBF.SkillLib.SkillType.Type7, 5);
		Assert.True(bled.TriggerBleedEffect());
		// A bleed of 5 takes 5 per cent of 1200, which is 60.
		Assert.Equal(1200 - 60, bled.nowHP);
		// The mender has no bleed effect, so nothing is triggered.
		Assert.False(mender.TriggerBleedEffect());

		BattlePlayer crusher = new BattlePlayer(10003) { target = mender };
		int hp = mender.nowHP, plain = crusher.CalAtk(0);
		crusher.UseSkill(1, 0); // type 8: the hit plus 10% of the target's hp
		// The mender loses the crusher's plain hit plus 10 per cent of its HP before the hit,
		// rounded up.
		Assert.Equal(hp - plain - (int)Math.Ceiling(hp * 0.1), mender.nowHP);
	}

	[Fact]
	public void ContinueCostGrowsWithTheTimesAndStaysAtTheLastRow()
	{
		Tables();
		Character.ins.coin = 250;
		Character.ins.gold = 45;
		// The first continue costs 200 coin (250 to 50); the second costs 10 gold (45 to 35).
		Assert.True(Character.ins.KeepPlay(0));
		Assert.Equal(50u, Character.ins.coin);
		Assert.True(Character.ins.KeepPlay(1));
		Assert.Equal(35u, Character.ins.gold);
		// Times past the table's end cost the last row, 30 gold (35 to 5); a continue costing more
		// than the 5 gold left fails and takes nothing.
		Assert.True(Character.ins.KeepPlay(6));
		Assert.Equal(5u, Character.ins.gold);
		Assert.False(Character.ins.KeepPlay(2));
		Assert.Equal(5u, Character.ins.gold);
	}
}
