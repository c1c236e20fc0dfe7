// Companions, draws, skills, workers, the shop and the shared dialogs, run from the main menu.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class CompanionShopTests
{
	/// <summary>
	/// Creates a fresh GameObject with the given name and adds T to it. Handlers that read the
	/// sender from a static "current" field see this name as the button or toggle that fired.
	/// </summary>
	static T Named<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	static GameObject Press(string name, Action handler)
	{
		return GameRun.Press(name, handler, typeof(UIPlayAnimation));
	}

	/// <summary>
	/// Reads the text of a UILabel on the child path given by field, relative to the controller's
	/// own transform.
	/// </summary>
	static string Label(Component ui, string field)
	{
		return ui.transform.Find(field).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// The handler takes no argument, so the toggle it acts on is passed through UIToggle.current.
	/// That field is set, and given its value, before the handler is called.
	/// </summary>
	static void Toggle(string name, bool value, Action handler)
	{
		UIToggle.current = Named<UIToggle>(name);
		UIToggle.current.value = value;
		handler();
	}

	/// <summary>
	/// Receives the callback that UIPayItemDialogController.Open is told to call by name ("OnPay").
	/// It keeps the param array so the test can compare it with what was passed to Open.
	/// </summary>
	class Sink : MonoBehaviour
	{
		public object[] got;
		void OnPay(DialogOption.OptionType option, params object[] param) { got = param; }
	}

	[Fact]
	public void ChooseACompanionThenRollBackAndResetItsSkill()
	{
		// Role 1 starts with two trained skills and role 2 is owned. This gives the reset steps
		// below a list to shrink (2, then 1, then 0) and a second companion to switch to.
		GameRun.SignIn(setup: a => { a.roles[2] = new ServerAccount.Role { roleId = 2 }; a.roles[1].skill.AddRange(new[] { 1, 2 }); });
		Press("btnNpc", UIMainController.instance.OnBtnClick);
		UIChangeNpcController npcs = UIChangeNpcController.instance;
		Assert.True(GameRun.Until(() => npcs.visible));

		Press("2", npcs.OnNpcSelect);
		Assert.True(GameRun.Until(() => UIChangeNpcDialogController.instance.visible));
		OK(UIChangeNpcDialogController.instance);
		Assert.Equal(2, Character.ins.charID);
		// The client switches to companion 2 at once, but the server's nowRole is only checked by
		// waiting, since it changes when the request arrives.
		Assert.True(GameRun.Until(() => GameRun.server.api.accounts[Character.ins.uid].nowRole == 2, 200));

		// Coin is read before the reset so that the cost can be checked relative to it: the
		// btnReset path must take exactly 200 coin and drop one trained skill on both client and
		// server.
		uint coin = Character.ins.coin;
		npcs.SetResetUI(true, 1);
		Press("btnReset", npcs.OnBtnClick);
		npcs.OnTweenEnd();
		Assert.True(GameRun.Until(() => UIPayItemDialogController.instance.visible));
		OK(UIPayItemDialogController.instance);
		Assert.True(GameRun.Until(() => Character.GetNpc(1).skillUpgradeList.Count == 1), GameRun.Tail());
		Assert.Equal(coin - 200, Character.ins.coin);
		Assert.Single(GameRun.server.api.accounts[Character.ins.uid].roles[1].skill);

		// With no gold, btnZero cannot be paid: the cash-flow dialog opens instead and the skill
		// list stays at one entry.
		Character.ins.gold = 0;
		npcs.SetResetUI(true, 1);
		Press("btnZero", npcs.OnBtnClick);
		npcs.OnTweenEnd();
		Assert.True(GameRun.Until(() => UICashFlowDialogController.instance.visible));
		Assert.Single(Character.GetNpc(1).skillUpgradeList);

		// The panel cancelled after the payment is confirmed: the reply still resets the skill.
		Character.ins.gold = 100;
		npcs.SetResetUI(true, 1);
		Press("btnZero", npcs.OnBtnClick);
		npcs.OnTweenEnd();
		OK(UIPayItemDialogController.instance);
		Press("btnCancel", npcs.OnBtnClick);
		npcs.OnTweenEnd();
		Assert.True(GameRun.Until(() => Character.GetNpc(1).skillUpgradeList.Count == 0), GameRun.Tail());
	}

	[Fact]
	public void DrawACompanionThenAStoneWithTooLittleGold()
	{
		// The account starts with 120 gold. The draw below brings it to 20 on both sides, which
		// fixes the draw at 100 gold and leaves too little for a second one.
		GameRun.SignIn(setup: a => a.gold = 120);
		int sent = GameRun.Requests("lotteryRole");
		Press("btnNpc", UIMainController.instance.OnBtnClick);
		UIChangeNpcController npcs = UIChangeNpcController.instance;
		Assert.True(GameRun.Until(() => npcs.visible));

		Press("btnCharacter", npcs.OnBtnClick);
		npcs.OnTweenEnd();
		Assert.True(GameRun.Until(() => UILotteryController.instance.visible && UINpcLevelUpController.instance.visible), GameRun.Tail());
		Assert.Equal(20u, Character.ins.gold);
		Assert.Equal(20, GameRun.server.api.accounts[Character.ins.uid].gold);

		Press("btn1", npcs.OnBtnClick);
		npcs.OnTweenEnd();
		Assert.True(GameRun.Until(() => UICashFlowDialogController.instance.visible));
		// The request count rises by one only, so the second draw, which could not be paid, never
		// reached the server.
		Assert.Equal(sent + 1, GameRun.Requests("lotteryRole"));
		OK(UICashFlowDialogController.instance);
		Assert.True(GameRun.Until(() => UIShopController.instance.visible));

		// The stone dialog and the world-rank title dialog are opened together. The test checks
		// that both can be visible at once and that the stone dialog's content label shows its
		// text argument.
		UIStoneDialogController.instance.OpenTween(2, "max", 1);
		MessageManager.instance.OpenWorldRank("1", "100");
		Assert.True(GameRun.Until(() => UIStoneDialogController.instance.visible && UISpriteTitleDialogController.instance.visible));
		Assert.Equal("max", Label(UIStoneDialogController.instance, "_lbContent"));
	}

	[Fact]
	public void UpgradeASkillWithTheEnsureCost()
	{
		GameRun.SignIn();
		SnatchSlot slot = Named<SnatchSlot>("1");
		slot.SetData(DBFManager.snatchStageLib.Data(1) as Model.DBF.SnatchStageLib);
		// OnAniEnd reads which button finished its animation from UIPlayAnimation.current, so the
		// name set here picks the action that runs.
		UIPlayAnimation.current = Named<UIPlayAnimation>("btnExerciseSkill");
		slot.OnAniEnd();
		UIExerciseSkillDialogController dialog = UIExerciseSkillDialogController.instance;
		Assert.True(GameRun.Until(() => dialog.visible));
		// With the ensure toggle on, the upgrade costs gold as well as coin. The client and the
		// server account must then agree on 800 coin and 45 gold.
		dialog.transform.Find("_togEnsure").GetComponent<UIToggle>().value = true;
		UIPlayAnimation.current = Press("btnOK", dialog.OnBtnClick).GetComponent<UIPlayAnimation>();
		dialog.OnAniEnd();
		Assert.True(GameRun.Until(() => Character.GetNpc(1).skillUpgradeList.Count == 1), GameRun.Tail());
		Assert.Equal(3, Character.GetNpc(1).skillUpgradeList[0]);
		Assert.Equal(800u, Character.ins.coin);
		Assert.Equal(45u, Character.ins.gold);
		ServerAccount account = GameRun.server.api.accounts[Character.ins.uid];
		Assert.Equal("800 45", account.coin + " " + account.gold);
		Assert.Equal("Lv.1", Label(dialog, "_lbSLvUpSkillLvNew"));

		// Every upgrade trained: the button opens nothing.
		dialog.Close();
		// The four added entries make five trained upgrades in all. Pressing the button again must
		// then open neither the skill dialog nor a message dialog.
		Character.GetNpc(1).skillUpgradeList.AddRange(new[] { 3, 3, 3, 3 });
		UIPlayAnimation.current = Named<UIPlayAnimation>("btnExerciseSkill");
		slot.OnAniEnd();
		// The condition should never hold, so Until gives false once its short wait is over.
		Assert.False(GameRun.Until(() => dialog.visible || UIDialogController.instance.visible, 20));
	}

	[Fact]
	public void AssignWorkersBuyASlotAndSave()
	{
		// At level 3 there are two worker slots (see the table in
		// WorkerSlotsFollowTheLevelPlusTheBoughtOnes). Three owned companions are one more than
		// fit.
		GameRun.SignIn(setup: a => { a.lv = 3; a.roles[2] = new ServerAccount.Role { roleId = 2 }; a.roles[3] = new ServerAccount.Role { roleId = 3 }; });
		Press("btnWorking", UIMainController.instance.OnBtnClick);
		UINpcWorkingController work = UINpcWorkingController.instance;
		Assert.True(GameRun.Until(() => work.visible));
		Assert.Equal("0 / 2", Label(work, "_lbPeopleCount"));

		Toggle("1", true, work.OnToggleValueChange);
		Toggle("2", true, work.OnToggleValueChange);
		Toggle("3", true, work.OnToggleValueChange);
		// The third toggle is turned back off because both slots are taken, and the count stays 2
		// / 2.
		Assert.False(UIToggle.current.value);
		Assert.Equal("2 / 2", Label(work, "_lbPeopleCount"));

		// With every slot filled, OK buys one more slot for coin: extraCount becomes 1 and coin
		// 500. After that, the third companion fits (3 / 3).
		Press("btnOk", work.OnBtnClick);
		Assert.True(GameRun.Until(() => Character.ins.extraCount == 1), GameRun.Tail());
		Assert.Equal(500u, Character.ins.coin);
		Toggle("3", true, work.OnToggleValueChange);
		Assert.Equal("3 / 3", Label(work, "_lbPeopleCount"));
		Assert.Equal("6 % 3 %", Label(work, "_lbTotalCoinBuff") + " " + Label(work, "_lbTotalScoreBuff"));
		Press("btnBack", work.OnBtnClick);
		// Only btnBack saves the assignment: the server's storeRoles reaches three entries after
		// it is pressed.
		Assert.True(GameRun.Until(() => GameRun.server.api.accounts[Character.ins.uid].storeRoles.Length == 3, 200));
	}

	[Fact]
	public void BuyStaminaForACompanionThenARealMoneyRowThatTheStoreRefuses()
	{
		GameRun.SignIn();
		SnatchSlot slot = Named<SnatchSlot>("1");
		slot.SetData(DBFManager.snatchStageLib.Data(1) as Model.DBF.SnatchStageLib);
		UIShopController shop = UIShopController.instance;
		Transform grid = shop.transform.Find("_dataGrid");
		// Three ShopSlot rows are placed under the grid before the shop opens. The next assert
		// expects the first two to be named after entries 1 and 2 and the third to be hidden.
		for (int i = 0; i < 3; i++)
			NGUITools.AddChild(grid.gameObject, (GameObject)Resources.Load("ShopSlot"));
		Press("btnBuyHp", slot.OnBtnClick);
		Assert.True(GameRun.Until(() => shop.visible));
		Assert.Equal("1,2,False", grid.GetChild(0).name + "," + grid.GetChild(1).name + "," + grid.GetChild(2).gameObject.activeSelf);
		int stamina = Character.GetNpc(1).stamina;
		int sent = GameRun.Requests("purchaseVerify");

		Press("2", shop.OnBuyClick);
		// Buying row 2 gives companion 1 ten stamina and leaves 200 coin. A second purchase of it
		// can't be paid, and the cost sprite of the cash-flow dialog names coin as the missing
		// item.
		Assert.True(GameRun.Until(() => Character.GetNpc(1).stamina == stamina + 10 && Character.ins.coin == 200), GameRun.Tail());
		Press("2", shop.OnBuyClick);
		Assert.True(GameRun.Until(() => UICashFlowDialogController.instance.visible));
		UISprite cost = UICashFlowDialogController.instance.transform.Find("_uiItem").GetComponent<UISprite>();
		Assert.Equal((DBFManager.itemObjLib.Data(GameBase.ITEM_COIN) as Model.DBF.ItemBaseData).Act, cost.spriteName);

		Press("5", shop.OnBuyClick);
		// The condition never holds, so this is a plain wait that lets the request for row 5 reach
		// the server. Gold stays 50 because the store refuses the purchase.
		GameRun.Until(() => false, 50);
		Assert.Equal(sent + 1, GameRun.Requests("purchaseVerify"));
		Assert.Equal(50u, Character.ins.gold);
	}

	[Fact]
	public void OpenTheNextSchoolOnceAndRateTheApp()
	{
		// Three challenges played at the next school make the unlock offer appear, priced at 500
		// coin on its label.
		GameRun.SignIn(setup: a => a.stageChallenge = 3);
		UIMapUnlockController unlock = UIMapUnlockController.instance;
		unlock.OpenTween();
		Assert.True(GameRun.Until(() => unlock.visible));
		Assert.Equal("500", Label(unlock, "_lbCoin"));
		Press("btnOk", unlock.OnBtnClick);
		unlock.OnTweenEnd();
		Assert.Equal(1, Character.ins.schoolLv);
		Assert.Equal(1500u, Character.ins.coin);
		// Opening the offer again after the school is open must show nothing and leave coin at
		// 1500, so the unlock happens once.
		unlock.OpenTween();
		GameRun.Until(() => false, 20);
		Assert.False(unlock.visible);
		Assert.Equal(1500u, Character.ins.coin);

		UIScoringController.instance.OpenTween();
		Assert.True(GameRun.Until(() => UIScoringController.instance.visible));
		Press("btnScoring", UIScoringController.instance.OnBtnClick);
		Assert.Contains(GameRun.log, l => l.Contains("market://details"));
		Assert.False(UIScoringController.instance.visible);
	}

	[Fact]
	public void DrawCostsAndResults()
	{
		GameRun.SignIn();
		int sent = GameRun.Requests("lotteryRole");
		// 29 gold is one short of the 30 that a single draw costs, so the cash-flow dialog opens
		// and shows 30.
		Character.ins.gold = 29;
		UILotteryController.instance.LotteryOneTime();
		Assert.True(GameRun.Until(() => UICashFlowDialogController.instance.visible));
		Assert.Equal("30", Label(UICashFlowDialogController.instance, "_lbValue"));
		Character.ins.gold = 30;
		UILotteryController.instance.LotteryOneTime();
		// Checked straight after the call with no wait, so the client takes the 30 gold off before
		// the server answers.
		Assert.Equal(0u, Character.ins.gold);
		Assert.True(GameRun.Until(() => GameRun.Requests("lotteryRole") == sent + 1, 200));

		// A result that carries item 100007 adds one of that item and no companion 2. Item 300001
		// for companion 1, who is already owned, raises its level by one. Item 300003 for
		// companion 3, who is not owned, adds it at level 1.
		UILotteryController.instance.OnGet("3", 2, 100007, 1);
		Assert.Equal(1, Character.GetItemCount(100007));
		Assert.Null(Character.GetNpc(2));
		int lv = Character.GetNpc(1).lv;
		UILotteryController.instance.OnGet("2", 1, 300001, 1);
		Assert.Equal(lv + 1, Character.GetNpc(1).lv);
		UILotteryController.instance.OnGet("1", 3, 300003, 1);
		Assert.Equal(1, Character.GetNpc(3).lv);
	}

	[Fact]
	public void SkillUpgradeIsRefusedWhenThePayOrTheEnsureCostIsShort()
	{
		GameRun.SignIn();
		int sent = GameRun.Requests("roleSkillUpgrade");
		UIExerciseSkillDialogController dialog = UIExerciseSkillDialogController.instance;
		dialog.OpenTween(1);
		Assert.True(GameRun.Until(() => dialog.visible));
		// These are companion 1's pay and ensure costs: 200 coin and 5 gold. Each of the two
		// attempts below is one short, first 199 coin and then 4 gold with ensure on.
		Assert.Equal("200", Label(dialog, "_lbItemVal"));
		Assert.Equal("5", Label(dialog, "_lbSaveItemVal"));
		UIToggle ensure = dialog.transform.Find("_togEnsure").GetComponent<UIToggle>();
		UIPlayAnimation.current = Named<UIPlayAnimation>("btnOK");

		Character.ins.coin = 199;
		dialog.OnAniEnd();
		Character.ins.coin = 200;
		Character.ins.gold = 4;
		ensure.value = true;
		dialog.OnAniEnd();
		GameRun.Until(() => false, 20);
		// Neither attempt may send roleSkillUpgrade. A message dialog is expected instead.
		Assert.Equal(sent, GameRun.Requests("roleSkillUpgrade"));
		Assert.True(UIDialogController.instance.visible);
	}

	[Fact]
	public void WorkerSlotsFollowTheLevelPlusTheBoughtOnes()
	{
		GameRun.SignIn();
		UINpcWorkingController work = UINpcWorkingController.instance;
		// Each case is {level, bought slots, expected slots}. For example, level 1 with 2 bought
		// gives 1 + 2 = 3, while level 1, 2, 3, 7 and 10 alone give 1, 1, 2, 3 and 4.
		int[][] cases = { new[] { 1, 0, 1 }, new[] { 2, 0, 1 }, new[] { 3, 0, 2 }, new[] { 7, 0, 3 }, new[] { 10, 0, 4 }, new[] { 1, 2, 3 } };
		foreach (int[] c in cases)
		{
			Character.ins.lv = c[0];
			Character.ins.extraCount = c[1];
			work.Open();
			Assert.Equal("0 / " + c[2], Label(work, "_lbPeopleCount"));
			work.Close();
		}
	}

	[Fact]
	public void ARealMoneyRowIsGrantedOnlyAfterThePaidReceiptReachesTheServer()
	{
		GameRun.SignIn();
		UIShopController.instance.OpenTween(UIShopController.Type.Gold);
		// The store's private static _paid flag makes a purchase report as paid. It is reset in
		// finally because it is static and would otherwise carry into later tests.
		var paid = typeof(OnePF.OpenIAB).GetField("_paid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		paid.SetValue(null, true);
		try
		{
			Press("5", UIShopController.instance.OnBuyClick);
			// Gold must not change when the purchase is made: the 60 gold (50 to 110) comes only
			// after the purchaseVerify request carrying the receipt reaches the server.
			Assert.Equal(50u, Character.ins.gold);
			Assert.True(GameRun.Until(() => Character.ins.gold == 110), GameRun.Tail());
			GameServer.Entry verify = GameRun.server.log.Last(e => e.cmd == "purchaseVerify");
			Assert.Contains("STANDIN", verify.request);
		}
		finally
		{
			paid.SetValue(null, false);
		}
	}

	[Fact]
	public void PayAndRewardDialogsReadTheirArguments()
	{
		GameRun.SignIn();
		Sink sink = Named<Sink>("sink");
		UIPayItemDialogController pay = UIPayItemDialogController.instance;
		// The 7 and 3 passed here must appear in the first two item labels, with the third item
		// hidden. On OK, the sink's OnPay gets the trailing object array as its params.
		pay.Open("a", "b", 0, 7, 0, 3, "OnPay", sink, new object[] { 5 });
		Assert.Equal("7", Label(pay, "_lbPayItem0"));
		Assert.Equal("3", Label(pay, "_lbPayItem1"));
		Assert.False(pay.transform.Find("_uiPayItem2").gameObject.activeSelf);
		OK(pay);
		Assert.Equal(new object[] { 5 }, sink.got);
		GameRun.Until(() => !pay.visible);
		pay.Open("a", "b", 1, 0, 0, 0, "OnPay", sink);
		OK(pay);
		// When Open is called without the trailing array, OnPay still runs, and sink.got is
		// expected to be empty rather than null.
		Assert.Empty(sink.got);

		UIRewardDialogController reward = UIRewardDialogController.instance;
		Transform table = reward.transform.Find("_rewardTable");
		for (int i = 0; i < 3; i++)
			NGUITools.AddChild(table.gameObject, (GameObject)Resources.Load("RewardSlot"));
		// Coin and gold arrive as id and count pairs: two pairs fill two of the three rows, the
		// second showing 2, and the third row is hidden. With an odd number of arguments, as in
		// the call below, the dialog does not open.
		reward.Open(GameBase.ITEM_COIN, 100, GameBase.ITEM_GOLD, 2);
		Assert.True(reward.visible);
		Assert.Equal("2", table.GetChild(1).FindChild("Table/lbVal").GetComponent<UILabel>().text);
		Assert.False(table.GetChild(2).gameObject.activeSelf);
		reward.Open(GameBase.ITEM_COIN, 100, GameBase.ITEM_GOLD);
		Assert.False(reward.visible);
	}
}
