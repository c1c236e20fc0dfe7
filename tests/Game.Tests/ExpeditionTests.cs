// The expedition: menu, personal stages, team rooms over the relay, shop, weekly reset, treasure.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using TeamPlay;
using TRM = BelsaLix.Socket.Team.TeamRoomManager;
using UnityEngine;
using Xunit;
using static GameRun;

public class ExpeditionTests
{
	static ServerAccount Account()
	{
		return GameRun.server.api.accounts[Character.ins.uid];
	}

	internal static void Wait(Func<bool> cond)
	{
		// Tail adds the recent log to the failure message.
		Assert.True(GameRun.Until(cond), GameRun.Tail());
	}

	internal static UIExpeditionController Exp { get { return UIExpeditionController.instance; } }

	// A guest who has done the tutorials starts again, then opens the expedition.
	internal static void ToExpedition(Action<ServerAccount> state = null)
	{
		// The setup runs on the server account before the start; teach set to all 32 bits marks
		// every tutorial done.
		GameRun.SignIn(setup: a =>
		{
			a.teach = 0xFFFFFFFFL;
			if (state != null) state(a);
		});
		Wire();
		Press("btnExpedition", UIMainController.instance.OnBtnClick);
		Wait(() => Exp.visible);
	}

	// As the prefabs set them: panels hidden, shown and hidden by their animations, the screen told when one has opened.
	static void Wire()
	{
		foreach (MonoBehaviour panel in Exp.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.GetType().Namespace == "TeamPlay"))
		{
			// Only panels with an _openPA field are wired; the others are skipped.
			if (Field(panel, "_openPA") == null) continue;
			panel.gameObject.SetActive(false);
			UIPlayAnimation open = Field<UIPlayAnimation>(panel, "_openPA"), close = Field<UIPlayAnimation>(panel, "_closePA");
			// One Animation serves as the target for both: opening enables the panel and then
			// plays, closing disables it after playing forward, and a finished opening calls
			// OpenTweenEnd on the expedition screen.
			open.target = close.target = panel.gameObject.AddComponent<Animation>();
			open.ifDisabledOnPlay = AnimationOrTween.EnableCondition.EnableThenPlay;
			close.disableWhenFinished = AnimationOrTween.DisableCondition.DisableAfterForward;
			open.onFinished.Add(new EventDelegate(Exp, "OpenTweenEnd"));
		}
	}

	internal static void PlayEnd(string name)
	{
		// A finished animation is faked by making UIPlayAnimation.current an object named as the
		// button; OnPlayEnd then acts on that name, and five engine steps follow.
		UIPlayAnimation.current = new GameObject(name).AddComponent<UIPlayAnimation>();
		Exp.OnPlayEnd();
		Engine.RunUntil(() => false, 5);
	}

	// A stage slot in the stage list's grid, as the list prefab holds.
	internal static StageSlot AddStageSlot()
	{
		GameObject go = new GameObject("slot");
		go.transform.parent = Exp.stage.transform.FindChild("_dataGrid");
		StageSlot slot = go.AddComponent<StageSlot>();
		go.AddComponent<UIButton>();
		// The slot's private _main is pointed at the stage list through reflection, and the list
		// renames the slot with the stage id it shows.
		Field(slot, "_main").SetValue(slot, Exp.stage);
		return slot;
	}

	// Team stages cost what the running activity does not make free.
	internal static void PayIfAsked()
	{
		if (UIPayItemDialogController.instance.visible) OK(UIPayItemDialogController.instance);
	}

	// The stage's price asked and paid.
	internal static void Pay()
	{
		Assert.True(UIPayItemDialogController.instance.visible, GameRun.Tail());
		OK(UIPayItemDialogController.instance);
	}

	// The game's clock at that time of day (HHMM), none of the day's activities run yet.
	static void At(int hhmm)
	{
		// HHMM becomes minutes after local midnight today, so 1230 is 12 * 60 + 30 = 750; the
		// activities are then reset to none run.
		NLServerTime.ins.SetServerTime((int)new DateTimeOffset(DateTime.Today.AddMinutes(hhmm / 100 * 60 + hhmm % 100)).ToUnixTimeSeconds());
		ActivityTimeManager.instance.ResetActivity();
	}

	[Fact]
	public void MenuStoresPushAndSendsCreateWithoutFacebookToSettings()
	{
		ToExpedition();
		Menu menu = Exp.GetComponentInChildren<Menu>(true);
		// Switching togPush off stores False as the activity push setting.
		UIToggle.current = new GameObject("togPush").AddComponent<UIToggle>();
		menu.OnToggleValueChange();
		Assert.Equal("False", PlayerPrefManager.instance.GetPushInfo()["activity"].ToString());

		PlayEnd("btnCreate");
		Wait(() => UIDialogController.instance.visible);
		// Confirming the dialog opens the settings screen while the expedition stays visible
		// behind it.
		OK();
		Wait(() => UISettingController.instance.visible);
		Assert.True(Exp.visible);
	}

	[Fact]
	public void PersonalStageTakesStaminaAndCoinAndLoadsTheBattle()
	{
		ToExpedition();
		StageSlot slot = AddStageSlot();
		PlayEnd("btnSelf");
		// The personal list shows stage 10001 first; paying and starting it enters the battle,
		// records stage 10001 on the server, and takes 50 coin and 1 stamina from the character.
		Assert.Equal("10001", slot.name);
		int coin = (int)Character.ins.coin, hp = Character.GetNpc(Character.ins.charID).stamina;
		slot.OnBtnClick(slot.gameObject);
		Pay();
		TeamPlay.Room room = Exp.GetComponentInChildren<TeamPlay.Room>(true);
		Wait(() => room.gameObject.activeSelf);

		Press("btnStartGame", room.OnBtnClick);
		Wait(() => GameRun.InScene(Scenes.ExpeditionBattle));
		Assert.Equal(10001, Account().anabasisStage);
		Assert.Equal(coin - 50, (int)Character.ins.coin);
		Assert.Equal(hp - 1, Character.GetNpc(Character.ins.charID).stamina);
	}

	[Fact]
	public void PersonalRoomTakesOnlyOwnCompanionsNotInTheTeamAndSendsShortStaminaToTheShop()
	{
		// The server account also owns role 2, so there is a companion to choose.
		ToExpedition(a => a.roles[2] = new ServerAccount.Role { roleId = 2 });
		StageSlot stageSlot = AddStageSlot();
		TeamPlay.Room room = Exp.GetComponentInChildren<TeamPlay.Room>(true);
		NpcSelect select = Exp.GetComponentInChildren<NpcSelect>(true);
		PersonalSlot[] places = new PersonalSlot[3];
		// Six selection cells go in the picker's grid; the first three also get a team place in
		// the room's personal grid.
		for (int i = 0; i < 6; i++)
		{
			GameObject cell = new GameObject(i.ToString());
			cell.transform.parent = Field<UIGrid>(select, "_dataGrid").transform;
			cell.AddComponent<UIButton>();
			cell.AddComponent<NpcSelectSlot>();
			if (i >= 3) continue;
			GameObject place = new GameObject(i.ToString());
			place.transform.parent = Field<UIGrid>(room, "_personalGrid").transform;
			places[i] = place.AddComponent<PersonalSlot>();
		}
		PlayEnd("btnSelf");
		stageSlot.OnBtnClick(stageSlot.gameObject);
		Pay();
		Wait(() => room.gameObject.activeSelf);
		GameObject add = Field<UIButton>(places[1], "_btnAdd").gameObject;
		UIEventListener.Get(add).onClick(add);
		Wait(() => select.gameObject.activeSelf);
		// A cell's button is enabled only for a companion that is owned and not already in the
		// team, so role 2 can be picked while the player's own character and the unowned role 3
		// cannot.
		Func<int, bool> choosable = id => select.transform.FindChild("_dataGrid/" + id).GetComponent<UIButton>().isEnabled;
		Assert.True(choosable(2));
		Assert.False(choosable(Character.ins.charID) || choosable(3));

		Press("2", room.OnSelectNpc);
		Wait(() => room.gameObject.activeSelf);
		Assert.Equal(2, Character.ins.expeditionInfo.teamList[1].charID);
		// With role 2's stamina drained, picking it for place 2 leaves that place empty and opens
		// a dialog whose OK leads to the shop.
		Character.DelStamina(2, Character.GetNpc(2).stamina);
		room.nowPos = 2;
		Press("2", room.OnSelectNpc);
		Assert.Null(Character.ins.expeditionInfo.teamList[2]);
		OK();
		Wait(() => UIShopController.instance.visible);
	}

	[Fact]
	public void ShopBuysCoinWithExpeditionPoints()
	{
		// Buying item 1 gives 1000 coin and leaves 10 of the 60 points, so it costs 50 points.
		ToExpedition(a => a.point = 60);
		PlayEnd("btnStore");
		int coin = (int)Character.ins.coin;
		Exp.shop.OnBuyClick("1");
		OK(UIPayItemDialogController.instance);
		Wait(() => UIRewardDialogController.instance.visible);
		Assert.Equal(coin + 1000, (int)Character.ins.coin);
		Assert.Equal(10, Character.ins.expeditionInfo.point);
	}

	[Fact]
	public void TreasureBoxGivesItsItemsOnceAndTheFreeWeeklyResetClearsTheStages()
	{
		// The server starts with stage 1 passed and treasure flag 1 set; the box of stage 10001
		// gives 200 coin and 5 gold.
		ToExpedition(a => { a.personalStage = 1; a.personalTreasure = 1; });
		StageSlot slot = AddStageSlot();
		PlayEnd("btnSelf");
		int coin = (int)Character.ins.coin, gold = (int)Character.ins.gold;
		slot.OnGetReward("10001");
		Wait(() => UIRewardDialogController.instance.visible);
		Assert.Equal(coin + 200, (int)Character.ins.coin);
		Assert.Equal(gold + 5, (int)Character.ins.gold);
		slot.OnGetReward("10001");
		// Ten steps pass with the result ignored; the coin unchanged afterwards shows the second
		// claim gave nothing.
		GameRun.Until(() => false, 10);
		Assert.Equal(coin + 200, (int)Character.ins.coin);

		// Confirming the reset clears the personal stage, counts one reset on the server and
		// clears its treasure flags.
		Press("btnReset", Exp.stage.OnBtnClick);
		OK();
		Wait(() => Character.ins.expeditionInfo.personalStage == 0);
		Assert.Equal(1, Account().resetTimes);
		Assert.Equal(0, Account().personalTreasure);
	}

	[Fact]
	public void TutorialElevensPassedStageAndBoxAreOnTheServerAtTheNextStart()
	{
		GameRun.SignIn(setup: a => a.teach = 0x3FF); // tutorials 1-10 done: the start loads tutorial 11
		Assert.True(TutorialManager.instance.isActive && GameObject.Find("Tutorial11") != null);
		Press("btnExpedition", UIMainController.instance.OnBtnClick);
		int coin = (int)Character.ins.coin;
		AddStageSlot().OnGetReward("10001"); // the tutorial's tap on the box, before its blank frames end it
		Assert.Equal(coin + 200, (int)Character.ins.coin);
		// The wait holds until the tutorial has ended and the server has bit 0x400 set in teach.
		Wait(() => !TutorialManager.instance.isActive && (Account().teach & 0x400) != 0);
		// Coin, gold, the personal stage, treasure bits 0 and 1 and tutorial flag 10 are compared
		// across the restart.
		Func<string> shown = () => Character.ins.coin + " " + Character.ins.gold + " " + Character.ins.expeditionInfo.personalStage
			+ " " + Character.ins.expeditionInfo.personalTreasure.GetFlagValue(0, 2) + " " + Character.ins.tutorialFlag.GetFlag(10);
		string state = shown();
		GameRun.Restart();
		Wait(() => GameBase.login && UIMainInfoController.instance.visible);
		Assert.Equal(state, shown());
	}

	internal static void SignInFacebook()
	{
		// A unique user id is read from the environment when FB.Login runs, and it is cleared
		// afterwards so later logins do not reuse it.
		Environment.SetEnvironmentVariable("FB_USER_ID", "fbA" + Guid.NewGuid().ToString("N").Substring(0, 6));
		FB.Login();
		Environment.SetEnvironmentVariable("FB_USER_ID", null);
		Wait(() => FB.IsLoggedIn);
	}

	// The host creates a room on the first team stage; the room screen's grid holds three team places.
	internal static TeamPlay.Room CreateTeamRoom()
	{
		StageSlot slot = AddStageSlot();
		TeamPlay.Room room = Exp.GetComponentInChildren<TeamPlay.Room>(true);
		// The three team places go in the room's team grid before the room opens.
		for (int i = 0; i < 3; i++)
		{
			GameObject go = new GameObject(i.ToString());
			go.transform.parent = Field<UIGrid>(room, "_teamGrid").transform;
			go.AddComponent<TeamSlot>();
		}
		PlayEnd("btnCreate");
		// After btnCreate, the list shows the first team stage, 20001.
		Wait(() => slot.name == "20001" && Exp.stage.gameObject.activeInHierarchy);
		slot.OnBtnClick(slot.gameObject);
		PayIfAsked();
		// The wait holds until the client is in a Photon room and the room panel is showing.
		Wait(() => PhotonNetwork.inRoom && room.gameObject.activeInHierarchy);
		return room;
	}

	[Fact]
	public void TeamRoomFillsGetsReadyAndStartsTogether()
	{
		ToExpedition(a => a.roles[2] = new ServerAccount.Role { roleId = 2 });
		SignInFacebook();
		TeamPlay.Room room = CreateTeamRoom();
		// Companion 2 is placed at place 1.
		room.nowPos = 1;
		Press("2", room.OnSelectNpc);

		// The relay client acts as a second player, B.
		using (RelayClient b = new RelayClient())
		{
			int actor = 0;
			Action join = () =>
			{
				b.JoinTeam(PhotonNetwork.room.name);
				actor = (int)b.Read("joined")["actor"];
				b.Send("{'op':'rpc','view':1,'method':'RpcJoinTeam','to':'master','args':[['s','fbB'],['s','B'],['i',3],['i',1],['i',1],['i',0]]}");
				Wait(() => Character.ins.GetOtherPlayersCount() == 1);
				while (!b.Read("rpc").ToJsonString().Contains("fbB")) { }
			};
			join();
			// B shows up at place 2; removing it sends B a left message flagged as kicked, and the
			// host is alone again.
			TeamSlot slotB = room.GetComponentsInChildren<TeamSlot>()[2];
			Wait(() => Field<UILabel>(slotB, "_lbPlayerName").text == "B");
			UIButton kick = Field<UIButton>(slotB, "_btnRemove");
			UIEventListener.Get(kick.gameObject).onClick(kick.gameObject);
			Assert.True((bool)b.Read("left")["kicked"]);
			Wait(() => PhotonNetwork.playerList.Length == 1 && Character.ins.GetOtherPlayersCount() == 0);
			// B joins again for the rest of the room's steps.
			join();
			UIInput.current = Field<UIInput>(room, "_input");
			// The comment is stored filtered, with its last two characters masked, and B hears of
			// it either as a room property or as an RPC.
			UIInput.current.value = "你是笨蛋";
			room.OnCommentSubmit();
			Assert.Equal("你是**", PhotonNetwork.room.customProperties["customComment"]);
			Assert.Contains("RpcSyncRoomComment", b.Read("roomprops").ToJsonString() + b.Read("rpc")["method"]);
			// Switching togPublic makes the room private and sends RpcChangeRoomType to B.
			UIToggle.current = new GameObject("togPublic").AddComponent<UIToggle>();
			UIToggle.current.gameObject.AddComponent<UIButton>();
			room.OnValueChange();
			Assert.False((bool)PhotonNetwork.room.customProperties["public"]);
			Assert.Equal("RpcChangeRoomType", (string)b.Read("rpc")["method"]);

			// B sets its player property keyed by integer 12 to true, after which every player
			// counts as ready.
			b.Send("{'op':'setplayer','actor':" + actor + ",'props':{'[\\'i\\',12]':['b',true]}}");
			Wait(TRM.instance.CheckAllReady);
			// Starting moves the host into the battle and sends RpcPrepareToStart to B.
			Press("btnStartGame", room.OnBtnClick);
			Wait(() => GameRun.InScene(Scenes.ExpeditionBattle));
			Assert.Equal("RpcPrepareToStart", (string)b.Read("rpc")["method"]);
		}
	}

	[Fact]
	public void RoomHostInvitesAFacebookFriendByPush()
	{
		ToExpedition();
		SignInFacebook();
		// The friend B exists on the server with connectId fbB.
		GameRun.server.api.accounts["uidB"] = new ServerAccount { uid = "uidB", connectId = "fbB", name = "B", lv = 5, nowRole = 2 };
		System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
		// The installation devB is registered for fbB, so pushes aimed at fbB can be polled below.
		http.PostAsync(GameRun.server.baseUrl + "/parse/installation", new System.Net.Http.StringContent("{\"installationId\":\"devB\",\"fbid\":\"fbB\"}")).Wait();
		// The friend list the login reads holds fbB, named B; it is cleared in finally.
		Environment.SetEnvironmentVariable("FB_FRIENDS", "fbB:B");
		try
		{
			TeamPlay.Room room = CreateTeamRoom();
			FriendSelect select = Exp.GetComponentInChildren<FriendSelect>(true);
			// The friend row gets the children the slot uses: an lbName label holding a child t
			// with a texture and a play tween; the slot's room is set through reflection.
			GameObject row = new GameObject("0");
			row.transform.parent = Field<UIGrid>(select, "_dataGridFriend").transform;
			row.AddComponent<UIButton>();
			GameObject picture = new GameObject("t", typeof(UITexture), typeof(UIPlayTween));
			picture.transform.parent = new GameObject("lbName", typeof(UILabel)).transform;
			picture.transform.parent.parent = row.transform;
			Field(row.AddComponent<FriendSelectSlot>(), "_room").SetValue(row.GetComponent<FriendSelectSlot>(), room);
			// The add-friend button of place 1 opens the friend picker; once the list fills, the
			// row is renamed fbB and clicking it returns to the room.
			GameObject add = Field<UIButton>(room.GetComponentsInChildren<TeamSlot>()[1], "_btnAddFriend").gameObject;
			UIEventListener.Get(add).onClick(add);
			Wait(() => select.gameObject.activeSelf);
			select.OnOpenTweenEnd();
			Wait(() => row.name == "fbB");
			Assert.True(Engine.Click("fbB"));
			Wait(() => room.gameObject.activeSelf);

			string pushes = string.Empty;
			// devB's pushes are polled until one mentions roomName; its param is a JSON string
			// inside the JSON reply, so it is parsed twice.
			Wait(() => (pushes = http.GetStringAsync(GameRun.server.baseUrl + "/parse/poll?installationId=devB").Result).Contains("roomName"));
			JsonNode param = JsonNode.Parse((string)JsonNode.Parse(pushes)["pushes"][0]["param"]);
			Assert.Equal(PhotonNetwork.room.name, (string)param["roomName"]);
			Assert.Equal(20001, (int)param["stageId"]);
		}
		finally
		{
			Environment.SetEnvironmentVariable("FB_FRIENDS", null);
		}
	}

	[Fact]
	public void InvitationPushOpensTheDialogThatJoinsTheFriendsRoom()
	{
		ToExpedition();
		SignInFacebook();
		// This device's installation is registered, so the push query by fbid finds it.
		GameMain_Main.instance.ParseInstall();
		using (RelayClient b = new RelayClient())
		{
			// B hosts a public room R1 on stage 20001.
			string name = b.Create("R1", "fbB", 20001, true);
			Parse.ParsePush push = new Parse.ParsePush();
			push.Query = Parse.ParseInstallation.Query.WhereEqualTo("fbid", FB.UserId);
			// The param is a type 0 invitation carrying the room's name, the host's name and the
			// stage.
			push.Data = new Dictionary<string, object> { { "alert", "B" }, { "param", new JsonObject { ["type"] = 0, ["roomName"] = name, ["playName"] = "B", ["stageId"] = 20001 }.ToJsonString() } };
			At(1000); // no activity runs: the stage's coin and stamina are asked
			push.SendAsync().Wait();
			Wait(() => UIDialogController.instance.visible);
			OK();
			// Cancelling the price closes both dialogs without joining.
			Assert.True(UIPayItemDialogController.instance.visible);
			UIPayItemDialogController.instance.GetComponent<DialogRoot>().OnChooseOption(DialogOption.OptionType.Cancel);
			Wait(() => !UIPayItemDialogController.instance.visible && !UIDialogController.instance.visible);
			At(1230); // activities 1 (free coin) and 2 (free stamina) run at once: the stage is free
			// StartTime uses the same HHMM form as At, so activity 2 starts at 12:00 and runs at
			// 12:30 alongside activity 1.
			ActivityTimeManager.instance.GetActivityByID(2).StartTime = 1200;
			push.SendAsync().Wait();
			Wait(() => UIDialogController.instance.visible);
			OK();
			Assert.False(UIPayItemDialogController.instance.visible);
			Wait(() => PhotonNetwork.inRoom);
			// Joining sends RpcJoinTeam to B.
			Assert.Equal("RpcJoinTeam", (string)b.Read("rpc")["method"]);

			// When B leaves, the client leaves the room and a dialog opens.
			b.Send("{'op':'leave'}");
			Wait(() => !PhotonNetwork.inRoom && UIDialogController.instance.visible);
		}
	}

	[Fact]
	public void RoomListFiltersByPublicFriendAndStage()
	{
		ToExpedition();
		SignInFacebook();
		RelayClient[] hosts = { new RelayClient(), new RelayClient(), new RelayClient() };
		try
		{
			// Three rooms: RB public on 20001, RC private on 20001 and RD public on 20002.
			hosts[0].Create("RB", "fbB", 20001, true);
			hosts[1].Create("RC", "fbC", 20001, false);
			hosts[2].Create("RD", "fbD", 20002, true);
			PlayEnd("btnJoin");
			TRM manager = TRM.instance;
			Wait(() => Exp.GetComponentInChildren<RoomList>() != null && manager.roomList.Count == 3);
			// Each room's name is JSON; the filter is set and the roomName values come back sorted
			// and joined.
			Func<RoomFilterType, string> shown = type =>
			{
				manager.filterType = type;
				return string.Join(",", manager.RetrieveRoomList().Select(r => (string)JsonNode.Parse(r.name)["roomName"]).OrderBy(n => n));
			};
			// All lists only the public rooms, and CanChallenge drops RD's stage 20002.
			Assert.Equal("RB,RD", shown(RoomFilterType.All));
			Assert.Equal("RB", shown(RoomFilterType.CanChallenge));
			// C becomes a Facebook friend, as the expedition screen reads the friends.
			Environment.SetEnvironmentVariable("FB_FRIENDS", "fbC:Cy");
			FBManager.instance.CallGetFBList();
			Wait(() => FBManager.instance.friendList.Count == 1);
			// With C a friend, the target stage lists RB and RC; the friend filter lists only RC.
			Assert.Equal("RB,RC", shown(RoomFilterType.TargetStage));
			Assert.Equal("RC", shown(RoomFilterType.Friend));
			Character.ins.expeditionInfo.teamStage = 1;
			// At team stage 1, the target stage is 20002, which only RD has.
			Assert.Equal("RD", shown(RoomFilterType.TargetStage));
		}
		finally
		{
			Environment.SetEnvironmentVariable("FB_FRIENDS", null);
			foreach (RelayClient h in hosts) h.Dispose();
		}
	}


	[Fact]
	public void TeamJoinRetriesTheConnectionJoinsAChosenOrARandomRoomAndCoolsDownTheRefresh()
	{
		ToExpedition();
		SignInFacebook();
		RelayClient[] hosts = { new RelayClient(), new RelayClient(), new RelayClient() };
		string relay = Environment.GetEnvironmentVariable("PHOTON_RELAY");
		try
		{
			hosts[0].Create("RB", "fbB", 20001, true);
			hosts[1].Create("RC", "fbC", 20001, false);
			hosts[2].Create("RD", "fbD", 20002, true);
			Connecting connecting = Exp.GetComponentInChildren<Connecting>(true);
			GameObject retry = Field<UIButton>(connecting, "_btnRetry").gameObject;
			// A listener on port 0 gets a free port and is stopped at once, so the relay address
			// points at a closed port and the first join fails into the retry button.
			TcpListener closed = new TcpListener(System.Net.IPAddress.Loopback, 0);
			closed.Start();
			Environment.SetEnvironmentVariable("PHOTON_RELAY", "127.0.0.1:" + ((System.Net.IPEndPoint)closed.LocalEndpoint).Port);
			closed.Stop();
			RoomList list = Exp.GetComponentInChildren<RoomList>(true);
			for (int i = 0; i < 3; i++)
			{
				GameObject slot = new GameObject("row");
				slot.transform.parent = Field<UIGrid>(list, "_dataGrid").transform;
				slot.AddComponent<TeamPlay.RoomSlot>();
			}
			PlayEnd("btnJoin");
			Wait(() => retry.activeSelf);
			// The real relay is restored before retrying, and the list then fills with the three
			// rooms.
			Environment.SetEnvironmentVariable("PHOTON_RELAY", relay);
			UIEventListener.Get(retry).onClick(retry);
			Wait(() => list.gameObject.activeInHierarchy && TRM.instance.roomList.Count == 3);

			UIButton reset = UIButton.current = Field<UIButton>(list, "_btnReset");
			reset.name = "btnReset";
			// A refresh disables the reset button; it stays off for 80 steps and then comes back.
			list.OnBtnClick();
			Wait(() => !reset.isEnabled);
			Assert.False(GameRun.Until(() => reset.isEnabled, 80));
			Wait(() => reset.isEnabled);

			// A room of a stage not yet reached is refused; a reachable one is paid for and joined.
			Func<string, string> row = room => TRM.instance.RetrieveRoomList().FindIndex(r => r.name.Contains(room)).ToString();
			Assert.True(Engine.Click(row("RD")));
			// A stage not yet reached is refused with string 1724.
			Assert.Contains("UIDialog: " + StrUtil.instance.Get(1724), GameRun.log);
			OK();
			// Noon's activities are not running at 10:00, so joining RB asks for its price.
			At(1000);
			Assert.True(Engine.Click(row("RB")));
			Pay();
			Wait(() => PhotonNetwork.inRoom && Exp.GetComponentInChildren<TeamPlay.Room>() != null && !Exp.tweening);
			Assert.Contains("RB", PhotonNetwork.room.name);
			// Going back leaves the room and the connection, and returns to the menu.
			Press("btnBack", Exp.GetComponentInChildren<TeamPlay.Room>().OnBtnClick);
			Wait(() => PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated && Exp.GetComponentInChildren<Menu>() != null && !Exp.tweening);

			PlayEnd("btnJoin");
			Wait(() => list.gameObject.activeInHierarchy && TRM.instance.roomList.Count == 3);
			Character.ins.expeditionInfo.teamStage = 1; // the quick join takes a room of the stage the player is at
			Press("btnRandNowJoinRoom", list.OnBtnClick);
			Wait(() => PhotonNetwork.inRoom && Exp.GetComponentInChildren<TeamPlay.Room>() != null);
			Assert.Contains("RD", PhotonNetwork.room.name);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PHOTON_RELAY", relay);
			foreach (RelayClient h in hosts) h.Dispose();
		}
	}

	[Fact]
	public void StageEntryChecksLevelProgressCoinAndStamina()
	{
		// With stage 1 passed and 120 coin, stages 10002 and 20001 are open but 10003 and 20002
		// are not, 10002's cost is affordable but 10003's is not, and stamina and level 0 also
		// block entry.
		ToExpedition(a => { a.personalStage = 1; a.coin = 120; });
		Character c = Character.ins;
		Assert.True(c.CheckJoinStage(10002) && c.CheckJoinStage(20001));
		Assert.False(c.CheckJoinStage(10003) || c.CheckJoinStage(20002));
		Assert.True(Character.CheckIntoStage_Cost(10002));
		Assert.False(Character.CheckIntoStage_Cost(10003));
		Assert.True(Character.CheckIntoStage_Stamina(10001));
		Character.DelStamina(c.charID, Character.GetNpc(c.charID).stamina);
		Assert.False(Character.CheckIntoStage_Stamina(10001));
		c.lv = 0;
		Assert.False(c.CheckJoinStage(10001));
	}

	[Fact]
	public void ActivitiesRunInTheirWindowsOnceADay()
	{
		GameRun.Boot();
		GameRun.StartToMain();
		// A fresh manager is used, so no activity has run yet.
		ActivityTimeManager m = new GameObject("activities").AddComponent<ActivityTimeManager>();
		Func<int, string> at = hhmm =>
		{
			// The clock is set to HHMM on one fixed day, and the IDs of the activities running
			// then are listed.
			NLServerTime.ins.SetServerTime((int)new DateTimeOffset(new DateTime(2026, 1, 5, hhmm / 100, hhmm % 100, 0)).ToUnixTimeSeconds());
			return string.Join(",", m.GetNowActivity().Select(x => x.ID));
		};
		// Activity 1 starts at 12:00 with preference 0 and is over by 14:00; activity 3 runs at
		// 22:30 with preference 2.
		Assert.Equal("", at(1159));
		Assert.Equal("1", at(1200));
		Assert.True(m.GetNowActivity()[0].Preferential[0]);
		Assert.Equal("", at(1400));
		Assert.Equal("3", at(2230));
		Assert.True(m.GetNowActivity()[0].Preferential[2]);
		// After ResetActivity, 13:00 falls in activity 1's window again.
		m.ResetActivity();
		Assert.Equal("1", at(1300));
	}
}
