// The team expedition battle: the game (host) and a raw relay client (teammate) play one battle in lock-step.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using TeamPlay;
using TRM = BelsaLix.Socket.Team.TeamRoomManager;
using UnityEngine;
using Xunit;
using static ExpeditionTests;
using static GameRun;

public class TeamBattleTests
{
	static UIExpeditionBattleController Battle { get { return UIExpeditionBattleController.instance; } }

	static RelayClient b;
	static int actor, questionView, battleView;
	static ConcurrentQueue<string> seen;
	static volatile bool asleep; // B's game in the background: it answers nothing
	static UIGrid options;

	static void Prop(int key, bool on) { b.Send("{'op':'setplayer','actor':" + actor + ",'props':{'[\\'i\\'," + key + "]':['b'," + (on ? "true" : "false") + "]}}"); }

	// The game hosts a team room of stage 20001, B (raw relay client) joins and gets ready, and both enter the battle.
	static void ToTeamBattle()
	{
		ToExpedition(a => a.roles[2] = new ServerAccount.Role { roleId = 2 });
		SignInFacebook();
		TeamPlay.Room room = CreateTeamRoom();
		room.nowPos = 1;
		Press("2", room.OnSelectNpc);

		b = new RelayClient();
		b.JoinTeam(PhotonNetwork.room.name);
		actor = (int)b.Read("joined")["actor"];
		b.Send("{'op':'rpc','view':1,'method':'RpcJoinTeam','to':'master','args':[['s','fbB'],['s','B'],['i',3],['i',1],['i',1],['i',0]]}");
		Wait(() => Character.ins.GetOtherPlayersCount() == 1);
		Prop(12, true);
		Wait(TRM.instance.CheckAllReady);

		// B as its game would: waits for the view ids, signals each step, answers the host's checks.
		seen = new ConcurrentQueue<string>();
		questionView = battleView = 0;
		asleep = false;
		b.Listen(m =>
		{
			string op = (string)m["op"];
			seen.Enqueue(op == "rpc" ? (string)m["method"] + m["args"].ToJsonString() : m.ToJsonString());
			if (asleep) return;
			if (op == "rpc")
			{
				string method = (string)m["method"];
				if (method == "RpcPrepareToStart") Prop(14, true);
				else if (method == "SyncView_StoC") { battleView = (int)m["args"][0][1]; questionView = (int)m["args"][1][1]; Prop(14, false); Prop(13, true); }
				else if (method == "RPC_AreYouOk") b.Send("{'op':'rpc','view':" + m["view"] + ",'method':'RPC_IamOK','to':'others','args':[]}");
			}
			else if (op == "playerprops" && (int)m["actor"] == actor && m["props"].ToJsonString().Contains("[\\u0022i\\u0022,13]\":[\"b\",false]"))
				Prop(13, true);
		});
		Press("btnStartGame", room.OnBtnClick);
		Wait(() => GameRun.InScene(Scenes.ExpeditionBattle) && UIManager.instance != null && UIManager.instance.isReady && Battle.visible && Battle.mode != null);
		options = ExpeditionBattleTests.BattleCells();
	}

	// The next question opened (false once the battle has ended), with its right option as UIButton.current.
	static bool NextQuestion()
	{
		if (!GameRun.Until(() => { System.Threading.Thread.Sleep(1); return Battle._gameEnd || (Battle.QAStart && Battle.questionPlay.status1P.status == 0); }, 3000) || Battle._gameEnd) return false;
		string ans = GamePlay.QuestionSys.instance.GetAns();
		foreach (Transform t in options.GetChildList())
			if (t.GetComponentInChildren<UILabel>().text == ans) UIButton.current = t.GetComponent<UIButton>();
		return true;
	}

	// Frames that wait for the relay, not the clock.
	static void WaitRelay(Func<bool> cond)
	{
		Wait(() => { System.Threading.Thread.Sleep(1); return cond(); });
	}

	static void Leave()
	{
		b?.Dispose();
		b = null;
		GameRun.server.api.timeShift = TimeSpan.Zero;
		PhotonNetwork.Disconnect(); // the next test's game connects anew
		Engine.Frame();
	}

	[Fact]
	public void TeamBattleLockStepBothPlayersAnswerAndReachTheResults()
	{
		try
		{
			ToTeamBattle();
			int byB = 0, byA = 0;
			while (NextQuestion())
			{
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
						WaitRelay(() => Battle.waitPlayer.gameObject.activeSelf && Battle.lbWaitPlayer.text.Contains("B"));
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
			Leave();
		}
	}

	[Fact]
	public void TeamBattleDropsAnIdleTeammateAfter20sAndGivesUpWhenTheHostIsAwayLonger()
	{
		try
		{
			ToTeamBattle();
			Assert.True(NextQuestion());
			Battle.questionPlay.OnAnswer();
			Wait(() => !Battle.QAStart && !Battle.waitPlayer.gameObject.activeSelf); // between questions, its wait panel closed
			// B's game goes to the background and stays away: the host waits for it, then marks it quit.
			asleep = true;
			b.Send("{'op':'rpc','view':" + battleView + ",'method':'RpcIdle','to':'others','args':[['i'," + actor + "],['b',false]]}");
			WaitRelay(() => Battle.waitPlayer.gameObject.activeSelf && Battle.lbWaitPlayer.text.Contains("B"));
			WaitRelay(() => seen.Any(s => s.Contains("\"actor\":" + actor + ",") && s.Contains("[\\u0022i\\u0022,15]\":[\"b\",true]")));
			Wait(() => !Battle.waitPlayer.gameObject.activeSelf);
			Assert.False(Battle._gameEnd, GameRun.Tail());

			// The host's own game leaves: B is told; back after more than 20 s by the server's clock, the host gives up.
			Engine.ApplicationFocus(false);
			Assert.True(System.Threading.SpinWait.SpinUntil(() => seen.Contains("RpcIdle[[\"i\"," + PhotonNetwork.player.ID + "],[\"b\",false]]"), 5000));
			GameRun.server.api.timeShift = TimeSpan.FromTicks(Battle.leaveTimeTick - DateTime.Now.Ticks) + TimeSpan.FromSeconds(30);
			Engine.ApplicationFocus(true);
			WaitRelay(() => Battle._gameEnd);
			Battle.OnTweenEnd();
			Wait(() => UIExpeditionBattleInfoController.instance.visible);
			Assert.True(UIExpeditionBattleInfoController.instance.transform.FindChild("_goLose").gameObject.activeSelf);
		}
		finally
		{
			Leave();
		}
	}

	[Fact]
	public void TeamBattleShowsTheTeammatesFingerGoesOnWithoutItAndIsLostWhenTheHostDisconnects()
	{
		try
		{
			ToTeamBattle();
			GameObject[] fingers = (GameObject[])typeof(Expedition.Battle.QuestionPlay).GetField("_fingers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Battle.questionPlay);
			foreach (GameObject f in fingers)
				NGUITools.AddChild(f, Resources.Load<GameObject>("cell")); // the hand sprite, as the prefab holds
			Assert.True(NextQuestion());
			Assert.NotEqual("fbB", Battle.player1P.FBID);
			// B, the answering host's teammate, points at an option: the host shows B's hand there.
			b.Send("{'op':'rpc','view':" + questionView + ",'method':'RPC_Finger','to':'others','args':[['i'," + actor + "],['i'," + UIButton.current.name + "]]}");
			UISprite hand = fingers[1].transform.GetChild(0).GetComponent<UISprite>();
			WaitRelay(() => hand.spriteName == string.Format("Hand{0:00}", actor));
			Assert.Equal(UIButton.current.transform.position.y, fingers[1].transform.position.y);
			Battle.questionPlay.OnAnswer();

			// B's connection drops: the host is told B left and answers B's turns itself.
			b.Dispose();
			WaitRelay(() => GameRun.log.Contains("UIDialog: B" + StrUtil.instance.Get(1959)));
			while (NextQuestion() && Battle.player1P.FBID != "fbB")
				Battle.questionPlay.OnAnswer();
			Assert.False(Battle._gameEnd, GameRun.Tail());
			Battle.questionPlay.OnAnswer();
			Assert.NotEqual(0, Battle.questionPlay.status1P.status);

			// The host's own connection drops: it is told the challenge failed, and the battle ends lost.
			TcpClient tcp = (TcpClient)typeof(ExitGames.Client.Photon.PhotonPeer).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PhotonNetwork.networkingPeer);
			tcp.Client.Shutdown(SocketShutdown.Both);
			WaitRelay(() => UIDialogController.instance.visible && GameRun.log.Contains("UIDialog: " + StrUtil.instance.Get(1958)));
			OK();
			Wait(() => Battle._gameEnd);
			Assert.Equal(0, Battle.player1P.nowHP);
		}
		finally
		{
			Leave();
		}
	}
}
