// The main menu's jobs: navigation, news and daily reward, friends, leaderboard, ad, rules, tutorials.
using System.Linq;
using Model.DBF;
using UnityEngine;
using Xunit;
using static GameRun;

public class MainMenuTests
{
	/// <summary>
	/// Both variables are set, or removed when null, before GameRun.SignIn, so a value from an
	/// earlier call does not remain. With a user id the Facebook button is pressed; otherwise the
	/// guest button is. Friends are given as comma-separated id:name pairs.
	/// </summary>
	static void ToMenu(string fbUser = null, string fbFriends = null)
	{
		System.Environment.SetEnvironmentVariable("FB_USER_ID", fbUser);
		System.Environment.SetEnvironmentVariable("FB_FRIENDS", fbFriends);
		GameRun.SignIn(fbUser == null ? "btnGuest" : "btnFB");
	}

	[Fact]
	public void MenuButtonsOpenTheirScreens()
	{
		ToMenu();
		// Each pair is a main-menu button and the screen it should open.
		foreach (var (btn, id) in new[] { ("btnNpc", Enum_UI.UIChangeNpc), ("btnWorking", Enum_UI.UINpcWorking), ("btnSetting", Enum_UI.UISetting),
			("btnPlayerInfo", Enum_UI.UIPlayerInfo), ("btnShop", Enum_UI.UIShop), ("btnExpedition", Enum_UI.UIExpedition), ("btnMode", Enum_UI.UIMode) })
		{
			// The main menu is reopened on every pass, because Expedition and Mode hide it.
			UIMainController.instance.OpenTween();
			Press(btn, UIMainController.instance.OnBtnClick);
			Assert.True(GameRun.Until(() => UIManager.instance.GetUI(id).visible, 20), btn + "\n" + GameRun.Tail());
			// Only the Expedition and Mode screens hide the main menu; every other screen opens
			// over it.
			Assert.Equal(id != Enum_UI.UIExpedition && id != Enum_UI.UIMode, UIMainController.instance.visible);
			// The screen is closed so the next button starts from the main menu alone.
			UIManager.instance.GetUI(id).Close();
		}
	}

	[Fact]
	public void NewsClaimsDailyAndAnnouncementRewardsAndOpensFanPage()
	{
		ToMenu();
		Press("btnNews", UIMainController.instance.OnBtnClick);
		// The wait is until loginDay is set, so the login data is in before the daily reward is
		// claimed.
		Assert.True(GameRun.Until(() => UINewsController.instance.visible && Character.ins.loginDay > 0));
		uint coin = Character.ins.coin, gold = Character.ins.gold;
		UINewsController.instance.OnDailyRewardClick();
		// The daily reward gives 100 coins and sets loginReward once the reply arrives.
		Assert.True(GameRun.Until(() => Character.ins.loginReward && Character.ins.coin == coin + 100));

		// Press returns the object it made, named "1" with a NewsSlot, which selects announcement
		// 1. UIPlayAnimation.current is set on that object because OnRewardClick is reached
		// without a real click.
		UIPlayAnimation.current = Press("1", UINewsController.instance.OnNewsClick, typeof(NewsSlot)).AddComponent<UIPlayAnimation>();
		// Gold is 5 below uint.MaxValue, so the announcement's 10 gold would not fit. The claim
		// must show a dialog and send no announcementReward request.
		Character.ins.gold = uint.MaxValue - 5;
		UINewsController.instance.OnRewardClick();
		Assert.True(UIDialogController.instance.visible && GameRun.Requests("announcementReward") == 0);
		Character.ins.gold = gold;
		UINewsController.instance.OnRewardClick();
		// With gold restored, the claim adds 10. The single request counted means the refused
		// claim sent none.
		Assert.True(GameRun.Until(() => Character.ins.gold == gold + 10));
		Assert.Equal(1, GameRun.Requests("announcementReward"));

		Press("btnFans", UINewsController.instance.OnBtnClick);
		// The fan page is opened through the logged OpenURL call with GameBase.fansUrl.
		Assert.Contains("OpenURL " + GameBase.fansUrl, GameRun.log);

		// Opened in 2019 with one announcement, then again now with two: the row hidden before shows.
		Field<UIGrid>(UINewsController.instance, "_dataGrid").hideInactive = false; // as the wrapped list's prefab has it
		// Rows "a" and "b" are put under the grid before opening. Only the second is watched,
		// since only it depends on the announcement count.
		Row<NewsSlot>(UINewsController.instance, "_dataGrid", "a");
		NewsSlot second = Row<NewsSlot>(UINewsController.instance, "_dataGrid", "b");
		foreach (int year in new[] { 2019, System.DateTime.Now.Year })
		{
			// The screen is closed first so that pressing btnNews opens it again and rebuilds the
			// rows for the new server time.
			UINewsController.instance.Close();
			// The server clock is set to midnight UTC on a day in that year, which decides how
			// many announcements are current.
			NLServerTime.ins.SetServerTime((int)new System.DateTimeOffset(year, 6, 1, 0, 0, 0, System.TimeSpan.Zero).ToUnixTimeSeconds());
			Press("btnNews", UIMainController.instance.OnBtnClick);
			Assert.True(GameRun.Until(() => UINewsController.instance.visible && second.gameObject.activeSelf == (year != 2019)), year.ToString());
		}
	}

	static string Id(string prefix)
	{
		// A new GUID is added to the prefix, so every Facebook id is new to GameRun.server's
		// account table.
		return prefix + System.Guid.NewGuid().ToString("N");
	}

	static ServerAccount Account()
	{
		// The signed-in character's server account is read while holding the account table's lock.
		lock (GameRun.server.api.accounts)
			return GameRun.server.api.accounts[Character.ins.uid];
	}

	static void FriendTab(string btn)
	{
		// OnTweenEnd is called directly after the button so the tab's switch finishes without
		// waiting for a tween.
		Press(btn, UIFriendController.instance.OnBtnClick);
		UIFriendController.instance.OnTweenEnd();
	}

	// An invite slot's toggle set by the player.
	static void Toggle(InviteSlot slot, bool on)
	{
		// The toggle's value is set first, and then the slot's handler is called by hand to read
		// it.
		slot.transform.FindChild("_tog").GetComponent<UIToggle>().value = on;
		slot.OnToggleValueChange();
	}

	// The invite tab's slot of that invitable friend, chosen.
	static InviteSlot Choose(int friend)
	{
		// The slot is a new object outside the screen. It is enough to carry the friend's data
		// into the controller's chosen list.
		InviteSlot slot = new GameObject("1").AddComponent<InviteSlot>();
		// The index must be below inviteList.Count.
		slot.SetData(FBManager.instance.inviteList[friend]);
		Toggle(slot, true);
		return slot;
	}

	// On the friends screen's invite tab, the first of that many invitable friends is chosen and invited.
	static void InviteFirst(int invitable)
	{
		FriendTab("btnInvites");
		// The wait is until the invite list holds exactly the expected number of friends.
		Assert.True(GameRun.Until(() => FBManager.instance.inviteList.Count == invitable));
		Choose(0);
		FriendTab("btnSendInvite");
		// The wait is until inviteIDList empties, which means every chosen friend was sent.
		Assert.True(GameRun.Until(() => UIFriendController.instance.inviteIDList.Count == 0));
	}

	[Fact]
	public void FriendsWhoPlayInviteGiftsAndFacebookInvitesNamesKept()
	{
		// Amy signs in once so that she has an account, and it is given level 5.
		string amy = Id("fb-amy-");
		ToMenu(amy);
		Account().lv = 5;
		// A new player lists Amy, who has an account, and Bob, who has none, as Facebook friends.
		ToMenu(Id("fb-me-"), amy + ":Amy Lee,fb-bob:Bob Ray");
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		UIFriendController.instance.OnOpenTweenEnd();
		Assert.True(GameRun.Until(() => Character.ins.friendList.Count > 0));
		// Amy shows among the friends who play, with the level her account holds.
		Assert.Equal(5, Character.ins.friendList.Single(f => f.Key == amy).Value.lv);

		// The server account now counts one invited friend who has also logged in, which is enough
		// for the first gift row.
		Account().inviteTotal = Account().inviteLogin = 1;
		FriendTab("btnGift");
		Assert.True(GameRun.Until(() => Character.ins.haveGiftData));
		uint gold = Character.ins.gold;
		GiftSlot gift = new GameObject("gift").AddComponent<GiftSlot>();
		// The first invite row gives 10 gold and marks inviteReward[0] as claimed.
		gift.SetData(DBFManager.invietLib.Data(1) as InvietLib);
		gift.OnBtnClick();
		Assert.True(GameRun.Until(() => Character.ins.gold == gold + 10 && Character.ins.inviteReward[0]));
		FriendTab("btnClear");
		// Clearing resets the character's invite count and empties the server's claimed rewards.
		Assert.True(GameRun.Until(() => Character.ins.inviteTotal == 0 && Account().inviteReward.Count == 0));

		// Both friends can be invited here. Inviting the first stores her name and leaves only Bob
		// in the list.
		InviteFirst(2);
		Assert.Equal("Amy Lee", PlayerPrefManager.instance.GetInviteFriendName()[0]["name"].ToString());
		Assert.Equal("Bob Ray", FBManager.instance.inviteList.Single().name);
	}

	[Fact]
	public void FacebookInvitesGoInBatchesOfFiftyEachAnsweredForItsOwnFriends()
	{
		// 101 friends are given, with ids f0 to f100 and names N0 to N100.
		ToMenu(Id("fb-me-"), string.Join(",", Enumerable.Range(0, 101).Select(i => "f" + i + ":N" + i)));
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		FriendTab("btnInvites");
		Assert.True(GameRun.Until(() => FBManager.instance.inviteList.Count == 101));
		// Two chosen are let go in the order chosen; one chosen is let go when the tab opens again.
		InviteSlot first = Choose(0), second = Choose(1);
		// Unchoosing in the order chosen must leave nothing chosen.
		Toggle(first, false);
		Toggle(second, false);
		// One friend stays chosen, and reopening the tab must clear the chosen names.
		Choose(0);
		FriendTab("btnInvites");
		Assert.Empty(UIFriendController.instance.nameList);

		// 50 chosen, then all 51 left: each answer read is for the friends the game takes as its batch.
		bool paired = true;
		// Any logged line that carries a request must name the first id still waiting in
		// inviteIDList. Once one line fails, paired stays false.
		Engine.onLog += line => paired &= !line.Contains("\"request\"") || line.Contains("\"" + UIFriendController.instance.inviteIDList.FirstOrDefault() + "\"");
		// Friends 0 to 49 are chosen, making 50.
		for (int i = 0; i < 50; i++)
			Choose(i);
		FriendTab("btnSendInvite");
		Assert.True(GameRun.Until(() => UIFriendController.instance.inviteIDList.Count == 0));
		// The "all" toggle is set on and made UIToggle.current, because the controller's handler
		// reads the current toggle to choose every remaining friend.
		UIToggle all = new GameObject("all").AddComponent<UIToggle>();
		all.value = true;
		UIToggle.current = all;
		UIFriendController.instance.OnToggleValueChange();
		FriendTab("btnSendInvite");
		// The remaining 51 are sent. The wait ends only when inviteIDList is empty, and paired is
		// checked across every reply.
		Assert.True(GameRun.Until(() => UIFriendController.instance.inviteIDList.Count == 0), GameRun.Tail());
		Assert.True(paired);
		// The name store must hold all 101 invited friends.
		Assert.Equal(101, PlayerPrefManager.instance.GetInviteFriendName().Count);
	}

	[Fact]
	public void FacebookInvitationReachesTheFriendsFirstStartWhoseAccountCountsForTheInviter()
	{
		string amy = Id("fb-amy-"), bob = Id("fb-bob-");
		// Bob has no account, so he can be invited.
		ToMenu(amy, bob + ":Bob Ray");
		ServerAccount inviter = Account();
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		InviteFirst(1);

		// The next sign-in is as Bob, the friend Amy invited.
		System.Environment.SetEnvironmentVariable("FB_USER_ID", bob);
		GameRun.ToSignIn();
		Press("btnFB", UIFBConnectController.instance.OnBtnClick);
		// Bob's first Facebook start shows the inviter list before any login.
		Assert.True(GameRun.Until(() => UIInviteController.instance.visible), GameRun.Tail());
		UIInviteController.InviteInfo info = UIInviteController.instance.InviteList.Single();
		// The inviter is listed by Amy's account uid, with her Facebook id in both fbId and name.
		Assert.Equal(inviter.uid + " " + amy + " " + amy, info.uid + " " + info.fbId + " " + info.name);
		// Picking the inviter by uid finishes Bob's login. It records Amy's uid on Bob's account
		// and adds one to her inviteTotal.
		Press(info.uid, UIInviteController.instance.OnBtnClick);
		Assert.True(GameRun.Until(() => GameBase.login), GameRun.Tail());
		Assert.Equal(inviter.uid, Account().inviteUid);
		Assert.Equal(1, inviter.inviteTotal);
		// The variable is cleared so the next sign-in is not made as Bob.
		System.Environment.SetEnvironmentVariable("FB_USER_ID", null);
	}

	[Fact]
	public void FriendsWithoutFacebookLeadToSettings()
	{
		ToMenu();
		Press("btnFriend", UIMainController.instance.OnBtnClick);
		// Without Facebook the friends screen stays shut and a dialog opens instead. Its OK leads
		// to settings.
		Assert.True(!UIFriendController.instance.visible && UIDialogController.instance.visible);
		OK();
		Assert.True(GameRun.Until(() => UISettingController.instance.visible));

		// Without a sign-in both Facebook lists fail, and their listeners still hear of it.
		int told = 0;
		// Each listener adds a different amount. The wait is for one call of each to reach 11.
		FBManager.instance.onGetFriendList += () => told++;
		FBManager.instance.onGetInviteList += () => told += 10;
		FBManager.instance.CallGetFBList();
		FBManager.instance.CallGetInviteList();
		Assert.True(GameRun.Until(() => told == 11, 20), GameRun.Tail());
	}

	static string Label(Component screen, string path)
	{
		// The path may pass through children, as in "_mySchoolSlot/_lbSchoolName".
		return screen.transform.FindChild(path).GetComponent<UILabel>().text;
	}

	static T Row<T>(Component screen, string grid, string name) where T : Component
	{
		// A new object is placed under the screen's named child and given the component. The
		// screen must have that child.
		GameObject row = new GameObject(name);
		row.transform.parent = screen.transform.FindChild(grid);
		return row.AddComponent<T>();
	}

	[Fact]
	public void LeaderBoardShowsSchoolsCountdownRewardTiersAndSharesTheRank()
	{
		ToMenu(Id("fb-lb-"));
		UILeaderBoardController board = UILeaderBoardController.instance;
		// The school row and the reward tier are placed in their grids before the board opens, so
		// that opening fills them.
		SchoolSlot first = Row<SchoolSlot>(board, "_dataGrid", "row");
		LeaderBoardRewardSlot tier = Row<LeaderBoardRewardSlot>(board, "_gridReward", "tier");
		foreach (ServerAccount a in GameRun.server.api.accounts.Values)
			a.score = 0; // a week's start: every school ties at zero and ranks first
		Press("btnLeaderBoard", UIMainController.instance.OnBtnClick);
		// The first row is renamed "1", its rank, and the countdown label is filled.
		Assert.True(GameRun.Until(() => board.visible && first.name == "1" && Label(board, "_lbNextTime") != ""));
		Assert.Equal((DBFManager.schoolLib.Data(Character.ins.schoolID) as SchoolLib).Name, Label(board, "_mySchoolSlot/_lbSchoolName"));
		// The countdown text starts with string 606.
		Assert.StartsWith(StrUtil.instance.Get(606), Label(board, "_lbNextTime"));

		Press("btnReward", board.OnBtnClick);
		// The reward tab's tier shows 100 gold.
		Assert.Equal("100", Label(tier, "_lbGoldVal"));
		Press("btnFBShare", board.OnBtnClick);
		Assert.True(GameRun.Until(() => GameRun.log.Any(l => l.StartsWith("FBFeed posted"))));
	}

	[Fact]
	public void WeeksEndSettlesTheScoresAndTheNextStartShowsLastWeeksResultOnce()
	{
		// The tick is zeroed so the wait below sees this start's leaderboard update arrive.
		MessageManager.instance.lastUpdateLeaderBoardTick = 0;
		ToMenu();
		Assert.True(GameRun.Until(() => MessageManager.instance.lastUpdateLeaderBoardTick != 0)); // this start's week result is in
		ServerAccount a = Account();
		long coin = a.coin;
		a.score = 30;
		a.resetTimes = 1;
		// The server clock is moved to one minute past the week's end.
		GameRun.server.api.timeShift = GameRun.server.api.weekEnd - System.DateTime.Now + System.TimeSpan.FromMinutes(1);
		try
		{
			// The finally block resets timeShift, so later runs see normal time even if an
			// assertion fails.
			GameRun.Restart();
			Assert.True(GameRun.Until(() => UISpriteTitleDialogController.instance.visible), GameRun.Tail());
			// The result dialog shows last week's score of 30.
			Assert.Contains("30", Label(UISpriteTitleDialogController.instance, "_lbContent"));
			Assert.True(a.coin > coin);
			// Coin and gold follow the server's values. School score and expedition resets start
			// again at zero.
			Assert.Equal(a.coin + " " + a.gold + " 0 0", Character.ins.coin + " " + Character.ins.gold + " " + Character.ins.schoolScore + " " + Character.ins.expeditionInfo.resetTimes);

			// Shown once: the next start has no result to show and gives nothing again.
			coin = a.coin;
			// The tick is zeroed again so the wait knows the second start's check is done.
			MessageManager.instance.lastUpdateLeaderBoardTick = 0;
			GameRun.Restart();
			Assert.True(GameRun.Until(() => MessageManager.instance.lastUpdateLeaderBoardTick != 0), GameRun.Tail());
			Assert.False(UISpriteTitleDialogController.instance.visible);
			// Neither the server account nor the character gains coins a second time.
			Assert.Equal(coin + " " + coin, a.coin + " " + Character.ins.coin);
		}
		finally
		{
			GameRun.server.api.timeShift = System.TimeSpan.Zero;
		}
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
		// The claim raises adRewardCount to 1 without changing coin or gold yet.
		Assert.True(GameRun.Until(() => Character.ins.adRewardCount == 1));
		Assert.Equal(coin + gold, Character.ins.coin + Character.ins.gold);
		// The item button gives the reward, which is either 300 coins or 3 gold.
		Press("btnGetItem", ad.OnBtnClick, typeof(UIPlayAnimation));
		Assert.True(Character.ins.coin == coin + 300 || Character.ins.gold == gold + 3);
	}

	[Fact]
	public void AdOffersStopAtTheDaysLimitAndANewDayStartsAgain()
	{
		ToMenu();
		UIShowAdDialogController ad = UIShowAdDialogController.instance;
		// The day's limit comes from config row 1.
		int max = (DBFManager.configLib.Data(1) as ConfigLib).AdRewardMax;
		Character.ins.adRewardCount = max;
		ad.Open();
		// At the limit, Open leaves the dialog hidden.
		Assert.False(ad.visible);

		Character.ins.adRewardCount = max - 1;
		// The stored record also says one offer is left.
		PlayerPrefManager.instance.SetADRewardInfo(max - 1, 0);
		ad.Open();
		Assert.True(ad.visible);
		ad.Close();
		// The open that succeeded used the last offer, so the next open is refused.
		ad.Open();
		Assert.False(ad.visible);

		// The record is from an earlier day, so the count starts again even though openTimes
		// equals the limit.
		PlayerPrefs.SetString("ADRewardInfo", "{\"openTimes\":" + max + ",\"value\":0,\"date\":\"20000101\"}");
		ad.Open();
		Assert.True(ad.visible);
	}

	static void Tab(UIGameRuleController rule, string off, string on)
	{
		// One tab's toggle is turned off and another's on, and then the handler reads which one is
		// on.
		rule.transform.FindChild(off).GetComponent<UIToggle>().value = false;
		rule.transform.FindChild(on).GetComponent<UIToggle>().value = true;
		rule.OnValueChange();
	}

	[Fact]
	public void RulesFaqAndTermsTabsThenCloseReturnsToSettings()
	{
		ToMenu();
		UIGameRuleController rule = UIGameRuleController.instance;
		Press("btnSetting", UIMainController.instance.OnBtnClick);
		Press("btnRule", UISettingController.instance.OnBtnClick);
		Assert.True(rule.visible && !UISettingController.instance.visible);
		// A table row with an lbText child is added. Awake is sent again so the controller sets up
		// with that row in place.
		GameObject row = Row<UILabel>(rule, "_dataTable", "row").gameObject;
		new GameObject("lbText").AddComponent<UILabel>().transform.parent = row.transform;
		rule.SendMessage("Awake");
		rule.OnValueChange();
		// The rules tab writes the first game-rules row's Content into lbText.
		Assert.Equal((DBFManager.gameRulesLib.Data(1) as GameRulesLib).Content, Label(row.transform, "lbText"));

		Tab(rule, "_togRule", "_togQue");
		// The FAQ tab writes the first FAQ row's Sign into the row's own label.
		Assert.Equal((DBFManager.quesAndAnsLib.Data(1) as GameRulesLib).Sign, row.GetComponent<UILabel>().text);

		Tab(rule, "_togQue", "_togLaw");
		Kogarasi.WebView.WebViewBehavior web = rule.GetComponent<Kogarasi.WebView.WebViewBehavior>();
		// The terms tab shows the web view with a terms URL, and the wait is for its load to
		// finish.
		Assert.True(web.visibility && web.url.Contains("/terms/"));
		Assert.True(GameRun.Until(() => GameRun.log.Contains("call onLoadFinish : " + web.url)));

		// A tween object named btnClose is made current so OnTweenEnd treats it as the close
		// button.
		UIPlayTween.current = new GameObject("btnClose").AddComponent<UIPlayTween>();
		rule.OnTweenEnd();
		// Closing removes the web view component, so the Unity null test holds, and settings opens
		// again.
		Assert.True(GameRun.Until(() => !rule.visible && UISettingController.instance.visible && web == null));
	}

	[Fact]
	public void FirstTutorialRunsItsFramesEndsAndIsRecorded()
	{
		ToMenu();
		// Reaching the menu starts the first tutorial.
		Assert.True(TutorialManager.instance.isActive && GameRun.Active("Tutorial01") != null);
		Assert.True(GameRun.Until(() => !TutorialManager.instance.isActive));
		Assert.Null(GameRun.Active("Tutorial01"));
		Assert.True(Character.ins.tutorialFlag.GetFlag(0));
		// The finished tutorial sets flag 0 and reports it through updateTeach.
		Assert.True(GameRun.Until(() => GameRun.Requests("updateTeach") > 0));

		WarningManager.instance.ShowMessage(Vector3.zero, "careful");
		Assert.Equal("careful", Label(WarningManager.instance.transform.GetChild(0), "WarningLabel"));
		// The warning's child is gone within the wait's limit of 5.
		Assert.True(GameRun.Until(() => WarningManager.instance.transform.childCount == 0, 5));
	}

	[Fact]
	public void TutorialChosenByFlagsThenByLevel()
	{
		ToMenu();
		Assert.True(GameRun.Until(() => !TutorialManager.instance.isActive));
		// The tutorials are expected in this order. A 0 means none starts, until the level set for
		// 7 unlocks it.
		foreach (int id in new[] { 5, 6, 8, 11, 0, 7 })
		{
			if (id == 7)
				Character.ins.lv = (DBFManager.configLib.Data(1) as ConfigLib).InStoreCondition;
			TutorialManager.instance.CheckTutorial();
			Assert.Equal(id != 0, TutorialManager.instance.isActive);
			if (id != 0)
				Assert.NotNull(GameRun.Active("Tutorial" + id.ToString("D2")));
			Assert.True(GameRun.Until(() => !TutorialManager.instance.isActive));
		}
		// After the last tutorial, tutorialStop is set.
		Assert.True(TutorialManager.instance.tutorialStop);
	}

	[Fact]
	public void AnnouncementsShownOnlyWithinTheirWindowAndReadMarksKept()
	{
		ToMenu();
		UINewsController news = UINewsController.instance;
		// Three rows are given. Open renames and shows only those with a current announcement.
		NewsSlot[] rows = Enumerable.Range(0, 3).Select(i => Row<NewsSlot>(news, "_dataGrid", "row")).ToArray();
		NLServerTime.ins.SetServerTime((int)new System.DateTimeOffset(2020, 1, 15, 0, 0, 0, System.TimeSpan.Zero).ToUnixTimeSeconds());
		news.Open();
		Assert.True(GameRun.Until(() => Character.ins.loginDay > 0));
		// At the earlier server time, announcements 1 and 3 are within their windows.
		Assert.Equal(new[] { "1", "3" }, rows.Where(r => r.gameObject.activeSelf).Select(r => r.name).ToArray());

		// Reading announcement 1 marks it as read.
		Press("1", news.OnNewsClick, typeof(NewsSlot));
		NLServerTime.ins.SetServerTime((int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		news.Open();
		Assert.Equal(new[] { "1", "2" }, rows.Where(r => r.gameObject.activeSelf).Select(r => r.name).ToArray());
		// The read mark is kept across opens: the new badge is hidden for row 1 and shown for row
		// 2.
		Assert.Equal(new[] { false, true }, rows.Take(2).Select(r => r.transform.FindChild("_goNew").gameObject.activeSelf).ToArray());
	}

	[Fact]
	public void LeaderBoardSharesRanksAndShowsThePercentile()
	{
		ToMenu();
		UILeaderBoardController board = UILeaderBoardController.instance;
		SchoolSlot[] rows = Enumerable.Range(0, 3).Select(i => Row<SchoolSlot>(board, "_dataGrid", "row")).ToArray();
		// The schools and score brackets are pushed as the server's JSON, with single quotes
		// turned into double quotes.
		Character.SyncSchoolPointFromServer(("{'schools':[{'school_id':'1','total':'800'},{'school_id':'2','total':'900'},{'school_id':'3','total':'900'}]," +
			"'scores':[{'score':'5000','total':'37'},{'score':'500','total':'862'},{'score':'100','total':'101'}],'total_player':1000}").Replace('\'', '"'));
		// Each score is paired with the rank label it should show. The top score shows string 609
		// instead of a number.
		foreach (var (score, shown) in new[] { (9000L, StrUtil.instance.Get(609)), (1000L, "3"), (200L, "10") })
		{
			Character.ins.schoolScore = score;
			board.Open();
			Assert.Equal(shown, Label(board, "_lbRank"));
		}
		// Schools 2 and 3 tie at 900 and both rank 1. School 1 at 800 comes after two, so it ranks
		// 3.
		Assert.Equal(new[] { "1", "1", "3" }, rows.Select(r => r.name).ToArray());
		Assert.Equal((DBFManager.schoolLib.Data(1) as SchoolLib).Name, Label(rows[2], "_lbSchoolName"));
	}

	[Fact]
	public void InviteGiftLockedReachedClaimedAndFirstReward()
	{
		ToMenu();
		// The arrays are sized to the table so that index 1 is valid.
		int n = DBFManager.invietLib.Count;
		Character.ins.inviteReward = new bool[n];
		Character.ins.firstReward = new bool[n];
		GiftSlot slot = new GameObject("gift").AddComponent<GiftSlot>();
		// Table row 2 is held at index 1 of both arrays.
		var row = DBFManager.invietLib.Data(2) as InvietLib;
		// (invited who logged in, invited, claimed, claim sprite, locked)
		foreach (var (login, total, claimed, sprite, locked) in new[] { (4, 4, false, "Friend017", true),
			(4, 5, false, "Friend017", false), (5, 5, false, "Friend014", false), (5, 5, true, "Friend016", false) })
		{
			Character.ins.inviteLogin = login;
			Character.ins.inviteTotal = total;
			Character.ins.inviteReward[1] = Character.ins.firstReward[1] = claimed;
			slot.SetData(row);
			// Sprite Friend017 means not yet claimable, Friend014 claimable, and Friend016
			// claimed.
			Assert.Equal(sprite, slot.GetComponentInChildren<UISprite>().spriteName);
			// The button is enabled only in the claimable state.
			Assert.Equal(sprite == "Friend014", slot.GetComponentInChildren<UIButton>().isEnabled);
			Assert.Equal(locked, slot.transform.FindChild("_goLock").gameObject.activeSelf);
			// The label shows the first reward until claimed, and then the row's own value.
			Assert.Equal("x" + (claimed ? row.Value : row.FirstReward.Value), Label(slot, "_lbHpValue"));
		}
	}
}
