// The team expedition battle: the game (host) and a raw relay client (teammate) play one battle in lock-step.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using TeamPlay;
using TRM = BelsaLix.Socket.Team.TeamRoomManager;
using UnityEngine;
using Xunit;
using static ExpeditionTests;

public class TeamBattleTests
{
	static UIExpeditionBattleController Battle { get { return UIExpeditionBattleController.instance; } }

	[Fact]
	public void TeamBattleLockStepBothPlayersAnswerAndReachTheResults()
	{
		ToExpedition(a => a.roles[2] = new ServerAccount.Role { roleId = 2 });
		SignInFacebook();
		StageSlot slot = AddStageSlot();
		TeamPlay.Room room = Exp.GetComponentInChildren<TeamPlay.Room>(true);
		for (int i = 0; i < 3; i++)
			new GameObject(i.ToString()) { transform = { parent = ((UIGrid)Field(room, "_teamGrid").GetValue(room)).transform } }.AddComponent<TeamSlot>();
		PlayEnd("btnCreate");
		Wait(() => slot.name == "20001" && Exp.stage.gameObject.activeInHierarchy);
		slot.OnBtnClick(slot.gameObject);
		PayIfAsked();
		Wait(() => PhotonNetwork.inRoom && room.gameObject.activeInHierarchy);
		room.nowPos = 1;
		Press("2", room.OnSelectNpc);

		try
		{
			using RelayClient b = new RelayClient();
			b.Send("{'op':'join','name':'B','me':$me,'room':" + JsonValue.Create(PhotonNetwork.room.name).ToJsonString().Replace('"', '\'') + "}");
			int actor = (int)b.Read("joined")["actor"];
			b.Send("{'op':'rpc','view':1,'method':'RpcJoinTeam','to':'master','args':[['s','fbB'],['s','B'],['i',3],['i',1],['i',1],['i',0]]}");
			Wait(() => Character.ins.GetOtherPlayersCount() == 1);
			Action<int, bool> prop = (key, on) => b.Send("{'op':'setplayer','actor':" + actor + ",'props':{'[\\'i\\'," + key + "]':['b'," + (on ? "true" : "false") + "]}}");
			prop(12, true);
			Wait(TRM.instance.CheckAllReady);

			// B as its game would: waits for the view ids, signals each step, answers the host's checks.
			ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
			int questionView = 0, battleView = 0;
			b.Listen(m =>
			{
				string op = (string)m["op"];
				if (op == "rpc")
				{
					string method = (string)m["method"];
					seen.Enqueue(method + m["args"].ToJsonString());
					if (method == "RpcPrepareToStart") prop(14, true);
					else if (method == "SyncView_StoC") { battleView = (int)m["args"][0][1]; questionView = (int)m["args"][1][1]; prop(14, false); prop(13, true); }
					else if (method == "RPC_AreYouOk") b.Send("{'op':'rpc','view':" + m["view"] + ",'method':'RPC_IamOK','to':'others','args':[]}");
				}
				else if (op == "playerprops" && (int)m["actor"] == actor && m["props"].ToJsonString().Contains("[\\u0022i\\u0022,13]\":[\"b\",false]"))
					prop(13, true);
			});
			Press("btnStartGame", room.OnBtnClick);
			Wait(() => GameRun.InScene(Scenes.ExpeditionBattle) && UIManager.instance != null && UIManager.instance.isReady && Battle.visible && Battle.mode != null);
			GameObject blank = Resources.Load<GameObject>("cell");
			UIGrid options = Battle.questionPlay.transform.FindChild("_optionGrid").GetComponent<UIGrid>();
			options.hideInactive = false;
			for (int i = 0; i < 4; i++)
				NGUITools.AddChild(options.gameObject, blank).transform.FindChild("bg").parent.name = i.ToString();
			for (int i = 0; i < 9; i++)
				NGUITools.AddChild(Battle.transform.FindChild("_myGrid").gameObject, blank);

			int byB = 0, byA = 0;
			while (GameRun.Until(() => Battle._gameEnd || (Battle.QAStart && Battle.questionPlay.status1P.status == 0), 3000) && !Battle._gameEnd)
			{
				string ans = GamePlay.QuestionSys.instance.GetAns();
				foreach (Transform t in options.GetChildList())
					if (t.GetComponentInChildren<UILabel>().text == ans) UIButton.current = t.GetComponent<UIButton>();
				Battle.questionPlay.OnAnswer(); // on B's turn the host only points
				if (Battle.player1P.FBID == "fbB")
				{
					Assert.Equal(0, Battle.questionPlay.status1P.status);
					Assert.True(System.Threading.SpinWait.SpinUntil(() => seen.Count(s => s.StartsWith("RPC_Finger")) == byB + 1, 5000));
					b.Send("{'op':'rpc','view':" + questionView + ",'method':'RPC_Answer','to':'others','args':[['i'," + UIButton.current.name + "],['f',1.5]]}");
					Wait(() => { System.Threading.Thread.Sleep(5); return Battle.questionPlay.status1P.status != 0; }); // frames wait for the relay, not the clock
					if (byB++ == 0) // B leaves the game a moment: the host shows it waits for B until B is back
					{
						b.Send("{'op':'rpc','view':" + battleView + ",'method':'RpcIdle','to':'others','args':[['i'," + actor + "],['b',false]]}");
						Wait(() => Battle.waitPlayer.gameObject.activeSelf && Battle.lbWaitPlayer.text.Contains("B"));
						b.Send("{'op':'rpc','view':" + battleView + ",'method':'RpcIdle','to':'others','args':[['i'," + actor + "],['b',true]]}");
						Wait(() => !Battle.waitPlayer.gameObject.activeSelf);
					}
				}
				else byA++;
				Assert.True(byA + byB < 40);
			}
			Assert.True(Battle._gameEnd, GameRun.Tail());
			Assert.True(byA > 0 && byB > 0);
			Assert.Contains("finger", GameRun.log); // the host, B's teammate, saw its own finger too
			Assert.Contains(seen, s => s.StartsWith("RPC_Answer"));
			Assert.Contains(seen, s => s.StartsWith("SyncSeed_StoC"));
			Wait(() => seen.Contains("ChangeMode_StoC[[\"s\",\"End\"]]")); // B is told the battle ended
			Battle.OnTweenEnd();
			Wait(() => UIExpeditionBattleInfoController.instance.visible);
			Assert.True(UIExpeditionBattleInfoController.instance.transform.FindChild("_goWin").gameObject.activeSelf);
		}
		finally
		{
			PhotonNetwork.Disconnect(); // the next test's game connects anew
			Engine.Frame();
		}
	}
}
