// The friend battle between two players: the game hosts the room, a raw relay client joins as the
// friend and plays the other side of the lock-step battle.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using BelsaLix.Socket;
using UnityEngine;
using Xunit;

public class FriendBattleTests
{
	[Fact]
	public void FriendBattleHostedForTwoPlayersRunsInLockStepToTheResults()
	{
		GameRun.Boot();
		GameRun.StartToMain();
		Assert.True(GameRun.Until(() => UIFBConnectController.instance.visible), GameRun.Tail());
		UIButton.current = new GameObject("btnGuest").AddComponent<UIButton>();
		UIFBConnectController.instance.OnBtnClick();
		Assert.True(GameRun.Until(() => !string.IsNullOrEmpty(Character.ins.uid) && UIMainController.instance.visible), GameRun.Tail());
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
				// The friend answers the host's steps: its profile after the host's, ready after the start and
				// after each step, a right answer after each miss of the host's. Like a remote player, it
				// answers two frames after a message is seen, not within the host's frame.
				List<string> got = new List<string>();
				List<KeyValuePair<int, string>> replies = new List<KeyValuePair<int, string>>();
				int battleView = 0, questionView = 0, actor = 0, frame = 0;
				System.Action<string> later = json => { lock (replies) replies.Add(new KeyValuePair<int, string>(frame + 2, json)); };
				System.Func<System.Func<bool>, int, bool> until = (cond, max) => GameRun.Until(() =>
				{
					List<KeyValuePair<int, string>> due;
					lock (replies)
					{
						frame++;
						due = replies.FindAll(r => r.Key <= frame);
						replies.RemoveAll(r => r.Key <= frame);
					}
					foreach (KeyValuePair<int, string> r in due) b.Send(r.Value);
					if (due.Count > 0) System.Threading.Thread.Sleep(10);
					return cond();
				}, max);
				b.Listen(m =>
				{
					string method = (string)m["op"] == "rpc" ? (string)m["method"] : (string)m["op"];
					lock (got) got.Add(method + m["args"]?.ToJsonString());
					if (method == "joined")
						actor = (int)m["actor"];
					if (method == "playerprops" && (int)m["actor"] != actor && m["props"].ToJsonString().Contains("[\"b\",true]"))
						later("{'op':'setplayer','actor':" + actor + ",'props':{'[\\'i\\',13]':['b',true]}}");
					if (method == "SyncPlayerData")
						later("{'op':'rpc','view':2,'method':'SyncPlayerData','to':'others','args':[['s','{\\'playerName\\':\\'B\\',\\'charID\\':2,\\'playerLv\\':3,\\'fbID\\':\\'fbB\\'}'],['i',1]]}");
					if (method == "GameStart")
						later("{'op':'rpc','view':2,'method':'Ready','to':'others','args':[]}");
					if (method == "SyncView_StoC")
					{
						battleView = (int)m["args"][0][1];
						questionView = (int)m["args"][1][1];
					}
					if (method == "SyncView_StoC" || method == "ChangeMode_StoC")
						later("{'op':'rpc','view':" + battleView + ",'method':'RecvClientReady_C','to':'master','args':[]}");
					if (method == "RPC_Answer2P")
						later("{'op':'rpc','view':" + questionView + ",'method':'RPC_Answer2P','to':'others','args':[['b',true],['f',2.5]]}");
				});
				b.Send("{'op':'join','name':'B','me':$me,'room':" + JsonValue.Create(PhotonNetwork.room.name).ToJsonString().Replace('"', '\'') + "}");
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
}
