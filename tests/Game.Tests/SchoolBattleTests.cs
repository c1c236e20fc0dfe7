// School challenge and friend battles: the gate list, the opponent, the two-grid battle against the
// gate's NPC, its results; the battle rules and the friend battle counts.
using System.Linq;
using BelsaLix.Socket;
using UnityEngine;
using Xunit;

public class SchoolBattleTests
{
	static GameObject Press(string name, System.Action handler)
	{
		UIButton.current = new GameObject(name).AddComponent<UIButton>();
		handler();
		return UIButton.current.gameObject;
	}

	// Blank cells in a screen's grid, as its prefab holds them.
	static void Cells(Component owner, System.Type type, string field, int count)
	{
		UIGrid grid = (UIGrid)type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
		for (int i = 0; i < count; i++)
		{
			GameObject cell = NGUITools.AddChild(grid.gameObject, Resources.Load<GameObject>("cell"));
			cell.name = i.ToString();
			NGUITools.AddChild(cell, Resources.Load<GameObject>("bg"));
		}
	}

	static void ToMenu()
	{
		GameRun.Boot();
		// The Battle scene's script and room manager, as the scene table should hold them.
		Engine.RegisterScene((int)Scenes.Battle, "Battle", () =>
		{
			GameObject loader = new GameObject("SceneLoader");
			loader.SetActive(false);
			loader.AddComponent<SceneLoader>().own = Scenes.Battle;
			loader.SetActive(true);
			new GameObject("UIRoot").AddComponent<UIRoot>().gameObject.AddComponent<UICamera>();
			GameObject ui = new GameObject("UIManager");
			ui.AddComponent<UIManager>();
			ui.AddComponent<UIRegister>().uiIDList = new[] { Enum_UI.UIBattle, Enum_UI.UIBattleInfo, Enum_UI.UIDialog, Enum_UI.UINpcLevelUp, Enum_UI.UISpriteTitleDialog };
			new GameObject("RoomManager").AddComponent<PhotonView>().gameObject.AddComponent<RoomManager>();
			new GameObject("GameMain_Battle").AddComponent<GameMain_Battle>();
		});
		GameRun.StartToMain();
		Assert.True(GameRun.Until(() => UIFBConnectController.instance.visible), "no sign-in\n" + GameRun.Tail());
		Press("btnGuest", UIFBConnectController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => !string.IsNullOrEmpty(Character.ins.uid) && UIMainController.instance.visible), "no menu\n" + GameRun.Tail());
	}

	[Fact]
	public void SchoolChallengeFromGateListThroughBattleToResultsAndBack()
	{
		ToMenu();
		UIModeController.instance.OpenTween();
		Press("btnModeA", UIModeController.instance.OnBtnClick);
		Assert.True(UIGateSelectController.instance.visible);
		GameObject row = new GameObject("row");
		row.transform.SetParent(UIGateSelectController.instance.transform.FindChild("_dataGrid"));
		row.AddComponent<ModeASlot>();
		UIGateSelectController.instance.UpdateUI();
		Assert.Equal("1", row.name);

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

		uint coin = Character.ins.coin;
		UIButton.current = row.transform.FindChild("_btnLeft").GetComponent<UIButton>();
		UIGateSelectController.instance.OnSelectGate();
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Battle) && UIBattleController.instance != null && UIBattleController.instance.visible), GameRun.Tail());
		Assert.Equal(coin - 100, Character.ins.coin);
		UIBattleController ui = UIBattleController.instance;
		Cells(ui, typeof(UIExpeditionBattleController), "_myGrid", 9);
		Cells(ui, typeof(UIBattleController), "_opponentGrid", 9);
		Cells(ui.questionPlay, typeof(Expedition.Battle.QuestionPlay), "_optionGrid", 4);
		// The player taps the right option of each multiple-choice question.
		Assert.True(GameRun.Until(() =>
		{
			if (ui.QAStart && ui.questionPlay.status1P.status == 0)
				foreach (UIButton option in ui.questionPlay.GetComponentsInChildren<UIButton>())
					if (option.GetComponentInChildren<UILabel>().text == GamePlay.QuestionSys.instance.GetAns())
					{
						UIButton.current = option;
						ui.questionPlay.OnAnswer();
					}
			return UIBattleInfoController.instance != null && UIBattleInfoController.instance.visible;
		}, 20000), GameRun.Tail());
		// The player won: the win is recorded, its school points given.
		Assert.Equal(1, GameRun.server.api.accounts[Character.ins.uid].stageWin);
		Assert.Equal(10, Character.ins.schoolScore);

		Press("btnOK", UIBattleInfoController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Main) && UIManager.instance.isReady && UIGateSelectController.instance.visible), GameRun.Tail());
	}

	[Fact]
	public void BattleSidesFirstAttackAndOpponentFromDifficultyTable()
	{
		ToMenu();
		PlayerPrefManager.instance.SetBattleInfo(Enum_BattleMode.ModeA, 2, 4);
		SceneLoader.ins.LoadLevel(Scenes.Battle);
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Battle) && UIBattleController.instance != null && UIBattleController.instance.visible), GameRun.Tail());
		UIBattleController ui = UIBattleController.instance;

		// The gate's NPC at the gate's degree: level, skill level and hp from the difficulty table.
		BattlePlayer npc = ui.player2P;
		Model.DBF.DiffcultLib diff = (Model.DBF.DiffcultLib)DBFManager.diffcultLib.Data(((Model.DBF.ChallengeStageLib)DBFManager.challengeStageLib.Data(2)).Degree);
		Assert.Equal(4, npc.charID);
		Assert.InRange(npc.playerLv, diff.LvRange[0], diff.LvRange[1]);
		Assert.InRange(npc.charLv, diff.SkillLvRange[0], diff.SkillLvRange[1]);
		Assert.Equal(((Model.DBF.RoleConfigLib)DBFManager.roleConfigLib.Data(npc.playerLv)).HP, npc.maxHP);
		Assert.Equal(Character.GetSkillPower_Npc(4, npc.charLv), npc.skillPer);

		// GameInfo.winSide: 1 the player won, 0 lost, 2 a tie.
		IBattleMode mode = ui.GetComponent<BattleModeB>();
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
			ui.GetBattleInfo(0).answerTime = times[i, 0];
			ui.GetBattleInfo(1).answerTime = times[i, 1];
			Assert.Equal((int)times[i, 2], ui.GetFirstAttackSide());
		}
	}

	[Fact]
	public void FriendBattleHostCountsFreeBattlesThenPaysPerRow()
	{
		ToMenu();
		// The room manager the Main scene should hold; the player hosts a room on the relay.
		new GameObject("RoomManager").AddComponent<PhotonView>().gameObject.AddComponent<RoomManager>();
		RoomManager.instance.Connect();
		Assert.True(GameRun.Until(() => PhotonNetwork.connectedAndReady), GameRun.Tail());
		RoomManager.instance.CreateRoom("room-" + Character.ins.uid, "{}");
		Assert.True(GameRun.Until(() => PhotonNetwork.isMasterClient), GameRun.Tail());
		RoomManager.instance.roomPlayer = new RoomPlayer { gateID = 1, charID = 1 };

		int free = ((Model.DBF.ConfigLib)DBFManager.configLib.Data(1)).FreeFriendBattle;
		int price = ((Model.DBF.BuyBattleCountLib)DBFManager.buyFriendBattleLib.Data(free + 1)).Pay.Value;
		ServerAccount account = GameRun.server.api.accounts[Character.ins.uid];
		account.friendBattle = Character.ins.friendBattleCount = free - 1;
		uint gold = Character.ins.gold;

		UIGameRoomController.instance.OnBtnStartClick();
		Assert.Equal(free, Character.ins.friendBattleCount);
		Assert.False(UIPayItemDialogController.instance.visible);
		UIGameRoomController.instance.OnBtnStartClick();
		Assert.True(UIPayItemDialogController.instance.visible);
		Assert.Equal(free, Character.ins.friendBattleCount);
		UIPayItemDialogController.instance.GetComponent<DialogRoot>().OnChooseOption(DialogOption.OptionType.OK);
		Assert.Equal(free + 1, Character.ins.friendBattleCount);
		Assert.Equal(gold - (uint)price, Character.ins.gold);

		// The server, told by the owner, counts and charges the same.
		Assert.True(GameRun.Until(() => GameRun.Requests("enterStage") == 2), GameRun.Tail());
		Assert.Equal(free + 1, account.friendBattle);
		Assert.Equal((long)Character.ins.gold, account.gold);
	}
}
