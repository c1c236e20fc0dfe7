// School challenge and friend battles: the gate list, the opponent, the two-grid battle against the
// gate's NPC, its results; the battle rules and the friend battle counts.
using BelsaLix.Socket;
using UnityEngine;
using Xunit;
using static GameRun;

public class SchoolBattleTests
{
	// Blank cells in a screen's grid, as its prefab holds them.
	internal static void Cells(Component owner, System.Type type, string field, int count)
	{
		// The type given must be the one that declares the private field, because GetField through
		// a derived type does not return a base class's private fields. This is why Battle names
		// UIExpeditionBattleController for _myGrid but UIBattleController for _opponentGrid.
		UIGrid grid = (UIGrid)type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
		// With hideInactive off, the grid still lays out cells that the screen switches off, so
		// every added cell stays a positioned child.
		grid.hideInactive = false;
		for (int i = 0; i < count; i++)
		{
			GameObject cell = NGUITools.AddChild(grid.gameObject, Resources.Load<GameObject>("cell"));
			// Cells are named by their index, 0 to count-1, with a "bg" child under each.
			cell.name = i.ToString();
			NGUITools.AddChild(cell, Resources.Load<GameObject>("bg"));
		}
	}

	[Fact]
	public void SchoolChallengeFromGateListThroughBattleToResultsAndBack()
	{
		SignIn();
		// GateRow leaves the gate list open with one row, which the maintenance check and the
		// battle below both tap.
		GameObject row = GateRow();

		// While the server reports maintenance, choosing a gate shows a dialog and the game stays
		// in Main. The finally block turns maintenance off so the battle below, and any later
		// test, see a working server.
		GameRun.server.api.maintain = true;
		try
		{
			UIButton.current = row.transform.FindChild("_btnLeft").GetComponent<UIButton>();
			UIGateSelectController.instance.OnSelectGate();
			Assert.True(GameRun.Until(() => UIDialogController.instance.visible), GameRun.Tail());
			Assert.True(GameRun.InScene(Scenes.Main));
		}
		finally
		{
			GameRun.server.api.maintain = false;
		}

		// The coin count is read before the battle, because the won challenge is expected to cost
		// exactly 100 coins.
		uint coin = Character.ins.coin;
		Battle(row, true);
		Assert.Equal(coin - 100, Character.ins.coin);
		// The player won: the win is recorded, its school points given.
		Assert.Equal(1, GameRun.server.api.accounts[Character.ins.uid].stageWin);
		Assert.Equal(10, Character.ins.schoolScore);

		// OK on the results screen goes back to Main with the gate list open again.
		Press("btnOK", UIBattleInfoController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Main) && UIManager.instance.isReady && UIGateSelectController.instance.visible), GameRun.Tail());
	}

	[Fact]
	public void LastChallengeAtTheNextSchoolOpensItsLevelUpAndTheServerAgreesAfterARestart()
	{
		// The account starts with two challenges already done, so this win is the school's last:
		// OK on the results opens the map unlock screen instead of the gate list.
		SignIn(setup: a => a.stageChallenge = 2);
		Battle(GateRow(), true);
		Press("btnOK", UIBattleInfoController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Main) && UIManager.instance.isReady && UIMapUnlockController.instance.visible), GameRun.Tail());
		Press("btnOK", UIMapUnlockController.instance.OnBtnClick, typeof(UIPlayAnimation));
		ServerAccount account = GameRun.server.api.accounts[Character.ins.uid];
		// The expected state is level 1, a challenge count of 0, and the server's own coin and
		// gold. Joining all four into one string lets a single comparison show any mismatch
		// between client and server.
		string state = "1 0 " + account.coin + " " + account.gold;
		Assert.Equal(state, Character.ins.schoolLv + " " + Character.ins.schoolChallengeCount + " " + Character.ins.coin + " " + Character.ins.gold);

		// After a restart the client reloads from the server, so the same string must hold only if
		// the level-up was saved there.
		GameRun.Restart();
		Assert.True(GameRun.Until(() => GameBase.login && UIMainController.instance.visible), GameRun.Tail());
		Assert.Equal(state, Character.ins.schoolLv + " " + Character.ins.schoolChallengeCount + " " + Character.ins.coin + " " + Character.ins.gold);
	}

	/// <summary>Chooses the row's gate and plays the battle to its results, the player tapping
	/// the right option of each multiple-choice question, or none.</summary>
	static void Battle(GameObject row, bool answer)
	{
		UIButton.current = row.transform.FindChild("_btnLeft").GetComponent<UIButton>();
		UIGateSelectController.instance.OnSelectGate();
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Battle) && UIBattleController.instance != null && UIBattleController.instance.visible), GameRun.Tail());
		UIBattleController ui = UIBattleController.instance;
		// The battle scene's grids start empty, so cells are added first: nine for each side and
		// four answer options.
		Cells(ui, typeof(UIExpeditionBattleController), "_myGrid", 9);
		Cells(ui, typeof(UIBattleController), "_opponentGrid", 9);
		Cells(ui.questionPlay, typeof(Expedition.Battle.QuestionPlay), "_optionGrid", 4);
		Assert.True(GameRun.Until(() =>
		{
			// A question is answered only while it is open and the player's status is 0, meaning
			// not yet answered. The player taps the option whose label equals QuestionSys's
			// answer. With answer false nothing is tapped, and the player loses.
			if (answer && ui.QAStart && ui.questionPlay.status1P.status == 0)
				foreach (UIButton option in ui.questionPlay.GetComponentsInChildren<UIButton>())
					if (option.GetComponentInChildren<UILabel>().text == GamePlay.QuestionSys.instance.GetAns())
					{
						UIButton.current = option;
						ui.questionPlay.OnAnswer();
					}
			// Polling stops once the results screen is visible.
			return UIBattleInfoController.instance != null && UIBattleInfoController.instance.visible;
		}, 20000), GameRun.Tail());
	}

	static GameObject GateRow()
	{
		UIModeController.instance.OpenTween();
		Press("btnModeA", UIModeController.instance.OnBtnClick);
		Assert.True(UIGateSelectController.instance.visible);
		// The gate list's grid is empty in the test scene, so a hand-made ModeASlot row is added.
		// UpdateUI fills it and renames it, here to "1".
		GameObject row = new GameObject("row");
		row.transform.SetParent(UIGateSelectController.instance.transform.FindChild("_dataGrid"));
		row.AddComponent<ModeASlot>();
		UIGateSelectController.instance.UpdateUI();
		Assert.Equal("1", row.name);
		return row;
	}

	[Fact]
	public void LostChallengePaysToProtectTheStoneAtStake()
	{
		SignIn();
		// The stone is given on both server and client, and the server also gets 5 extra gold, so
		// the stone can be put at stake on a loss and protected.
		GameRun.server.api.accounts[Character.ins.uid].items[100001] = 1;
		GameRun.server.api.accounts[Character.ins.uid].gold += 5;
		Character.GiveItem(100001, 1);
		Character.GiveItem(200002, 5);
		Battle(GateRow(), false);
		// Losing puts stone 100001 at stake, and the server records no win.
		Assert.Equal(100001, Character.ins.loseStone);
		Assert.Equal(0, GameRun.server.api.accounts[Character.ins.uid].stageWin);

		uint gold = Character.ins.gold;
		Press("btnProtect", UIBattleInfoController.instance.OnBtnClick);
		// Protecting charges 5 gold.
		Assert.True(GameRun.Until(() => Character.ins.gold == gold - 5), GameRun.Tail());
		Press("btnOK", UIBattleInfoController.instance.OnBtnClick);
		// After OK, the stone is still held on both the client and the server.
		Assert.True(Character.CheckDelItem(100001, 1));
		Assert.Equal(1, GameRun.server.api.accounts[Character.ins.uid].items[100001]);
	}

	[Fact]
	public void BattleSidesFirstAttackAndOpponentFromDifficultyTable()
	{
		SignIn();
		// Stage id 2 and character 4 are the values the asserts below read back.
		PlayerPrefManager.instance.SetBattleInfo(Enum_BattleMode.ModeA, 2, 4);
		SceneLoader.ins.LoadLevel(Scenes.Battle);
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Battle) && UIBattleController.instance != null && UIBattleController.instance.visible), GameRun.Tail());
		UIBattleController ui = UIBattleController.instance;

		// The gate's NPC at the gate's degree: level, skill level and hp from the difficulty table.
		BattlePlayer npc = ui.player2P;
		// The stage's Degree selects the difficulty row whose ranges bound the NPC's level and
		// skill level.
		Model.DBF.DiffcultLib diff = (Model.DBF.DiffcultLib)DBFManager.diffcultLib.Data(((Model.DBF.ChallengeStageLib)DBFManager.challengeStageLib.Data(2)).Degree);
		Assert.Equal(4, npc.charID);
		Assert.InRange(npc.playerLv, diff.LvRange[0], diff.LvRange[1]);
		Assert.InRange(npc.charLv, diff.SkillLvRange[0], diff.SkillLvRange[1]);
		Assert.Equal(((Model.DBF.RoleConfigLib)DBFManager.roleConfigLib.Data(npc.playerLv)).HP, npc.maxHP);
		Assert.Equal(Character.GetSkillPower_Npc(4, npc.charLv), npc.skillPer);

		// GameInfo.winSide: 1 the player won, 0 lost, 2 a tie.
		IBattleMode mode = ui.GetComponent<BattleModeB>();
		// Each row is player HP, NPC HP and the expected winSide. For example, 10 against 5 gives
		// 1, and 7 against 7 gives 2.
		int[,] hp = { { 10, 5, 1 }, { 5, 10, 0 }, { 7, 7, 2 } };
		for (int i = 0; i < 3; i++)
		{
			ui.player1P.nowHP = hp[i, 0];
			npc.nowHP = hp[i, 1];
			Assert.Equal(hp[i, 2], ((UIExpeditionBattleController.GameInfo)mode.GameInfo()).winSide);
		}

		// The faster right answer attacks first; a side without one (time 0) never does; a tie goes to side 1.
		float[,] times = { { 0, 3, 1 }, { 2, 0, 0 }, { 2, 3, 0 }, { 3, 2, 1 }, { 3, 3, 1 } };
		for (int i = 0; i < 5; i++)
		{
			// Each row is side 0's time, side 1's time and the first side. For example, 2 against
			// 3 gives 0, and 0 against 3 gives 1.
			ui.GetBattleInfo(0).answerTime = times[i, 0];
			ui.GetBattleInfo(1).answerTime = times[i, 1];
			Assert.Equal((int)times[i, 2], ui.GetFirstAttackSide());
		}
	}

	[Fact]
	public void FriendBattleHostCountsFreeBattlesThenPaysPerRow()
	{
		SignIn();
		// The player hosts a room on the relay.
		try
		{
			// The finally block disconnects and runs a frame even when an assert fails, so the
			// next test's game connects anew.
			HostAndStartTwice();
		}
		finally
		{
			PhotonNetwork.Disconnect();
			Engine.Frame();
		}
	}

	static void HostAndStartTwice()
	{
		UIGameRoomController.instance.OpenTween(true);
		Assert.True(GameRun.Until(() => PhotonNetwork.connectedAndReady), GameRun.Tail());
		UIGameRoomController.instance.OnSelectGate(1);
		Assert.True(GameRun.Until(() => PhotonNetwork.isMasterClient), GameRun.Tail());
		RoomManager.instance.roomPlayer = new RoomPlayer { gateID = 1, charID = 1 };

		// The price is the pay for battle number free+1, the first one that is not free.
		int free = ((Model.DBF.ConfigLib)DBFManager.configLib.Data(1)).FreeFriendBattle;
		int price = ((Model.DBF.BuyBattleCountLib)DBFManager.buyFriendBattleLib.Data(free + 1)).Pay.Value;
		ServerAccount account = GameRun.server.api.accounts[Character.ins.uid];
		// With free-1 battles used on both client and server, the first start spends the last free
		// battle and the second start asks for payment.
		account.friendBattle = Character.ins.friendBattleCount = free - 1;
		uint gold = Character.ins.gold;
		int entered = GameRun.Requests("enterStage");

		UIGameRoomController.instance.OnBtnStartClick();
		Assert.Equal(free, Character.ins.friendBattleCount);
		Assert.False(UIPayItemDialogController.instance.visible);
		UIGameRoomController.instance.OnBtnStartClick();
		// The count stays unchanged until the payment dialog is confirmed.
		Assert.True(UIPayItemDialogController.instance.visible);
		Assert.Equal(free, Character.ins.friendBattleCount);
		OK(UIPayItemDialogController.instance);
		Assert.Equal(free + 1, Character.ins.friendBattleCount);
		Assert.Equal(gold - (uint)price, Character.ins.gold);

		// The server, told by the owner, counts and charges the same.
		Assert.True(GameRun.Until(() => GameRun.Requests("enterStage") == entered + 2), GameRun.Tail());
		Assert.Equal(free + 1, account.friendBattle);
		Assert.Equal((long)Character.ins.gold, account.gold);
	}
}
