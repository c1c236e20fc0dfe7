// Rules of the player state and the main scene's plumbing: flags, server time, items, dialog
// callbacks and the network replies.
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class PlayerStateRulesTests
{
	[Fact]
	public void FlagFieldsKeepTheirBitsAcrossWordsAndIgnoreIndexesOutsideTheCount()
	{
		Flag f = new Flag(40);
		// Arguments run value, bit index, width. Value 2 takes bits 4 and 5, and value 3 takes
		// bits 31 and 32, crossing a word.
		f.SetFlagValue(2, 4, 2);
		f.SetFlagValue(3, 31, 2);
		// Index 40 equals the count of 40, so the write is ignored.
		f.SetFlagValue(1, 40, 1);
		Assert.Equal(2, f.GetFlagValue(4, 2));
		Assert.Equal(3, f.GetFlagValue(31, 2));
		// The neighbouring bits and index 40 stay clear.
		Assert.False(f.GetFlag(3) || f.GetFlag(6) || f.GetFlag(30) || f.GetFlag(33) || f.GetFlag(40));
		// Writing 1 over 2 clears the old bit, so 1 is read back.
		f.SetFlagValue(1, 4, 2);
		Assert.Equal(1, f.GetFlagValue(4, 2));
	}

	[Fact]
	public void ServerTimeStartsFromTheSyncAndRunsOnWithTheClock()
	{
		Engine.Reset();
		int synced = 0;
		NLServerTime.ins.onSyncTime = () => synced++;
		int server = (int)DateTimeOffset.UtcNow.AddDays(3).ToUnixTimeSeconds();
		NLServerTime.ins.SetServerTime(server);
		long at = NLServerTime.time;
		Assert.Equal(1, synced);
		// The time is the server's Unix seconds as local DateTime ticks.
		Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(server).LocalDateTime.Ticks, at);
		Engine.RunUntil(() => false, 20);
		// 20 frames of frameStep seconds are expected, within 10000 ticks, which is one
		// millisecond.
		long step = TimeSpan.FromSeconds(20 * Engine.frameStep).Ticks;
		Assert.InRange(NLServerTime.time - at, step - 10000, step + 10000);
		NLServerTime.ins.onSyncTime = null;
	}

	[Fact]
	public void ItemsAreGivenAndTakenWithinTheirLimits()
	{
		GameRun.Boot();
		GameRun.StartToMain();
		Character c = Character.ins;
		// Stamina cannot be added before companion 1 is raised and chosen.
		Assert.False(Character.CheckAddItem(GameBase.ITEM_STAMINA, 1));
		Character.NpcLevelUPClient(1);
		c.charID = 1;
		int stamina = Character.GetNpc(1).stamina;
		Character.GiveItem(GameBase.ITEM_STAMINA, 2);
		Assert.Equal(stamina + 2, Character.GetItemCount(GameBase.ITEM_STAMINA));
		// Taking one more than is held is refused.
		Assert.False(Character.CheckDelItem(GameBase.ITEM_STAMINA, stamina + 3));

		c.coin = 100;
		// Two billion coins would pass the coin limit, so the add is refused.
		Assert.False(Character.CheckAddItem(GameBase.ITEM_COIN, 2000000000));
		Assert.False(Character.CheckDelItem(GameBase.ITEM_COIN, 101));
		Character.DelItem(GameBase.ITEM_COIN, 100);
		Assert.Equal(0u, c.coin);

		// Companion 1's six stones, held once each; the sixth completes the set and raises it.
		Character.GiveItem(100001, 1);
		// A stone already held once cannot be added again.
		Assert.False(Character.CheckAddItem(100001, 1));
		for (int id = 100002; id <= 100006; id++)
			Character.GiveItem(id, 1);
		Assert.Equal(2, Character.GetNpc(1).lv);
		// The completed set raises the companion to level 2 and takes the stones.
		Assert.Equal(0, Character.GetItemCount(100001));

		// Experience past the level's need raises the level and gives the next level's reward.
		Character.GiveItem(GameBase.ITEM_EXP, 130);
		Assert.Equal(2, c.lv);
		Assert.Equal(30, c.exp);
		Assert.Equal(200u, c.coin);
	}

	[Fact]
	public void BattleLinesComeFromTheNpcTalkRowForTheOpponentUnlessTheirOwnAreWritten()
	{
		GameRun.Boot();
		GameRun.StartToMain();
		string line = null, win = null;
		string[] right = null;
		Character.GetSentences(null, 1, 2, 1, false, ref line, ref right, ref win);
		Assert.Equal("小華，你準備好了嗎？", line);
		Character.GetSentences(null, 1, 5, 0, false, ref line, ref right, ref win);
		Assert.Equal("看我的！ 答對了！ 我贏了！", line + " " + right[0] + " " + win);
		string[] own = new string[Character.SENTENCE_COUNT];
		own[0] = "Mine";
		// With the last argument true, the player's own lines are used, and right holds 2 lines.
		Character.GetSentences(own, 1, 5, 0, true, ref line, ref right, ref win);
		Assert.Equal("Mine 2 我贏了！", line + " " + right.Length + " " + win);
	}

	/// <summary>
	/// The target records how each method was called.
	/// </summary>
	class Target : MonoBehaviour
	{
		public readonly List<string> calls = new List<string>();
		void None() { calls.Add("none"); }
		void Option(DialogOption.OptionType o) { calls.Add(o.ToString()); }
		void Extra(DialogOption.OptionType o, int n, string s) { calls.Add(o + " " + n + " " + s); }
		void Rest(DialogOption.OptionType o, params object[] rest) { calls.Add(o + " " + rest.Length); }
	}

	[Fact]
	public void DialogRootCallsTheNamedMethodWithTheFormItsParametersAsk()
	{
		Engine.Reset();
		DialogRoot root = new GameObject("dialog").AddComponent<DialogRoot>();
		Target t = new GameObject("target").AddComponent<Target>();
		root.SetCallBackInfo("None", t);
		root.OnChooseOption(DialogOption.OptionType.OK);
		root.SetCallBackInfo("Option", t);
		root.OnChooseOption(DialogOption.OptionType.Cancel);
		// The outer array holds one inner array, whose items become n and s.
		root.SetCallBackInfo("Extra", t, new object[] { new object[] { 7, "x" } });
		root.OnChooseOption(DialogOption.OptionType.OK);
		root.SetCallBackInfo("Rest", t, new object[] { 1, 2, 3 });
		root.OnChooseOption(DialogOption.OptionType.OK);
		// A second choice after Rest adds nothing, so the callback is used once.
		root.OnChooseOption(DialogOption.OptionType.OK);
		Assert.Equal(new[] { "none", "Cancel", "OK 7 x", "OK 3" }, t.calls);
	}

	[Fact]
	public void NetworkRepliesReachTheRegisteredCallbackAndAFailedRequestNone()
	{
		GameRun.Boot();
		GameRun.StartToMain();
		NetworkManager nm = NetworkManager.instance;
		List<string> got = new List<string>();
		nm.RegisterCallBack(PackageEnum.syncTime, r => got.Add("first"));
		nm.RegisterCallBack(PackageEnum.syncTime, r => got.Add(((JsonData)r)["res"].ToString()));
		nm.Send(PackageEnum.syncTime, new JsonData());
		Assert.True(GameRun.Until(() => got.Count > 0));
		// Only the second callback answers, so registering again replaces the first.
		Assert.Equal(new[] { "1" }, got);

		// Nothing listens on port 9, so the send fails.
		nm.server_url = "http://127.0.0.1:9/";
		nm.Send(PackageEnum.syncTime, new Dictionary<string, object>());
		Assert.True(GameRun.Until(() => GameRun.log.Exists(l => l.Contains("syncTime failed"))));
		Engine.RunUntil(() => false, 20);
		// The failed request reaches no callback.
		Assert.Single(got);
	}
}
