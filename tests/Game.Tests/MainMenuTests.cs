// The main menu's jobs: navigation, news and daily reward, friends, leaderboard, ad, rules, tutorials.
using System.Linq;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
	static GameObject Press(string name, System.Action handler, System.Type part = null)
	{
		UIButton.current = new GameObject(name).AddComponent<UIButton>();
		if (part != null)
			UIButton.current.gameObject.AddComponent(part);
		handler();
		return UIButton.current.gameObject;
	}

	static void ToMenu(string fbUser = null, string fbFriends = null, System.Action beforeSignIn = null)
	{
		System.Environment.SetEnvironmentVariable("FB_USER_ID", fbUser);
		System.Environment.SetEnvironmentVariable("FB_FRIENDS", fbFriends);
		GameRun.Boot();
		GameRun.StartToMain();
		Assert.True(GameRun.Until(() => UIFBConnectController.instance.visible), "no sign-in\n" + GameRun.Tail());
		(beforeSignIn ?? WireTutorialTalk)();
		Press(fbUser == null ? "btnGuest" : "btnFB", UIFBConnectController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => UIMainController.instance.visible), "no menu\n" + GameRun.Tail());
	}

	[Fact]
	public void MenuButtonsOpenTheirScreens()
	{
		ToMenu();
		var screens = new (string, System.Func<UIFrameWork.UIController>)[] { ("btnNews", () => UINewsController.instance),
			("btnNpc", () => UIChangeNpcController.instance), ("btnWorking", () => UINpcWorkingController.instance),
			("btnSetting", () => UISettingController.instance), ("btnPlayerInfo", () => UIPlayerInfoController.instance),
			("btnShop", () => UIShopController.instance), ("btnExpedition", () => UIExpeditionController.instance),
			("btnMode", () => UIModeController.instance) };
		foreach (var (btn, screen) in screens)
		{
			UIMainController.instance.OpenTween();
			Press(btn, UIMainController.instance.OnBtnClick);
			Assert.True(GameRun.Until(() => screen().visible, 20), btn + "\n" + GameRun.Tail());
			Assert.Equal(btn != "btnExpedition" && btn != "btnMode", UIMainController.instance.visible);
			screen().Close();
		}
	}

	[Fact]
	public void NewsClaimsDailyAndAnnouncementRewardsAndOpensFanPage()
	{
		ToMenu();
		Press("btnNews", UIMainController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => UINewsController.instance.visible && Character.ins.loginDay > 0), GameRun.Tail());
		uint coin = Character.ins.coin, gold = Character.ins.gold;
		UINewsController.instance.OnDailyRewardClick();
		Assert.True(GameRun.Until(() => Character.ins.loginReward && Character.ins.coin == coin + 100), GameRun.Tail());

		UIPlayAnimation.current = Press("1", UINewsController.instance.OnNewsClick, typeof(NewsSlot)).AddComponent<UIPlayAnimation>();
		UINewsController.instance.OnRewardClick();
		Assert.True(GameRun.Until(() => Character.ins.gold == gold + 10), GameRun.Tail());
		Assert.Equal(1, GameRun.Requests("announcementReward"));

		Press("btnFans", UINewsController.instance.OnBtnClick);
		Assert.Contains("OpenURL " + GameBase.fansUrl, GameRun.log);
	}

	// The scene's wiring of TutorialManager.npcTalkAsset (not in the scene table): the talk text from a bundle.
	static void WireTutorialTalk()
	{
		string zip = System.IO.Path.Combine(Application.persistentDataPath, "talk.ab");
		using (var z = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
		using (var w = new System.IO.StreamWriter(z.CreateEntry("talk").Open()))
			w.Write("{" + string.Join(",", Enumerable.Range(1, 11).Select(i => "\"Tutorial" + i.ToString("D2") + "\":[\"hi\",\"[Stop]\"]")) + "}");
		WWW www = new WWW("file://" + zip);
		Assert.True(GameRun.Until(() => www.isDone));
		TutorialManager.instance.npcTalkAsset = www.assetBundle.LoadAsset<TextAsset>("talk");
	}

	static ServerAccount Account()
	{
		lock (GameRun.server.api.accounts)
			return GameRun.server.api.accounts[Character.ins.uid];
	}

	static void FriendTab(string btn)
	{
		Press(btn, UIFriendController.instance.OnBtnClick);
		UIFriendController.instance.OnTweenEnd();
	}

	[Fact]
	public void FriendsWhoPlayInviteGiftsAndFacebookInvitesNamesKept()
	{
		string amy = "fb-amy-" + System.Guid.NewGuid().ToString("N");
		ToMenu(amy);
		Account().lv = 5;
		ToMenu("fb-me-" + System.Guid.NewGuid().ToString("N"), amy + ":Amy Lee,fb-bob:Bob Ray");
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		UIFriendController.instance.OnOpenTweenEnd();
		Assert.True(GameRun.Until(() => Character.ins.friendList.Count > 0), GameRun.Tail());
		Assert.Equal(new[] { amy }, Character.ins.friendList.Keys.ToArray());
		Assert.Equal(5, Character.ins.friendList[amy].lv);

		Account().inviteTotal = Account().inviteLogin = 1;
		FriendTab("btnGift");
		Assert.True(GameRun.Until(() => Character.ins.haveGiftData), GameRun.Tail());
		uint gold = Character.ins.gold;
		GiftSlot gift = new GameObject("gift").AddComponent<GiftSlot>();
		gift.SetData(DBFManager.invietLib.Data(1) as Model.DBF.InvietLib);
		gift.OnBtnClick();
		Assert.True(GameRun.Until(() => Character.ins.gold == gold + 10 && Character.ins.inviteReward[0]), GameRun.Tail());
		FriendTab("btnClear");
		Assert.True(GameRun.Until(() => Character.ins.inviteTotal == 0 && Account().inviteReward.Count == 0));

		FriendTab("btnInvites");
		Assert.True(GameRun.Until(() => FBManager.instance.inviteList.Count == 2));
		InviteSlot slot = new GameObject("1").AddComponent<InviteSlot>();
		slot.SetData(FBManager.instance.inviteList[0]);
		slot.transform.FindChild("_tog").GetComponent<UIToggle>().value = true;
		slot.OnToggleValueChange();
		FriendTab("btnSendInvite");
		Assert.True(GameRun.Until(() => UIFriendController.instance.inviteIDList.Count == 0));
		Assert.Equal("Amy Lee", PlayerPrefManager.instance.GetInviteFriendName()[0]["name"].ToString());
		Assert.Equal("Bob Ray", FBManager.instance.inviteList.Single().name);
	}

	[Fact]
	public void FriendsWithoutFacebookLeadToSettings()
	{
		ToMenu();
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		Assert.False(UIFriendController.instance.visible);
		Assert.True(UIDialogController.instance.visible);
		UIDialogController.instance.GetComponent<DialogRoot>().OnChooseOption(DialogOption.OptionType.OK);
		Assert.True(GameRun.Until(() => UISettingController.instance.visible), GameRun.Tail());
	}

	static string Label(Component screen, string path)
	{
		return screen.transform.FindChild(path).GetComponent<UILabel>().text;
	}

	static T Row<T>(Component screen, string grid, string name) where T : Component
	{
		GameObject row = new GameObject(name);
		row.transform.parent = screen.transform.FindChild(grid);
		return row.AddComponent<T>();
	}

	[Fact]
	public void LeaderBoardShowsSchoolsCountdownRewardTiersAndSharesTheRank()
	{
		ToMenu("fb-lb-" + System.Guid.NewGuid().ToString("N"));
		UILeaderBoardController board = UILeaderBoardController.instance;
		SchoolSlot first = Row<SchoolSlot>(board, "_dataGrid", "row");
		LeaderBoardRewardSlot tier = Row<LeaderBoardRewardSlot>(board, "_gridReward", "tier");
		Account().score = 1000000;
		Press("btnLeaderBoard", UIMainController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => board.visible && Label(board, "_lbNextTime") != ""), GameRun.Tail());
		Assert.Equal("1", first.name);
		Assert.Equal("1", Label(board, "_mySchoolSlot/_lbSchoolOrder"));
		Assert.Equal((DBFManager.schoolLib.Data(Character.ins.schoolID) as Model.DBF.SchoolLib).Name, Label(board, "_mySchoolSlot/_lbSchoolName"));
		Assert.Contains(StrUtil.instance.Get(606), Label(board, "_lbNextTime"));

		Press("btnReward", board.OnBtnClick);
		Assert.Equal("100", Label(tier, "_lbGoldVal"));
		Press("btnFBShare", board.OnBtnClick);
		Assert.True(GameRun.Until(() => GameRun.log.Any(l => l.StartsWith("FBFeed posted"))), GameRun.Tail());
	}

	[Fact]
	public void RewardedAdClaimsTheRewardAndGivesTheItemOnTheClaimButton()
	{
		ToMenu();
		UIShowAdDialogController ad = UIShowAdDialogController.instance;
		Press("btnAd", UIMainController.instance.OnBtnClick);
		Assert.True(ad.visible);
		uint coin = Character.ins.coin, gold = Character.ins.gold;
		Press("btnOk", ad.OnBtnClick);
		Assert.True(GameRun.Until(() => Character.ins.adRewardCount == 1), GameRun.Tail());
		Assert.Equal(1, GameRun.Requests("adReward"));
		Assert.Equal(coin + gold, Character.ins.coin + Character.ins.gold);
		Press("btnGetItem", ad.OnBtnClick, typeof(UIPlayAnimation));
		Assert.True(Character.ins.coin == coin + 300 || Character.ins.gold == gold + 3);
	}

	[Fact]
	public void AdOffersStopAtTheDaysLimitAndANewDayStartsAgain()
	{
		ToMenu();
		UIShowAdDialogController ad = UIShowAdDialogController.instance;
		int max = (DBFManager.configLib.Data(1) as Model.DBF.ConfigLib).AdRewardMax;
		Character.ins.adRewardCount = max;
		ad.Open();
		Assert.False(ad.visible);

		Character.ins.adRewardCount = max - 1;
		PlayerPrefManager.instance.SetADRewardInfo(max - 1, 0);
		ad.Open();
		Assert.True(ad.visible);
		ad.Close();
		ad.Open();
		Assert.False(ad.visible);

		PlayerPrefs.SetString("ADRewardInfo", "{\"openTimes\":" + max + ",\"value\":0,\"date\":\"20000101\"}");
		ad.Open();
		Assert.True(ad.visible);
	}

	[Fact]
	public void RulesFaqAndTermsTabsThenCloseReturnsToSettings()
	{
		ToMenu();
		UIGameRuleController rule = UIGameRuleController.instance;
		Press("btnSetting", UIMainController.instance.OnBtnClick);
		Press("btnRule", UISettingController.instance.OnBtnClick);
		Assert.True(rule.visible && !UISettingController.instance.visible);
		GameObject row = Row<UILabel>(rule, "_dataTable", "row").gameObject;
		new GameObject("lbText").AddComponent<UILabel>().transform.parent = row.transform;
		rule.SendMessage("Awake");
		rule.OnValueChange();
		Assert.Equal((DBFManager.gameRulesLib.Data(1) as Model.DBF.GameRulesLib).Content, Label(row.transform, "lbText"));

		rule.transform.FindChild("_togRule").GetComponent<UIToggle>().value = false;
		rule.transform.FindChild("_togQue").GetComponent<UIToggle>().value = true;
		rule.OnValueChange();
		Assert.Equal((DBFManager.quesAndAnsLib.Data(1) as Model.DBF.GameRulesLib).Sign, row.GetComponent<UILabel>().text);

		rule.transform.FindChild("_togQue").GetComponent<UIToggle>().value = false;
		rule.transform.FindChild("_togLaw").GetComponent<UIToggle>().value = true;
		rule.OnValueChange();
		Kogarasi.WebView.WebViewBehavior web = rule.GetComponent<Kogarasi.WebView.WebViewBehavior>();
		Assert.True(web.visibility && web.url.Contains("/terms/"));
		Assert.True(GameRun.Until(() => GameRun.log.Contains("call onLoadFinish : " + web.url)));

		UIPlayTween.current = new GameObject("btnClose").AddComponent<UIPlayTween>();
		rule.OnTweenEnd();
		Assert.True(GameRun.Until(() => !rule.visible && UISettingController.instance.visible && web == null));
	}

	[Fact]
	public void FirstTutorialRunsItsFramesEndsAndIsRecorded()
	{
		ToMenu();
		Assert.True(TutorialManager.instance.isActive);
		Assert.NotNull(GameRun.Active("Tutorial01"));
		for (int i = 0; i < 200 && TutorialManager.instance.isActive; i++)
		{
			Engine.Tap();
			GameRun.Until(() => false, 2);
		}
		Assert.False(TutorialManager.instance.isActive, GameRun.Tail());
		Assert.Null(GameRun.Active("Tutorial01"));
		Assert.True(Character.ins.tutorialFlag.GetFlag(0));
		Assert.True(GameRun.Until(() => GameRun.Requests("updateTeach") > 0));

		WarningManager.instance.ShowMessage(Vector3.zero, "careful");
		Assert.Equal("careful", Label(WarningManager.instance.transform.GetChild(0), "WarningLabel"));
		Assert.True(GameRun.Until(() => WarningManager.instance.transform.childCount == 0, 5));
	}

	[Fact]
	public void TutorialChosenByFlagsThenByLevel()
	{
		ToMenu();
		Assert.True(GameRun.Until(() => !TutorialManager.instance.isActive), GameRun.Tail());
		foreach (int id in new[] { 5, 6, 8, 11, 0, 7 })
		{
			if (id == 7)
				Character.ins.lv = (DBFManager.configLib.Data(1) as Model.DBF.ConfigLib).InStoreCondition;
			TutorialManager.instance.CheckTutorial();
			Assert.Equal(id != 0, TutorialManager.instance.isActive);
			if (id != 0)
				Assert.True(GameRun.Active("Tutorial" + id.ToString("D2")) != null, string.Join(",", TutorialManager.instance.uiRoot.transform.Cast<Transform>().Select(t => t.name)));
			Assert.True(GameRun.Until(() => !TutorialManager.instance.isActive), GameRun.Tail());
		}
		Assert.True(TutorialManager.instance.tutorialStop);
	}

	[Fact]
	public void AnnouncementsShownOnlyWithinTheirWindowAndReadMarksKept()
	{
		ToMenu();
		UINewsController news = UINewsController.instance;
		NewsSlot[] rows = Enumerable.Range(0, 3).Select(i => Row<NewsSlot>(news, "_dataGrid", "row")).ToArray();
		NLServerTime.ins.SetServerTime((int)new System.DateTimeOffset(2020, 1, 15, 0, 0, 0, System.TimeSpan.Zero).ToUnixTimeSeconds());
		news.Open();
		Assert.True(GameRun.Until(() => Character.ins.loginDay > 0));
		Assert.Equal(new[] { "1", "3" }, rows.Where(r => r.gameObject.activeSelf).Select(r => r.name).ToArray());

		Press("1", news.OnNewsClick, typeof(NewsSlot));
		NLServerTime.ins.SetServerTime((int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		news.Open();
		Assert.Equal(new[] { "1", "2" }, rows.Where(r => r.gameObject.activeSelf).Select(r => r.name).ToArray());
		Assert.Equal(new[] { false, true }, rows.Take(2).Select(r => r.transform.FindChild("_goNew").gameObject.activeSelf).ToArray());
	}

	[Fact]
	public void LeaderBoardSharesRanksAndShowsThePercentile()
	{
		ToMenu();
		UILeaderBoardController board = UILeaderBoardController.instance;
		SchoolSlot[] rows = Enumerable.Range(0, 3).Select(i => Row<SchoolSlot>(board, "_dataGrid", "row")).ToArray();
		Character.SyncSchoolPointFromServer("{\"schools\":[{\"school_id\":\"1\",\"total\":\"800\"},{\"school_id\":\"2\",\"total\":\"900\"},{\"school_id\":\"3\",\"total\":\"900\"}]," +
			"\"scores\":[{\"score\":\"5000\",\"total\":\"37\"},{\"score\":\"500\",\"total\":\"862\"},{\"score\":\"100\",\"total\":\"101\"}],\"total_player\":1000}");
		foreach (var c in new[] { new { score = 9000L, rank = StrUtil.instance.Get(609) }, new { score = 1000L, rank = "3" }, new { score = 200L, rank = "10" } })
		{
			Character.ins.schoolScore = c.score;
			board.Open();
			Assert.Equal(c.rank, Label(board, "_lbRank"));
		}
		Assert.Equal(new[] { "1", "1", "3" }, rows.Select(r => r.name).ToArray());
		Assert.Equal((DBFManager.schoolLib.Data(1) as Model.DBF.SchoolLib).Name, Label(rows[2], "_lbSchoolName"));
	}

	[Fact]
	public void InviteGiftLockedReachedClaimedAndFirstReward()
	{
		ToMenu();
		int n = DBFManager.invietLib.Count;
		Character.ins.inviteReward = new bool[n];
		Character.ins.firstReward = new bool[n];
		GiftSlot slot = new GameObject("gift").AddComponent<GiftSlot>();
		var row = DBFManager.invietLib.Data(2) as Model.DBF.InvietLib;
		foreach (var c in new[] { new { login = 4, total = 4, claimed = false, sprite = "Friend017", locked = true },
			new { login = 4, total = 5, claimed = false, sprite = "Friend017", locked = false },
			new { login = 5, total = 5, claimed = false, sprite = "Friend014", locked = false },
			new { login = 5, total = 5, claimed = true, sprite = "Friend016", locked = false } })
		{
			Character.ins.inviteLogin = c.login;
			Character.ins.inviteTotal = c.total;
			Character.ins.inviteReward[1] = Character.ins.firstReward[1] = c.claimed;
			slot.SetData(row);
			Assert.Equal(c.sprite, slot.transform.FindChild("_uiGet").GetComponent<UISprite>().spriteName);
			Assert.Equal(c.sprite == "Friend014", slot.transform.FindChild("_btnHp").GetComponent<UIButton>().isEnabled);
			Assert.Equal(c.locked, slot.transform.FindChild("_goLock").gameObject.activeSelf);
			Assert.Equal("x" + (c.claimed ? row.Value : row.FirstReward.Value), Label(slot, "_lbHpValue"));
		}
	}
}
