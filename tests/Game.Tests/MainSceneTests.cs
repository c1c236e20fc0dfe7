// The main scene's jobs: sign-in and account, login, settings and player info, sync, services.
using System;
using System.IO;
using System.Linq;
using BelsaLix;
using UnityEngine;
using Xunit;
using static GameRun;

public class MainSceneTests
{
	// Runs as a new Facebook user (the stand-in reads FB_USER_ID at sign-in).
	static void AsFacebook(Action<string> run)
	{
		// The id takes the first 8 hex digits of a GUID, so it is new for each run.
		string fbId = "fb" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Environment.SetEnvironmentVariable("FB_USER_ID", fbId);
		// The finally block clears the variable even when run throws.
		try { run(fbId); }
		finally { Environment.SetEnvironmentVariable("FB_USER_ID", null); }
	}

	static ServerAccount Account()
	{
		return GameRun.server.api.accounts[Character.ins.uid];
	}

	// A new player signed in as a guest, at the main menu.
	static void ToMenu(string data = null)
	{
		// The data path is passed on to ToSignIn.
		ToSignIn(data);
		Press("btnGuest", UIFBConnectController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => UIMainController.instance.visible && GameBase.login), GameRun.Tail());
	}

	[Fact]
	public void FirstStartSignsInThroughFacebookCreatesTheAccountAndStoresIt()
	{
		AsFacebook(fbId =>
		{
			ToSignIn();
			// The sign-in screen shows its login background.
			Assert.True(GameRun.Active("_loginBG").activeSelf);
			Press("btnFB", UIFBConnectController.instance.OnBtnClick);
			Assert.True(GameRun.Until(() => UIMainController.instance.visible && GameBase.login), GameRun.Tail());
			Assert.False(UIFBConnectController.instance.visible);
			ServerAccount a = Account();
			Assert.Equal(fbId, a.connectId);
			LitJson.JsonData info = PlayerPrefManager.instance.GetLoginInfo();
			// The stored login info holds the created account's uid and password.
			Assert.Equal(a.uid + " " + a.pwd, info["UID"] + " " + info["PWD"]);
		});

		// With inviters to choose from, no account is made yet: the invite list opens in its prefab's two rows.
		ToSignIn();
		UIInviteController invite = UIInviteController.instance;
		// The screen's private row list is filled with the grid's two prefab rows.
		var rows = Field<System.Collections.Generic.List<Transform>>(invite, "_childList");
		Transform grid = Field<UIGrid>(invite, "_dataGrid").transform;
		rows.AddRange(new[] { grid.FindChild("0"), grid.FindChild("1") });
		FBManager.instance.picDic[""] = new Texture2D(); // the inviters' picture, already loaded
		invite.InviteList.Add(new UIInviteController.InviteInfo { uid = "1", name = "A" });
		// The createAccount count before the press lets the check below prove no account was made.
		int created = GameRun.Requests("createAccount");
		Press("btnGuest", UIFBConnectController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => invite.visible), GameRun.Tail());
		Assert.False(UIFBConnectController.instance.visible);
		Assert.Equal(created, GameRun.Requests("createAccount"));
		// With one inviter, the second row is hidden.
		Assert.False(rows[1].gameObject.activeSelf);
		// Opened again with a second inviter, the row the first open hid shows it.
		invite.Close();
		invite.InviteList.Add(new UIInviteController.InviteInfo { uid = "2", name = "B" });
		invite.OpenTween();
		// The second row shows again and is renamed to the second inviter's uid.
		Assert.True(rows[1].gameObject.activeSelf && rows[1].name == "2");
	}

	[Fact]
	public void FacebookSignInIsKeptAtTheNextStart()
	{
		// The variable is cleared in the callback given to SignIn, so the check after it relies on
		// what the game kept.
		AsFacebook(fbId => GameRun.SignIn("btnFB", a => Environment.SetEnvironmentVariable("FB_USER_ID", null)));
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		// The friends screen opens without the dialog that a player without Facebook gets.
		Assert.True(UIFriendController.instance.visible && !UIDialogController.instance.visible, GameRun.Tail());
	}

	[Fact]
	public void NextStartLogsInWithTheStoredAccountAndAWrongPasswordStaysOut()
	{
		// A new temporary folder holds the stored account for this run only.
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		ToMenu(data);
		ServerAccount a = Account();
		// The server values are changed so the next start must load them.
		a.coin = 1234;
		a.gold = 56;

		// Booting again with the same data path starts the game with the stored login.
		GameRun.Boot(dataPath: data);
		GameRun.StartToMain();
		Assert.True(GameRun.Until(() => UIMainInfoController.instance.visible && GameBase.login), GameRun.Tail());
		Assert.Equal(a.uid, Character.ins.uid);
		string[] labels = { "_lbName", "_lbLv", "_lbCoin", "_lbGold", "_lbStamina" };
		// The labels show name, level 1, 1234 coins, 56 gold and stamina 10.
		Assert.Equal(a.name + " 1 1234 56 10", string.Join(" ", labels.Select(n => UIMainInfoController.instance.transform.FindChild(n).GetComponent<UILabel>().text)));

		// A wrong password is stored for the same uid.
		PlayerPrefManager.instance.SetLoginInfo(a.uid, "wrong", "0");
		int logins = GameRun.Requests("login");
		GameRun.Boot(dataPath: data);
		GameRun.StartToMain();
		Assert.True(GameRun.Until(() => GameRun.Requests("login") > logins), GameRun.Tail());
		// 100 more frames let the login reply be handled.
		Engine.RunUntil(() => false, 100);
		lock (GameRun.server.log)
			Assert.Contains("\"res\":\"3\"", GameRun.server.log.Last(e => e.cmd == "login").reply);
		Assert.False(GameBase.login);
		Assert.False(UIMainController.instance.visible);
	}

	[Fact]
	public void SettingsBindFacebookAndPlayerInfoResetsSentencesAndSchool()
	{
		AsFacebook(fbId =>
		{
			ToMenu();
			string first = Character.ins.uid;
			UISettingController.instance.OpenTween();
			Press("btnBinding", UISettingController.instance.OnBtnClick);
			// Binding writes the Facebook id into the stored login info.
			Assert.True(GameRun.Until(() => PlayerPrefManager.instance.GetLoginInfo()["connectID"].ToString() == fbId), GameRun.Tail());
			Assert.Equal(fbId, Account().connectId);

			// A second guest binding the same Facebook id is offered to switch to the first account.
			ToMenu();
			UISettingController.instance.OpenTween();
			Press("btnBinding", UISettingController.instance.OnBtnClick);
			Assert.True(GameRun.Until(() => UIDialogController.instance.visible), GameRun.Tail());
			OK();
			Assert.True(GameRun.Until(() => Character.ins.uid == first), GameRun.Tail());
		});

		Character.ins.totalRound = 4;
		Character.ins.winRound = 3;
		UIPlayerInfoController.instance.OpenTween();
		UILabel rate = UIPlayerInfoController.instance.transform.FindChild("_lbWinRate").GetComponent<UILabel>();
		// 3 wins in 4 rounds show as 75%.
		Assert.Equal("75%", rate.text);
		uint gold = Character.ins.gold;
		Press("btnReset", UIPlayerInfoController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => rate.text == "0%"), GameRun.Tail());
		// The reset costs 20 gold and clears the server's stage total.
		Assert.Equal(gold - 20, Character.ins.gold);
		Assert.Equal(0, Account().stageTotal);

		Character.ins.sentences[0] = "Go!";
		Press("btnSentence", UIPlayerInfoController.instance.OnBtnClick);
		// The log entry dialogUPdate marks the sentence upload.
		Assert.True(GameRun.Until(() => GameRun.log.Contains("dialogUPdate")), GameRun.Tail());
		Assert.Equal("Go!", Account().sentences[0]);

		Press("btnSchool", UIPlayerInfoController.instance.OnBtnClick);
		Assert.True(UISchoolController.instance.visible);
		Press("3", UISchoolController.instance.OnSchoolClick);
		Press("btnOK", UISchoolController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => Character.ins.schoolID == 3 && UIPlayerInfoController.instance.visible), GameRun.Tail());
		Assert.Equal(3, Account().schoolId);
	}

	[Fact]
	public void NewDayFocusAndSyncCallsReachTheServerAndUpdateTheCharacter()
	{
		ToMenu();
		ServerAccount a = Account();
		long day = Character.ins.GetLastUpdateDataTick();
		// The server runs one day ahead.
		GameRun.server.api.timeShift = TimeSpan.FromDays(1);
		try
		{
			// Losing and then regaining focus makes the game fetch the server time again, which is
			// now a day later.
			Engine.ApplicationFocus(false);
			Engine.ApplicationFocus(true);
			Assert.True(GameRun.Until(() => new DateTime(NLServerTime.time) > DateTime.Now.AddHours(20)), GameRun.Tail());
			// The last update tick moves to a new date. The wait allows up to 1500.
			Assert.True(GameRun.Until(() => new DateTime(Character.ins.GetLastUpdateDataTick()).Date != new DateTime(day).Date, 1500), GameRun.Tail());

			a.coin = 777;
			a.gold = 88;
			NetworkLib.instance.SendSyncData(a.uid, 6);
			Assert.True(GameRun.Until(() => Character.ins.coin == 777 && Character.ins.gold == 88), GameRun.Tail());

			a.storeRoles = new[] { a.nowRole };
			NetworkLib.instance.SendGetPay(a.uid);
			// The pay call raises coins above 777, and the tick matches the account's bankUpdate.
			Assert.True(GameRun.Until(() => Character.ins.GetLastGetPayTick() == a.bankUpdate && Character.ins.coin == a.coin && a.coin > 777), GameRun.Tail());
			Assert.Equal(a.score, Character.ins.schoolScore);
		}
		finally
		{
			GameRun.server.api.timeShift = TimeSpan.Zero;
		}

		// Replies that NetworkLib only checks: each reaches the server in turn.
		Action<string, Action> sent = (cmd, send) =>
		{
			int n = GameRun.Requests(cmd);
			send();
			Assert.True(GameRun.Until(() => GameRun.Requests(cmd) > n), cmd);
		};
		long gold = a.gold;
		sent("goldToCoin", () => NetworkLib.instance.SendGold2Coin(a.uid, 1));
		sent("buffUpgrade", () => NetworkLib.instance.SendBuffLvUp(a.uid, 1));
		sent("buffUpgradeFinish", () => NetworkLib.instance.SendBuffLvUpFinish(a.uid, true));
		// Together the three calls cost 3 gold.
		Assert.Equal(gold - 3, a.gold);
		// The six stones of companion 1 are given, so the level-up has its set.
		foreach (int stone in new[] { 100001, 100002, 100003, 100004, 100005, 100006 })
			a.items[stone] = 1;
		NetworkLib.instance.SendNpcLvUp(a.uid, a.nowRole);
		Assert.True(GameRun.Until(() => GameRun.log.Contains("npcLvUp")), GameRun.Tail());
		Assert.Equal(2, a.roles[a.nowRole].lv);
		Assert.Equal(1, a.buffs[1]);
	}

	[Fact]
	public void FacebookSignInRegistersTheParseInstallationWithTheRelay()
	{
		string fbId = null;
		AsFacebook(id =>
		{
			fbId = id;
			ToSignIn();
			Press("btnFB", UIFBConnectController.instance.OnBtnClick);
			Assert.True(GameRun.Until(() => GameBase.login), GameRun.Tail());
		});
		Assert.Equal(fbId, Parse.ParseInstallation.CurrentInstallation["fbid"]);
		// Facebook sign-in stores the id and turns push on in the installation.
		Assert.Equal(true, Parse.ParseInstallation.CurrentInstallation["push"]);

		// The relay holds the installation: a push to that Facebook id finds one device.
		Parse.ParsePush push = new Parse.ParsePush();
		push.Query = Parse.ParseInstallation.Query.WhereEqualTo("fbid", fbId);
		push.Data = new System.Collections.Generic.Dictionary<string, object>();
		// A push queried by that Facebook id reports one matching device.
		Assert.Contains("\"count\":1", ((System.Threading.Tasks.Task<string>)push.SendAsync()).Result);
		Engine.RunUntil(() => false, 40); // the game's poller takes it, leaving none for later tests
	}
}
