// The friend battle between two players: the game hosts the room, a raw relay client joins as the
// friend and plays the other side of the lock-step battle.
using System.Collections.Generic;
using BelsaLix.Socket;
using UnityEngine;
using Xunit;
using static GameRun;

public class FriendBattleTests
{
	[Fact]
	public void FriendBattleHostedForTwoPlayersRunsInLockStepToTheResults()
	{
		GameRun.SignIn();
		try
		{
			UIGameRoomController.instance.OpenTween(true);
			Assert.True(GameRun.Until(() => PhotonNetwork.connectedAndReady), GameRun.Tail());
			UIButton.current = new GameObject("1").AddComponent<UIButton>();
			UIFriendGateSelectController.instance.OnSelectGate();
			Assert.True(GameRun.Until(() => PhotonNetwork.isMasterClient), GameRun.Tail());
			Character.ins.friendBattleCount = 0;
			using (RelayClient b = new RelayClient())
			{
				// The friend answers the host's steps as soon as it sees them: its profile after the host's, ready after
				// the start and after each step, a right answer after each miss of the host's.
				List<string> got = new List<string>();
				int battleView = 0, questionView = 0, actor = 0;
				// Each of the host's frames takes real time, so the relay carries the friend's replies as it would between two games.
				System.Func<System.Func<bool>, int, bool> until = (cond, max) => GameRun.Until(() => { System.Threading.Thread.Sleep(1); return cond(); }, max);
				b.Listen(m =>
				{
					string method = (string)m["op"] == "rpc" ? (string)m["method"] : (string)m["op"];
					lock (got) got.Add(method + m["args"]?.ToJsonString());
					if (method == "joined")
						actor = (int)m["actor"];
					if (method == "playerprops" && (int)m["actor"] != actor && m["props"].ToJsonString().Contains("[\"b\",true]"))
						b.Send("{'op':'setplayer','actor':" + actor + ",'props':{'[\\'i\\',13]':['b',true]}}");
					if (method == "SyncPlayerData")
						b.Send("{'op':'rpc','view':2,'method':'SyncPlayerData','to':'others','args':[['s','{\\'playerName\\':\\'B\\',\\'charID\\':2,\\'playerLv\\':3,\\'fbID\\':\\'fbB\\'}'],['i',1]]}");
					if (method == "GameStart")
						b.Send("{'op':'rpc','view':2,'method':'Ready','to':'others','args':[]}");
					if (method == "SyncView_StoC")
					{
						battleView = (int)m["args"][0][1];
						questionView = (int)m["args"][1][1];
					}
					if (method == "SyncView_StoC" || method == "ChangeMode_StoC")
						b.Send("{'op':'rpc','view':" + battleView + ",'method':'RecvClientReady_C','to':'master','args':[]}");
					if (method == "RPC_Answer2P")
						b.Send("{'op':'rpc','view':" + questionView + ",'method':'RPC_Answer2P','to':'others','args':[['b',true],['f',2.5]]}");
				});
				b.Join(PhotonNetwork.room.name);
				Assert.True(until(() => RoomManager.instance.roomPlayer != null && RoomManager.instance.roomPlayer.playerName == "B", 2000), GameRun.Tail());
				lock (got) Assert.Contains(got, s => s.StartsWith("SyncPlayerData") && s.Contains(Character.ins.shortPlayName));

				int entered = GameRun.Requests("enterStage");
				UIGameRoomController.instance.OnBtnStartClick();
				Assert.True(until(() => GameRun.InScene(Scenes.Battle) && UIBattleController.instance != null && UIBattleController.instance.visible && UIBattleController.instance.questionPlay != null, 4000), GameRun.Tail());
				Assert.Equal(entered + 1, GameRun.Requests("enterStage"));
				UIBattleController ui = UIBattleController.instance;
				SchoolBattleTests.Cells(ui, typeof(UIExpeditionBattleController), "_myGrid", 9);
				SchoolBattleTests.Cells(ui, typeof(UIBattleController), "_opponentGrid", 9);
				SchoolBattleTests.Cells(ui.questionPlay, typeof(Expedition.Battle.QuestionPlay), "_optionGrid", 4);
				Assert.True(until(() => UIBattleInfoController.instance != null && UIBattleInfoController.instance.visible, 20000), GameRun.Tail());

				// The host missed every question and the friend answered each right: the friend's side won.
				lock (got)
				{
					Assert.Contains(got, s => s.StartsWith("RPC_Answer2P"));
					Assert.All(got.FindAll(s => s.StartsWith("RPC_Answer2P")), s => Assert.Contains("false", s));
				}
				Assert.True(ui.player2P.nowHP > ui.player1P.nowHP);
				System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				Assert.Equal(0, (int)typeof(UIBattleInfoController).GetField("_winSide", flags).GetValue(UIBattleInfoController.instance));
				Assert.True(((GameObject)typeof(UIBattleInfoController).GetField("_goLose", flags).GetValue(UIBattleInfoController.instance)).activeSelf);
				Assert.Equal(0, GameRun.server.api.accounts[Character.ins.uid].stageWin);
			}
		}
		finally
		{
			PhotonNetwork.Disconnect();
			Engine.Frame();
		}
	}

	// The gate list opened again after the school level rose shows the gate that opened.
	[Fact]
	public void GateListShowsTheGatesOpenedSinceItLastOpened()
	{
		GameRun.SignIn();
		UIFriendGateSelectController gates = UIFriendGateSelectController.instance;
		UIGrid grid = Field<UIGrid>(gates, "_dataGrid");
		grid.hideInactive = false; // the list prefab's grid keeps hidden rows
		GameObject row = null;
		for (int i = 0; i < 2; i++)
			(row = new GameObject(i.ToString(), typeof(UIButton), typeof(FriendGateSelectSlot))).transform.parent = grid.transform;
		gates.OpenTween();
		Assert.False(row.activeSelf);
		Character.ins.schoolLv = 1;
		gates.OpenTween();
		Assert.True(row.activeSelf);
	}

	// A relay client's profile for the game, as SyncPlayerDataToOthers sends it (gate 1).
	static string Profile(string name) { return "{'op':'rpc','view':2,'method':'SyncPlayerData','to':'others','args':[['s','{\\'playerName\\':\\'" + name + "\\',\\'charID\\':2}'],['i',1]]}"; }

	// Relay client c hosts room `name` on gate 1 as RoomServer.Init does: the "json" comment and type "room" for the lobby.
	static void Host(RelayClient c, string name, string fbID)
	{
		string json = "{'stage':'1','fbID':'" + fbID + "','name':'" + name + "','lv':'3','schoolLv':'2','schoolName':'S','schoolScore':'0','winRound':'1','totalRound':'2','winRate':'0.5','npcID':'2'}";
		c.Send("{'op':'create','room':'" + name + "','max':2,'visible':true,'open':true,'name':'" + name + "','lobby':['[\\'s\\',\\'json\\']','[\\'s\\',\\'type\\']'],"
			+ "'props':{'[\\'s\\',\\'json\\']':['s','" + json.Replace("'", "\\'") + "'],'[\\'s\\',\\'type\\']':['s','room']}}");
		c.Read("joined");
	}

	[Fact]
	public void JoinerSeesOnlyFriendsRoomsRefreshesWithCoolDownAndJoins()
	{
		try
		{
			System.Environment.SetEnvironmentVariable("FB_USER_ID", "fbJ" + System.Guid.NewGuid().ToString("N").Substring(0, 6));
			System.Environment.SetEnvironmentVariable("FB_FRIENDS", "fbF:Fay,fbG:Gus");
			GameRun.SignIn("btnFB");
			using (RelayClient fay = new RelayClient(), sam = new RelayClient(), gus = new RelayClient())
			{
				Host(fay, "Fay", "fbF");
				Host(sam, "Sam", "fbS");
				// The rows the list prefab holds; its grid keeps hidden rows, which SetRoom shows again.
				UIGameRoomController room = UIGameRoomController.instance;
				UIGrid grid = Field<UIGrid>(room, "_dataGrid");
				grid.hideInactive = false;
				GameObject[] rows = new GameObject[3];
				for (int i = 0; i < 3; i++)
				{
					(rows[i] = new GameObject()).transform.parent = grid.transform;
					rows[i].AddComponent<RoomSlot>().gameObject.AddComponent<UIButton>();
				}
				UIButton.current = new GameObject("btnJoinRoom").AddComponent<UIButton>();
				UIModeController.instance.OnBtnClick();
				Assert.True(GameRun.Until(() => room._lastMode == UIGameRoomController.Mode.Room && RoomManager.instance.roomList.Count > 0), GameRun.Tail());
				Assert.Equal(new[] { "Fay" }, RoomManager.instance.roomList.ConvertAll(r => r.name));

				// A friend's room hosted later shows on refresh; the button then waits 5 seconds.
				Host(gus, "Gus", "fbG");
				Assert.True(GameRun.Until(() => PhotonNetwork.GetRoomList().Length > 0 && PhotonNetwork.GetRoomList()[^1].name == "Gus"), GameRun.Tail());
				UIButton reset = UIButton.current = Field<UIButton>(room, "_btnReset");
				room.OnClickResetRoom();
				Assert.True(GameRun.Until(() => !reset.isEnabled && rows[1].activeSelf, 40), GameRun.Tail());
				Assert.Equal(new[] { "Fay", "Gus" }, RoomManager.instance.roomList.ConvertAll(r => r.name));
				Assert.False(GameRun.Until(() => reset.isEnabled, 90));
				Assert.True(GameRun.Until(() => reset.isEnabled, 20));

				// Refused below the room's gate; at school level 1 the join is confirmed and the profiles are exchanged.
				string got = null;
				fay.Listen(m =>
				{
					if ((string)m["op"] == "enter") fay.Send(Profile("Fay"));
					if ((string)m["method"] == "SyncPlayerData") got = m["args"].ToJsonString();
				});
				UIButton.current = rows[0].GetComponent<UIButton>();
				room.OnClickJoinRoom();
				Assert.Contains("UIDialog: 學力不足", GameRun.log);
				Character.ins.schoolLv = 1;
				room.OnClickJoinRoom();
				OK();
				Assert.True(GameRun.Until(() => room._lastMode == UIGameRoomController.Mode.Player && RoomManager.instance.roomPlayer?.playerName == "Fay"), GameRun.Tail());
				Assert.True(GameRun.Until(() => got != null && got.Contains(Character.ins.shortPlayName)), GameRun.Tail());
			}
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("FB_USER_ID", null);
			System.Environment.SetEnvironmentVariable("FB_FRIENDS", null);
			PhotonNetwork.Disconnect();
			Engine.Frame();
		}
	}

	// A guest who played `used` friend battles today (the gate list shows the free ones left) hosts gate 1; B joins; body runs.
	static void HostJoinedByB(int used, System.Action<UIGameRoomController, List<string>> body)
	{
		List<string> got = new List<string>();
		GameRun.SignIn();
		GameRun.server.api.accounts[Character.ins.uid].friendBattle = Character.ins.friendBattleCount = used;
		UIGameRoomController room = UIGameRoomController.instance;
		room.OpenTween(true);
		Assert.True(GameRun.Until(() => UIFriendGateSelectController.instance.visible), GameRun.Tail());
		Assert.Equal(System.Math.Max(3 - used, 0).ToString(), Field<UILabel>(UIFriendGateSelectController.instance, "_lbfriendBattleCount").text);
		UIButton.current = new GameObject("1").AddComponent<UIButton>();
		UIFriendGateSelectController.instance.OnSelectGate();
		try
		{
			Assert.True(GameRun.Until(() => PhotonNetwork.isMasterClient), GameRun.Tail());
			using (RelayClient b = new RelayClient())
			{
				b.Listen(m =>
				{
					string method = (string)m["op"] == "rpc" ? (string)m["method"] : (string)m["op"] + m["kicked"];
					lock (got) got.Add(method);
					if (method == "SyncPlayerData") b.Send(Profile("B"));
				});
				b.Join(PhotonNetwork.room.name);
				Assert.True(GameRun.Until(() => RoomManager.instance.roomPlayer?.playerName == "B" && room.btnStart.isEnabled), GameRun.Tail());
				body(room, got);
			}
		}
		finally
		{
			PhotonNetwork.Disconnect();
			Engine.Frame();
		}
	}

	[Fact]
	public void HostKicksTheJoinedPlayerAndWaitsForAnother()
	{
		HostJoinedByB(0, (room, got) =>
		{
			Assert.True(GameRun.Until(() => room.btnKick.gameObject.activeSelf), GameRun.Tail());
			room.OnClickKickBtn();
			Assert.True(GameRun.Until(() => { lock (got) return got.Contains("lefttrue") && !room.btnKick.gameObject.activeSelf && Field<GameObject>(room, "_goWait").activeSelf; }), GameRun.Tail());
			Assert.True(PhotonNetwork.isMasterClient && PhotonNetwork.room.playerCount == 1 && RoomManager.instance.roomPlayer == null && !room.btnStart.isEnabled);
		});
	}

	[Fact]
	public void BattleBeyondTheFreeCountIsPaidBeforeItStarts()
	{
		HostJoinedByB(3, (room, got) =>
		{
			ServerAccount account = GameRun.server.api.accounts[Character.ins.uid];
			DialogRoot pay = UIPayItemDialogController.instance.GetComponent<DialogRoot>();
			account.gold = Character.ins.gold = 4;
			int entered = GameRun.Requests("enterStage");
			room.OnBtnStartClick();
			pay.OnChooseOption(DialogOption.OptionType.OK);
			Assert.True(UICashFlowDialogController.instance.visible, GameRun.Tail());
			Assert.True(Character.ins.friendBattleCount == 3 && GameRun.Requests("enterStage") == entered);

			// With the 5 gold of BuyBattleCountLib's fourth row, the battle is counted, paid on both sides and started.
			account.gold = Character.ins.gold = 12;
			GameRun.Until(() => !UIPayItemDialogController.instance.visible);
			room.OnBtnStartClick();
			pay.OnChooseOption(DialogOption.OptionType.OK);
			Assert.True(GameRun.Until(() => { lock (got) return got.Contains("GameStart") && account.friendBattle == 4; }), GameRun.Tail());
			Assert.True(Character.ins.friendBattleCount == 4 && Character.ins.gold == 7 && account.gold == 7);
		});
	}
}
