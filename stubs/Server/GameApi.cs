// Server stand-in: the game API at /php, one package a request ({"cmd","data"}), answered from the accounts kept in memory.
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;

public class GameApi
{
	const int COIN = 200001;
	const int GOLD = 200002;
	const int EXP = 200003;
	const int STAMINA = 200004;
	const int POINT = 200005;
	const int STONE_MAX = 1;

	const string OK = "1";
	const string BAD_REQUEST = "0";
	const string NO_ACCOUNT = "2";
	const string WRONG_PASSWORD = "3";
	const string NOT_ENOUGH = "4";
	const string NOT_ALLOWED = "5";

	private readonly object _lock = new object();
	private Dictionary<string, JsonData> _tables = new Dictionary<string, JsonData>();
	private int _nextUid = 100001;
	private Random _random = new Random(1);

	/// <summary>
	/// The accounts by uid. Tests may read and change them (lock on the dictionary).
	/// </summary>
	public readonly Dictionary<string, ServerAccount> accounts = new Dictionary<string, ServerAccount>();

	/// <summary>
	/// Added to the machine's clock, so tests can move the server's day.
	/// </summary>
	public TimeSpan timeShift = TimeSpan.Zero;

	/// <summary>
	/// When set, enterStage and enterAnabasis answer that the server is under maintenance.
	/// </summary>
	public bool maintain;

	public void LoadTables(Dictionary<string, byte[]> files)
	{
		Dictionary<string, JsonData> tables = new Dictionary<string, JsonData>();
		foreach (KeyValuePair<string, byte[]> f in files)
			tables[f.Key] = JsonMapper.ToObject(Encoding.UTF8.GetString(f.Value));
		lock (_lock)
			_tables = tables;
	}

	#region time
	DateTime Now
	{
		get { return DateTime.Now + timeShift; }
	}

	long UnixNow
	{
		get { return new DateTimeOffset(Now).ToUnixTimeSeconds(); }
	}

	/// <summary>
	/// The end of this week, which the leaderboard counts down to: the next Sunday's midnight.
	/// </summary>
	public DateTime weekEnd = WeekEnd(DateTime.Now);

	static DateTime WeekEnd(DateTime time)
	{
		return time.Date.AddDays(7 - (int)time.DayOfWeek);
	}
	#endregion

	#region tables
	JsonData Row(string table, int id)
	{
		JsonData t;
		if (!_tables.TryGetValue(table, out t) || !t.IsObject || !t.Keys.Contains(id.ToString()))
			return null;
		return t[id.ToString()];
	}

	JsonData Last(string table)
	{
		JsonData t;
		if (!_tables.TryGetValue(table, out t) || !t.IsObject || t.Count == 0)
			return null;
		return t[t.Count - 1];
	}

	List<int> Ids(string table)
	{
		List<int> ids = new List<int>();
		JsonData t;
		if (_tables.TryGetValue(table, out t) && t.IsObject)
		{
			foreach (string k in t.Keys)
				ids.Add(int.Parse(k));
		}
		return ids;
	}

	JsonData Config
	{
		get { return Row("ConfigLib", 1); }
	}

	static bool Has(JsonData d, string key)
	{
		return d != null && d.IsObject && d.Keys.Contains(key) && d[key] != null;
	}

	static int Int(JsonData d, string key, int def = 0)
	{
		int v;
		return Has(d, key) && int.TryParse(d[key].ToString(), out v) ? v : def;
	}

	static string Str(JsonData d, string key, string def = "")
	{
		return Has(d, key) ? d[key].ToString() : def;
	}

	/// <summary>
	/// An ItemID/Value pair of a row (ItemID, Value), or (0, 0).
	/// </summary>
	static void Pair(JsonData d, out int itemId, out int value)
	{
		itemId = Int(d, "ItemID");
		value = Int(d, "Value");
	}

	/// <summary>
	/// The item's row and which item table holds it.
	/// </summary>
	JsonData ItemRow(int itemId, out string table)
	{
		foreach (string t in new string[] { "ItemRoleValueData", "ItemNpcData", "ItemStoneData", "ItemBaseData" })
		{
			JsonData r = Row(t, itemId);
			if (r != null)
			{
				table = t;
				return r;
			}
		}
		table = null;
		return null;
	}
	#endregion

	#region json
	static JsonData Obj()
	{
		JsonData d = new JsonData();
		d.SetJsonType(JsonType.Object);
		return d;
	}

	static JsonData Arr()
	{
		JsonData d = new JsonData();
		d.SetJsonType(JsonType.Array);
		return d;
	}

	static JsonData IntArr(IEnumerable<int> values)
	{
		JsonData a = Arr();
		foreach (int v in values)
			a.Add(v);
		return a;
	}

	static JsonData Sentences(ServerAccount a)
	{
		JsonData s = Arr();
		foreach (string line in a.sentences)
			s.Add(line ?? string.Empty);
		return s;
	}

	static string Reply(string res, JsonData data)
	{
		JsonData r = Obj();
		r["res"] = res;
		r["data"] = data ?? Obj();
		return r.ToJson();
	}
	#endregion

	/// <summary>
	/// Answers one request body; cmd is set to the package name read from it.
	/// </summary>
	public string Handle(string body, out string cmd)
	{
		cmd = string.Empty;
		JsonData req;
		try
		{
			req = JsonMapper.ToObject(body);
			cmd = Str(req, "cmd");
		}
		catch (Exception)
		{
			return Reply(BAD_REQUEST, null);
		}
		JsonData data = Has(req, "data") ? req["data"] : Obj();
		lock (_lock)
		{
			try
			{
				return Dispatch(cmd, data);
			}
			catch (Exception e)
			{
				Console.WriteLine("Server stand-in: " + cmd + ": " + e.Message);
				return Reply(BAD_REQUEST, null);
			}
		}
	}

	string Dispatch(string cmd, JsonData d)
	{
		JsonData reply = Obj();
		string res;
		WeekRollover();
		switch (cmd)
		{
			case "createAccount": res = CreateAccount(d, reply); break;
			case "searchAccount": res = SearchAccount(d, reply); break;
			case "syncTime": res = OK; break;
			case "rankingBoard": res = RankingBoard(reply); break;
			case "strangerInfo": res = StrangerInfo(reply); break;
			case "friendsInfo": res = FriendsInfo(d, reply); break;
			default:
				ServerAccount a = null;
				if (!accounts.TryGetValue(Str(d, "uid"), out a))
				{
					res = NO_ACCOUNT;
					break;
				}
				DailyRollover(a);
				res = ForAccount(cmd, a, d, reply);
				break;
		}
		reply["system_time"] = UnixNow;
		return Reply(res, reply);
	}

	string ForAccount(string cmd, ServerAccount a, JsonData d, JsonData reply)
	{
		switch (cmd)
		{
			case "login": return Login(a, d, reply);
			case "accountBinding": return Binding(a, d, reply);
			case "roleStoneFull": return RoleStoneFull(a, d);
			case "lvup": return LvUp(a);
			case "dialogUPdate": return Sentences(a, d);
			case "changeSchool": return ChangeSchool(a, d);
			case "updateTeach": return UpdateTeach(a, d);
			case "setStoreRole": return SetStoreRole(a, d);
			case "buyExtraStoreCell": return BuyExtraStoreCell(a);
			case "resetStageRecord": return ResetStageRecord(a);
			case "buyAnabasisItem": return BuyAnabasisItem(a, d, reply);
			case "openAnabasisBox": return OpenAnabasisBox(a, d);
			case "enterAnabasis": return EnterAnabasis(a, d, reply);
			case "passAnabasis": return PassAnabasis(a, d);
			case "keepAnabasis": return KeepAnabasis(a);
			case "resetAnabasis": return ResetAnabasis(a, d);
			case "inviteInfo": return InviteInfo(a, reply);
			case "inviteReward": return InviteReward(a, d);
			case "cleanInvite": return CleanInvite(a, d, reply);
			case "bankReward": return BankReward(a, reply);
			case "goldToCoin": return GoldToCoin(a, d);
			case "lastRankingBoard": return LastRankingBoard(a, reply);
			case "lotteryRole": return Lottery(a, d, reply);
			case "changeRole": return ChangeRole(a, d);
			case "roleSkillUpgrade": return SkillUpgrade(a, d, reply);
			case "roleSkillReset": return SkillReset(a, d);
			case "purchaseVerify": return PurchaseVerify(a, d);
			case "enterStage": return EnterStage(a, d, reply);
			case "cleanStage": return CleanStage(a, d);
			case "protectRoleStone": return ProtectRoleStone(a);
			case "dailyRefresh": return OK;
			case "syncData": return SyncData(a, d, reply);
			case "adReward": return AdReward(a, reply);
			case "announcementReward": return AnnouncementReward(a, d);
			case "announcementBoard": return AnnouncementBoard(a, reply);
			case "loginReward": return LoginReward(a);
			case "buffUpgrade": return BuffUpgrade(a, d);
			case "buffUpgradeFinish": return BuffUpgradeFinish(a, d);
		}
		return BAD_REQUEST;
	}

	#region items
	/// <summary>
	/// The player's selected companion, whose stamina item 200004 is.
	/// </summary>
	ServerAccount.Role Selected(ServerAccount a)
	{
		ServerAccount.Role r;
		a.roles.TryGetValue(a.nowRole, out r);
		return r;
	}

	long Count(ServerAccount a, int itemId)
	{
		switch (itemId)
		{
			case COIN: return a.coin;
			case GOLD: return a.gold;
			case EXP: return a.exp;
			case POINT: return a.point;
			case STAMINA:
				ServerAccount.Role r = Selected(a);
				return r == null ? 0 : Stamina(r);
		}
		string table;
		JsonData row = ItemRow(itemId, out table);
		if (table == "ItemNpcData" && Int(row, "Type") == 3)
			return a.roles.ContainsKey(Int(row, "NpcID")) ? 1 : 0;
		long n;
		a.items.TryGetValue(itemId, out n);
		return n;
	}

	bool CanPay(ServerAccount a, int itemId, int value)
	{
		return value <= 0 || itemId <= 0 || Count(a, itemId) >= value;
	}

	/// <summary>
	/// Takes the price when the player holds it; false (nothing taken) when not.
	/// </summary>
	bool Pay(ServerAccount a, int itemId, int value)
	{
		if (!CanPay(a, itemId, value))
			return false;
		if (value <= 0 || itemId <= 0)
			return true;
		switch (itemId)
		{
			case COIN: a.coin -= value; return true;
			case GOLD: a.gold -= value; return true;
			case EXP: a.exp -= value; return true;
			case POINT: a.point -= value; return true;
			case STAMINA: DelStamina(Selected(a), value); return true;
		}
		a.items[itemId] -= value;
		if (a.items[itemId] <= 0)
			a.items.Remove(itemId);
		return true;
	}

	/// <summary>
	/// Gives an item: currencies and points are added, experience is added without a level-up
	/// (the client asks for that with lvup), stamina goes to the given companion (or the selected
	/// one), a companion item gives or raises that companion, a stone is held at most once.
	/// </summary>
	void Give(ServerAccount a, int itemId, int value, int roleId = 0)
	{
		if (itemId <= 0 || value <= 0)
			return;
		switch (itemId)
		{
			case COIN: a.coin = Math.Min(a.coin + value, uint.MaxValue); return;
			case GOLD: a.gold = Math.Min(a.gold + value, uint.MaxValue); return;
			case EXP: a.exp += value; return;
			case POINT: a.point += value; return;
			case STAMINA:
				ServerAccount.Role r = null;
				if (!a.roles.TryGetValue(roleId, out r))
					r = Selected(a);
				if (r != null)
				{
					Stamina(r);
					r.stamina += value;
				}
				return;
		}
		string table;
		JsonData row = ItemRow(itemId, out table);
		if (table == "ItemNpcData" && Int(row, "Type") == 3)
		{
			for (int i = 0; i < value; i++)
				NpcUp(a, Int(row, "NpcID"));
			return;
		}
		long n;
		a.items.TryGetValue(itemId, out n);
		n += value;
		if (table == "ItemStoneData")
			n = Math.Min(n, STONE_MAX);
		a.items[itemId] = n;
	}

	/// <summary>
	/// Gives the companion at level 1 with full stamina, or raises it a level up to RoleMaxLv.
	/// </summary>
	bool NpcUp(ServerAccount a, int npcId)
	{
		if (Row("SnatchStageLib", npcId) == null)
			return false;
		ServerAccount.Role r;
		if (!a.roles.TryGetValue(npcId, out r))
		{
			r = new ServerAccount.Role();
			r.roleId = npcId;
			r.stamina = Int(Config, "DefaultHP");
			r.staminaTime = UnixNow;
			a.roles[npcId] = r;
			return true;
		}
		if (r.lv >= Int(Config, "RoleMaxLv", 1))
			return false;
		r.lv++;
		return true;
	}

	bool AtMaxLevel(ServerAccount a, int npcId)
	{
		ServerAccount.Role r;
		return a.roles.TryGetValue(npcId, out r) && r.lv >= Int(Config, "RoleMaxLv", 1);
	}

	// The companion's stones the player does not hold.
	List<int> MissingStones(ServerAccount a, int npcId)
	{
		return StonesOf(npcId).FindAll(s => Count(a, s) <= 0);
	}

	List<int> StonesOf(int npcId)
	{
		List<int> stones = new List<int>();
		JsonData row = Row("SnatchStageLib", npcId);
		if (Has(row, "Require"))
		{
			for (int i = 0; i < row["Require"].Count; i++)
			{
				int id = int.Parse(row["Require"][i].ToString());
				if (id > 0)
					stones.Add(id);
			}
		}
		return stones;
	}

	List<int> HeldStones(ServerAccount a)
	{
		List<int> held = new List<int>();
		foreach (KeyValuePair<int, long> it in a.items)
		{
			string table;
			ItemRow(it.Key, out table);
			if (table == "ItemStoneData" && it.Value > 0)
				held.Add(it.Key);
		}
		held.Sort();
		return held;
	}

	/// <summary>
	/// Brings the stamina up to now: one point every HPRecover seconds up to DefaultHP.
	/// </summary>
	int Stamina(ServerAccount.Role r)
	{
		int max = Int(Config, "DefaultHP");
		int interval = Int(Config, "HPRecover");
		long now = UnixNow;
		if (r.stamina >= max || interval <= 0)
		{
			r.staminaTime = now;
			return r.stamina;
		}
		long gain = (now - r.staminaTime) / interval;
		if (gain > 0)
		{
			if (r.stamina + gain >= max)
			{
				r.stamina = max;
				r.staminaTime = now;
			}
			else
			{
				r.stamina += (int)gain;
				r.staminaTime += gain * interval;
			}
		}
		return r.stamina;
	}

	void DelStamina(ServerAccount.Role r, int value)
	{
		if (r == null)
			return;
		Stamina(r);
		r.stamina = Math.Max(r.stamina - value, 0);
	}
	#endregion

	#region account
	/// <summary>
	/// On the first request of a new (local) day: the login day count goes up and the daily
	/// counts start again.
	/// </summary>
	void DailyRollover(ServerAccount a)
	{
		DateTime today = Now.Date;
		if (a.lastDay == today)
			return;
		a.lastDay = today;
		a.loginDay++;
		a.loginReward = false;
		a.adReward = 0;
		a.friendBattle = 0;
		a.dailyUpdate = UnixNow;
		if (a.inviteUid != "0" && accounts.ContainsKey(a.inviteUid))
			accounts[a.inviteUid].inviteLogin++;
	}

	string CreateAccount(JsonData d, JsonData reply)
	{
		ServerAccount a = new ServerAccount();
		a.uid = (_nextUid++).ToString();
		while (accounts.ContainsKey(a.uid))
			a.uid = (_nextUid++).ToString();
		a.pwd = _random.Next(10000000, 99999999).ToString();
		a.name = "Player" + a.uid;
		a.connectId = Str(d, "connectId", "0");
		if (a.connectId != "0" && FindByConnect(a.connectId) != null)
			return NOT_ALLOWED;
		a.source = Int(d, "source");
		int school = Int(d, "school_id", 1);
		a.schoolId = Row("SchoolLib", school) != null ? school : 1;
		JsonData cfg = Config;
		a.coin = Int(cfg, "DefaultCoin");
		a.gold = Int(cfg, "DefaultGold");
		a.nowRole = Int(cfg, "DefaultRole", 1);
		NpcUp(a, a.nowRole);
		a.bankUpdate = Now.Ticks;
		a.inviteUid = Str(d, "inviteUid", "0");
		ServerAccount inviter;
		if (a.inviteUid != "0" && accounts.TryGetValue(a.inviteUid, out inviter))
			inviter.inviteTotal++;
		else
			a.inviteUid = "0";
		accounts[a.uid] = a;
		reply["uid"] = a.uid;
		reply["pwd"] = a.pwd;
		return OK;
	}

	ServerAccount FindByConnect(string connectId)
	{
		foreach (ServerAccount a in accounts.Values)
		{
			if (a.connectId == connectId)
				return a;
		}
		return null;
	}

	string SearchAccount(JsonData d, JsonData reply)
	{
		string connectId = Str(d, "connectId", "0");
		ServerAccount a = connectId == "0" ? null : FindByConnect(connectId);
		if (a == null)
			return NO_ACCOUNT;
		reply["uid"] = a.uid;
		reply["pwd"] = a.pwd;
		return OK;
	}

	string Binding(ServerAccount a, JsonData d, JsonData reply)
	{
		string connectId = Str(d, "connectId", "0");
		if (connectId == "0")
			return BAD_REQUEST;
		ServerAccount other = FindByConnect(connectId);
		if (other != null && other != a)
		{
			// Already bound to another account: the client asks whether to switch to it.
			reply["state"] = "2";
			reply["uid"] = other.uid;
			reply["pwd"] = other.pwd;
			return OK;
		}
		a.connectId = connectId;
		a.source = Int(d, "source");
		reply["state"] = "1";
		return OK;
	}

	string Login(ServerAccount a, JsonData d, JsonData reply)
	{
		if (Str(d, "pwd") != a.pwd)
			return WRONG_PASSWORD;
		Player(a, reply);
		return OK;
	}

	/// <summary>
	/// The player object as Character.SyncFromServer reads it.
	/// </summary>
	void Player(ServerAccount a, JsonData p)
	{
		p["uid"] = a.uid;
		p["name"] = a.name;
		p["connect_id"] = a.connectId;
		p["school_id"] = a.schoolId;
		p["lv"] = a.lv;
		p["exp"] = a.exp;
		p["coin"] = a.coin;
		p["gold"] = a.gold;
		p["now_role"] = a.nowRole;
		p["stage_total"] = a.stageTotal;
		p["stage_win"] = a.stageWin;
		p["stage_count"] = a.stageCount;
		p["stage_challenge"] = a.stageChallenge;
		p["score"] = a.score;
		p["extra_store_cell"] = a.extraStoreCell;
		p["friend_battle"] = a.friendBattle;
		p["ad_reward"] = a.adReward;
		p["teach"] = a.teach;
		p["sentences"] = Sentences(a);
		p["userRoles"] = Roles(a);
		JsonData items = Arr();
		foreach (KeyValuePair<int, long> it in a.items)
		{
			JsonData i = Obj();
			i["item_id"] = it.Key;
			i["num"] = it.Value;
			items.Add(i);
		}
		p["items"] = items;
		JsonData buff = Arr();
		foreach (KeyValuePair<int, int> b in a.buffs)
		{
			JsonData i = Obj();
			i["type"] = b.Key;
			i["lv"] = b.Value;
			buff.Add(i);
		}
		p["buff"] = buff;
		JsonData ana = Obj();
		ana["point"] = a.point;
		ana["personal_stage"] = a.personalStage;
		ana["team_stage"] = a.teamStage;
		ana["reset_times"] = a.resetTimes;
		ana["personal_treasure"] = a.personalTreasure;
		ana["team_treasure"] = a.teamTreasure;
		p["anabasis"] = ana;
		p["store_roles"] = IntArr(a.storeRoles);
		p["daily_update"] = a.dailyUpdate;
		p["bank_update"] = a.bankUpdate;
	}

	JsonData Roles(ServerAccount a)
	{
		JsonData roles = Arr();
		foreach (ServerAccount.Role r in a.roles.Values)
		{
			JsonData o = Obj();
			o["role_id"] = r.roleId;
			o["lv"] = r.lv;
			o["stamina"] = Stamina(r);
			o["stamina_time"] = r.staminaTime;
			o["skill"] = IntArr(r.skill);
			roles.Add(o);
		}
		return roles;
	}

	string RoleStoneFull(ServerAccount a, JsonData d)
	{
		int npcId = Int(d, "role_id");
		List<int> stones = StonesOf(npcId);
		if (stones.Count == 0 || AtMaxLevel(a, npcId))
			return NOT_ALLOWED;
		if (MissingStones(a, npcId).Count > 0)
			return NOT_ENOUGH;
		foreach (int s in stones)
			Pay(a, s, 1);
		NpcUp(a, npcId);
		return OK;
	}

	/// <summary>
	/// A level reached by the experience held (RoleConfigLib.Exp of the current level): the
	/// experience is spent and the next level's reward given.
	/// </summary>
	string LvUp(ServerAccount a)
	{
		JsonData row = Row("RoleConfigLib", a.lv);
		JsonData next = Row("RoleConfigLib", a.lv + 1);
		int need = Int(row, "Exp");
		if (row == null || next == null || need <= 0 || a.exp < need)
			return NOT_ALLOWED;
		a.exp -= need;
		a.lv++;
		if (Has(next, "Reward"))
		{
			for (int i = 0; i < next["Reward"].Count; i++)
			{
				int id, value;
				Pair(next["Reward"][i], out id, out value);
				if (id != EXP)
					Give(a, id, value);
			}
		}
		return OK;
	}

	string Sentences(ServerAccount a, JsonData d)
	{
		if (!Has(d, "sentences") || !d["sentences"].IsArray)
			return BAD_REQUEST;
		for (int i = 0; i < a.sentences.Length; i++)
			a.sentences[i] = i < d["sentences"].Count && d["sentences"][i] != null ? d["sentences"][i].ToString() : string.Empty;
		return OK;
	}

	string ChangeSchool(ServerAccount a, JsonData d)
	{
		int school = Int(d, "school_id");
		if (Row("SchoolLib", school) == null)
			return BAD_REQUEST;
		a.schoolId = school;
		return OK;
	}

	/// <summary>
	/// Sets the tutorial's flag. The expedition's tutorial battle (the one tutorial 9 runs in, on
	/// stage 30001) sends no passAnabasis: the coin, experience and school points that the game
	/// gives for it are given when tutorial 9 is first reported done. Tutorial 11 passes stage 10001
	/// in the game and gives stage 30001's Box with no server call: the server does the same when
	/// tutorial 11 is first reported done.
	/// </summary>
	string UpdateTeach(ServerAccount a, JsonData d)
	{
		int id = Int(d, "teach");
		if (id < 1 || id > 32)
			return BAD_REQUEST;
		long flag = 1L << (id - 1);
		JsonData row = (id == 9 || id == 11) && (a.teach & flag) == 0 ? Row("AnabasisStageLib", 30001) : null;
		if (row != null && id == 11)
		{
			PassStage(a, 10001);
			GiveList(a, row["Box"]);
		}
		else if (row != null)
		{
			int item = 1, value;
			for (int i = 0; i < row["Reward"].Count && item > 0; i++)
			{
				Pair(row["Reward"][i], out item, out value);
				if (item == COIN || item == EXP)
					Give(a, item, value);
			}
			a.score += Int(row, "Score");
		}
		a.teach |= flag;
		return OK;
	}

	/// <summary>
	/// The worker places: InStoreConfLib's StoreCell of the highest row at or below the level,
	/// plus the places bought.
	/// </summary>
	int StoreCells(ServerAccount a)
	{
		int cells = 0;
		foreach (int lv in Ids("InStoreConfLib"))
		{
			if (lv <= a.lv)
				cells = Int(Row("InStoreConfLib", lv), "StoreCell");
		}
		return cells + a.extraStoreCell;
	}

	string SetStoreRole(ServerAccount a, JsonData d)
	{
		if (!Has(d, "storeRoles") || !d["storeRoles"].IsArray)
			return BAD_REQUEST;
		List<int> roles = new List<int>();
		for (int i = 0; i < d["storeRoles"].Count; i++)
		{
			int id = int.Parse(d["storeRoles"][i].ToString());
			if (!a.roles.ContainsKey(id) || roles.Contains(id))
				return BAD_REQUEST;
			roles.Add(id);
		}
		if (roles.Count > StoreCells(a))
			return NOT_ALLOWED;
		a.storeRoles = roles.ToArray();
		return OK;
	}

	string BuyExtraStoreCell(ServerAccount a)
	{
		JsonData row = Row("ExtraStoreCellLib", a.extraStoreCell + 1);
		if (row == null)
			return NOT_ALLOWED;
		if (!Pay(a, Int(row, "ItemID"), Int(row, "Value")))
			return NOT_ENOUGH;
		a.extraStoreCell++;
		return OK;
	}

	string ResetStageRecord(ServerAccount a)
	{
		int id, value;
		Pair(Config["ResetRecord"], out id, out value);
		if (!Pay(a, id, value))
			return NOT_ENOUGH;
		a.stageTotal = 0;
		a.stageWin = 0;
		return OK;
	}

	string ChangeRole(ServerAccount a, JsonData d)
	{
		int id = Int(d, "role_id");
		if (!a.roles.ContainsKey(id))
			return NOT_ALLOWED;
		a.nowRole = id;
		return OK;
	}

	string SyncData(ServerAccount a, JsonData d, JsonData reply)
	{
		int what = Int(d, "syncVal");
		JsonData s = Obj();
		if ((what & 1) != 0)
			s["userRoles"] = Roles(a);
		if ((what & 2) != 0)
			s["coin"] = a.coin;
		if ((what & 4) != 0)
			s["gold"] = a.gold;
		if ((what & 8) != 0)
			s["role_stone"] = IntArr(HeldStones(a));
		reply["syncData"] = s;
		return OK;
	}
	#endregion

	#region friends, strangers, leaderboard
	static JsonData Public(ServerAccount a)
	{
		JsonData o = Obj();
		o["uid"] = a.uid;
		o["connect_id"] = a.connectId;
		o["school_id"] = a.schoolId;
		o["now_role"] = a.nowRole;
		ServerAccount.Role r;
		o["role_lv"] = a.roles.TryGetValue(a.nowRole, out r) ? r.lv : 1;
		o["lv"] = a.lv;
		o["stage_total"] = a.stageTotal;
		o["stage_win"] = a.stageWin;
		o["stage_count"] = a.stageCount;
		o["score"] = a.score;
		return o;
	}

	string FriendsInfo(JsonData d, JsonData reply)
	{
		List<string> ids = new List<string>();
		if (Has(d, "friends") && d["friends"].IsArray)
		{
			for (int i = 0; i < d["friends"].Count; i++)
				ids.Add(d["friends"][i].ToString());
		}
		JsonData list = Arr();
		foreach (ServerAccount a in accounts.Values)
		{
			if (a.connectId != "0" && ids.Contains(a.connectId))
				list.Add(Public(a));
		}
		reply["friendList"] = list;
		return OK;
	}

	string StrangerInfo(JsonData reply)
	{
		JsonData list = Arr();
		foreach (ServerAccount a in accounts.Values)
		{
			if (list.Count >= 10)
				break;
			JsonData o = Obj();
			o["connect_id"] = a.connectId;
			o["uid"] = a.uid;
			o["school_id"] = a.schoolId;
			o["sentences"] = Sentences(a);
			list.Add(o);
		}
		reply["strager"] = list;
		return OK;
	}

	/// <summary>
	/// This week's school totals (the sum of the players' scores by school), how many players
	/// hold each score, and the player count.
	/// </summary>
	string RankingBoard(JsonData reply)
	{
		JsonData schools = Arr();
		foreach (int id in Ids("SchoolLib"))
		{
			long total = 0;
			foreach (ServerAccount a in accounts.Values)
			{
				if (a.schoolId == id)
					total += a.score;
			}
			JsonData o = Obj();
			o["school_id"] = id.ToString();
			o["total"] = total.ToString();
			schools.Add(o);
		}
		SortedDictionary<long, int> byScore = new SortedDictionary<long, int>();
		foreach (ServerAccount a in accounts.Values)
		{
			int n;
			byScore.TryGetValue(a.score, out n);
			byScore[a.score] = n + 1;
		}
		JsonData scores = Arr();
		foreach (KeyValuePair<long, int> s in byScore)
		{
			JsonData o = Obj();
			o["score"] = s.Key.ToString();
			o["total"] = s.Value.ToString();
			scores.Add(o);
		}
		reply["schools"] = schools;
		reply["scores"] = scores;
		reply["total_player"] = accounts.Count;
		return OK;
	}

	/// <summary>
	/// Settles the week once the clock passes its end. Each account keeps its school, its score and
	/// the reward of its place among all players, as the leaderboard works it out from the scores
	/// (the percent of players above it, plus itself; 100 at or below ScoreLimit). Then the new
	/// week's scores and expedition resets start from 0, as the game's OnWeekChange does.
	/// </summary>
	void WeekRollover()
	{
		if (Now < weekEnd)
			return;
		weekEnd = WeekEnd(Now);
		int limit = Int(Config, "ScoreLimit");
		foreach (ServerAccount a in accounts.Values)
		{
			int above = 0;
			foreach (ServerAccount other in accounts.Values)
			{
				if (other.score > a.score)
					above++;
			}
			int place = a.score > limit ? (above + 1) * 100 / accounts.Count : 100;
			a.lastReward = -1;
			foreach (int id in Ids("ScoreBordRewardLib"))
			{
				JsonData range = Row("ScoreBordRewardLib", id)["Range"];
				if (a.lastReward == -1 && place >= Int(range, "Min") && place <= Int(range, "Max"))
					a.lastReward = id;
			}
			a.lastSchool = a.schoolId;
			a.lastScore = a.score;
		}
		foreach (ServerAccount a in accounts.Values)
		{
			a.score = 0;
			a.resetTimes = 0;
		}
	}

	/// <summary>
	/// Last week's result, once per account and week: its school, score and reward, given now as
	/// the game gives it on this reply; then reward_id -1 (none) until the next week's end.
	/// </summary>
	string LastRankingBoard(ServerAccount a, JsonData reply)
	{
		reply["reward_id"] = a.lastReward.ToString();
		reply["school_id"] = a.lastSchool.ToString();
		reply["score"] = a.lastScore.ToString();
		JsonData row = Row("ScoreBordRewardLib", a.lastReward);
		if (row != null)
			GiveList(a, row["Reward"]);
		a.lastReward = -1;
		return OK;
	}
	#endregion

	#region invite
	string InviteInfo(ServerAccount a, JsonData reply)
	{
		reply["total"] = a.inviteTotal;
		reply["dailyLogin"] = a.inviteLogin;
		reply["reward"] = IntArr(a.inviteReward);
		reply["firstReward"] = IntArr(a.firstReward);
		return OK;
	}

	/// <summary>
	/// A milestone reached by the invitations counted: the first claim gives FirstReward, later
	/// ones (after the count is cleared) the row's item.
	/// </summary>
	string InviteReward(ServerAccount a, JsonData d)
	{
		int id = Int(d, "reward");
		JsonData row = Row("InvietLib", id);
		if (row == null || a.inviteReward.Contains(id))
			return NOT_ALLOWED;
		if (a.inviteTotal < Int(row, "RequestNum"))
			return NOT_ENOUGH;
		if (!a.firstReward.Contains(id))
		{
			int item, value;
			Pair(row["FirstReward"], out item, out value);
			Give(a, item, value);
			a.firstReward.Add(id);
		}
		else
			Give(a, Int(row, "ItemID"), Int(row, "Value"));
		a.inviteReward.Add(id);
		return OK;
	}

	/// <summary>
	/// Clears the invitations counted so far (the client's total), so the milestones can be
	/// claimed again.
	/// </summary>
	string CleanInvite(ServerAccount a, JsonData d, JsonData reply)
	{
		int total = Int(d, "total");
		if (total < 0)
			return BAD_REQUEST;
		a.inviteTotal = Math.Max(0, a.inviteTotal - total);
		a.inviteReward.Clear();
		reply["total"] = a.inviteTotal;
		return OK;
	}
	#endregion

	#region coin, gold, shop, ads, buffs
	/// <summary>
	/// The companions at work earn, per full hour since the last collection (at most 24), ten
	/// times their InStoreRoleLib CoinBuff in coin and their ScoreBuff in school points.
	/// </summary>
	string BankReward(ServerAccount a, JsonData reply)
	{
		long hours = Math.Min(24, (Now.Ticks - a.bankUpdate) / TimeSpan.TicksPerHour);
		if (hours > 0)
		{
			foreach (int id in a.storeRoles)
			{
				ServerAccount.Role r;
				if (!a.roles.TryGetValue(id, out r))
					continue;
				JsonData row = Row("InStoreRoleLib", r.lv);
				a.coin += hours * 10 * Int(row, "CoinBuff");
				a.score += hours * Int(row, "ScoreBuff");
			}
			a.bankUpdate = Now.Ticks;
		}
		reply["coin"] = a.coin;
		reply["score"] = a.score;
		reply["bank_update"] = a.bankUpdate;
		return OK;
	}

	string GoldToCoin(ServerAccount a, JsonData d)
	{
		int num = Int(d, "num");
		if (num <= 0)
			return BAD_REQUEST;
		if (!Pay(a, GOLD, num))
			return NOT_ENOUGH;
		Give(a, COIN, num * Int(Config, "Gold2Coin"));
		return OK;
	}

	/// <summary>
	/// A shop row: a store (real money) row needs the store's receipt, another row is paid with
	/// its PayItem. The row's item is given (stamina to the companion named).
	/// </summary>
	string PurchaseVerify(ServerAccount a, JsonData d)
	{
		JsonData row = Row("ShopLib", Int(d, "shop_id"));
		if (row == null)
			return BAD_REQUEST;
		if (Int(row, "Type") == 3)
		{
			if (Str(d, "verify_code") == string.Empty)
				return NOT_ALLOWED;
		}
		else if (!Pay(a, Int(row, "PayItem"), Int(row, "Pay")))
			return NOT_ENOUGH;
		int itemId = Int(row, "ItemID");
		Give(a, itemId, Int(row, "Value"), Int(d, "role_id"));
		return OK;
	}

	/// <summary>
	/// A watched ad, up to AdRewardMax a day, gives coin or gold.
	/// </summary>
	string AdReward(ServerAccount a, JsonData reply)
	{
		if (a.adReward >= Int(Config, "AdRewardMax"))
			return NOT_ALLOWED;
		a.adReward++;
		bool gold = _random.Next(4) == 0;
		JsonData r = Obj();
		r["ItemID"] = gold ? GOLD : COIN;
		r["Value"] = gold ? 3 : 300;
		Give(a, gold ? GOLD : COIN, gold ? 3 : 300);
		reply["reward"] = r;
		return OK;
	}

	/// <summary>
	/// Starts training the buff type's next level (BuffEffectLib id type*100+level), paying its
	/// Require items.
	/// </summary>
	string BuffUpgrade(ServerAccount a, JsonData d)
	{
		int type = Int(d, "buff_type");
		int lv;
		a.buffs.TryGetValue(type, out lv);
		int id = type * 100 + lv + 1;
		JsonData row = Row("BuffEffectLib", id);
		if (row == null || a.buffTraining != 0)
			return NOT_ALLOWED;
		if (a.lv < Int(row, "RequireLv"))
			return NOT_ALLOWED;
		if (Has(row, "Require"))
		{
			for (int i = 0; i < row["Require"].Count; i++)
			{
				int item, value;
				Pair(row["Require"][i], out item, out value);
				if (!CanPay(a, item, value))
					return NOT_ENOUGH;
			}
			for (int i = 0; i < row["Require"].Count; i++)
			{
				int item, value;
				Pair(row["Require"][i], out item, out value);
				Pay(a, item, value);
			}
		}
		a.buffTraining = id;
		a.buffStart = UnixNow;
		return OK;
	}

	/// <summary>
	/// Ends the training: once its Time (seconds) has passed, or at once paying Immediate.
	/// </summary>
	string BuffUpgradeFinish(ServerAccount a, JsonData d)
	{
		JsonData row = Row("BuffEffectLib", a.buffTraining);
		if (row == null)
			return NOT_ALLOWED;
		if (Int(d, "pay_flag") == 1)
		{
			int item, value;
			Pair(row["Immediate"], out item, out value);
			if (!Pay(a, item, value))
				return NOT_ENOUGH;
		}
		else if (UnixNow < a.buffStart + Int(row, "Time"))
			return NOT_ALLOWED;
		a.buffs[a.buffTraining / 100] = a.buffTraining % 100;
		a.buffTraining = 0;
		return OK;
	}
	#endregion

	#region news
	string AnnouncementBoard(ServerAccount a, JsonData reply)
	{
		reply["loginDay"] = a.loginDay;
		reply["loginReward"] = a.loginReward ? "1" : "0";
		JsonData log = Arr();
		foreach (int id in a.annRewardLog)
		{
			JsonData o = Obj();
			o["rewardID"] = id;
			log.Add(o);
		}
		reply["annRewardLog"] = log;
		return OK;
	}

	string LoginReward(ServerAccount a)
	{
		if (a.loginReward)
			return NOT_ALLOWED;
		JsonData row = Row("LoginRewardLib", a.loginDay) ?? Last("LoginRewardLib");
		if (row == null)
			return BAD_REQUEST;
		GiveList(a, row["Reward"]);
		a.loginReward = true;
		return OK;
	}

	/// <summary>
	/// An announcement's reward, once, within its time window.
	/// </summary>
	string AnnouncementReward(ServerAccount a, JsonData d)
	{
		int id = Int(d, "reward");
		JsonData row = Row("AnnouncementLib", id);
		if (row == null || Int(row, "RewardFlag") != 1 || a.annRewardLog.Contains(id))
			return NOT_ALLOWED;
		DateTime start, end;
		if (DateTime.TryParse(Str(row, "StartTime"), out start) && Now < start)
			return NOT_ALLOWED;
		if (Str(row, "EndTime") != "0" && DateTime.TryParse(Str(row, "EndTime"), out end) && Now >= end)
			return NOT_ALLOWED;
		GiveList(a, row["Reward"]);
		a.annRewardLog.Add(id);
		return OK;
	}

	void GiveList(ServerAccount a, JsonData list, int times = 1)
	{
		if (list == null || !list.IsArray)
			return;
		for (int i = 0; i < list.Count; i++)
		{
			int item, value;
			Pair(list[i], out item, out value);
			Give(a, item, value * times);
		}
	}
	#endregion

	#region companions
	/// <summary>
	/// rolePay 0 draws one stone (lotteryRole.Value), 1 draws a companion (DirectPrice). A stone
	/// the player holds, or a companion at the top level, comes back as coin.
	/// </summary>
	string Lottery(ServerAccount a, JsonData d, JsonData reply)
	{
		JsonData price = Config["lotteryRole"];
		int rolePay = Int(d, "rolePay");
		int cost = rolePay == 1 ? Int(price, "DirectPrice") : Int(price, "Value");
		if (!Pay(a, Int(price, "ItemID"), cost))
			return NOT_ENOUGH;
		List<int> npcs = Ids("SnatchStageLib");
		int npcId = npcs[_random.Next(npcs.Count)];
		string state;
		int item;
		int num = 1;
		if (rolePay == 1)
		{
			state = a.roles.ContainsKey(npcId) ? "2" : "1";
			item = 300000 + npcId;
			NpcUp(a, npcId);
		}
		else
		{
			state = "3";
			List<int> free = MissingStones(a, npcId);
			if (free.Count > 0 && !AtMaxLevel(a, npcId))
				item = free[_random.Next(free.Count)];
			else
			{
				item = COIN;
				num = cost * Math.Max(1, Int(Config, "Gold2Coin")) / 2;
			}
			Give(a, item, num);
		}
		reply["npcID"] = npcId;
		reply["item"] = item;
		reply["num"] = num;
		reply["state"] = state;
		return OK;
	}

	/// <summary>
	/// Trains the companion's next skill level (SkillUpgradeLib id role*1000+n) for Pay: the sure
	/// level (EnsureUpgrade) for EnsuerPay on top, else one drawn by RandUpgrade's weights.
	/// </summary>
	string SkillUpgrade(ServerAccount a, JsonData d, JsonData reply)
	{
		ServerAccount.Role r;
		if (!a.roles.TryGetValue(Int(d, "role_id"), out r))
			return NOT_ALLOWED;
		JsonData row = Row("SkillUpgradeLib", r.roleId * 1000 + r.skill.Count + 1);
		if (row == null || r.lv < Int(row, "RequireLV"))
			return NOT_ALLOWED;
		bool ensure = Int(d, "ensureFlag") == 1;
		int item, value, ensureItem = 0, ensureValue = 0;
		Pair(row["Pay"], out item, out value);
		if (ensure)
			Pair(row["EnsuerPay"], out ensureItem, out ensureValue);
		if (!CanPay(a, item, value) || !CanPay(a, ensureItem, ensureValue) || !Pay(a, item, value) || !Pay(a, ensureItem, ensureValue))
			return NOT_ENOUGH;
		int idx = Int(row, "EnsureUpgrade");
		if (!ensure && Has(row, "RandUpgrade") && row["RandUpgrade"].Count > 0)
		{
			JsonData rand = row["RandUpgrade"];
			int total = 0;
			for (int i = 0; i < rand.Count; i++)
				total += Int(rand[i], "Weight");
			int roll = _random.Next(Math.Max(total, 1));
			for (int i = 0; i < rand.Count; i++)
			{
				idx = Int(rand[i], "Idx");
				if (roll < Int(rand[i], "Weight"))
					break;
				roll -= Int(rand[i], "Weight");
			}
		}
		r.skill.Add(idx);
		reply["upgradeID"] = idx;
		return OK;
	}

	/// <summary>
	/// zeroFlag 0 undoes the last skill level for the last level's Rollback price, 1 clears them
	/// all for its ToZero price.
	/// </summary>
	string SkillReset(ServerAccount a, JsonData d)
	{
		ServerAccount.Role r;
		if (!a.roles.TryGetValue(Int(d, "role_id"), out r) || r.skill.Count == 0)
			return NOT_ALLOWED;
		JsonData row = Row("SkillUpgradeLib", r.roleId * 1000 + r.skill.Count);
		if (row == null)
			return BAD_REQUEST;
		int type = Int(d, "zeroFlag");
		if (type != 0 && type != 1)
			return BAD_REQUEST;
		int item, value;
		Pair(row[type == 0 ? "Rollback" : "ToZero"], out item, out value);
		if (!Pay(a, item, value))
			return NOT_ENOUGH;
		if (type == 0)
			r.skill.RemoveAt(r.skill.Count - 1);
		else
			r.skill.Clear();
		return OK;
	}
	#endregion

	#region challenge
	/// <summary>
	/// Enters a school challenge (a gate up to the next school). Mode 5, the friend battle, is
	/// counted and paid by the room's owner only (roomOwner 1, who starts it): free up to
	/// FreeFriendBattle a day and then costs BuyBattleCountLib; other modes cost the gate's
	/// RequireItem. One of the player's stones is at stake (bet_stone, -1 when none).
	/// </summary>
	string EnterStage(ServerAccount a, JsonData d, JsonData reply)
	{
		reply["maintain"] = maintain ? "True" : "False";
		reply["bet_stone"] = -1;
		if (maintain)
			return OK;
		int gate = Int(d, "stage_id");
		int mode = Int(d, "mode");
		JsonData row = Row("ChallengeStageLib", gate);
		if (row == null || (mode != 5 && gate > a.stageCount + 1))
			return NOT_ALLOWED;
		bool owner = Int(d, "roomOwner") == 1;
		if (mode == 5)
		{
			a.friendBattle += owner ? 1 : 0;
			if (owner && a.friendBattle > Int(Config, "FreeFriendBattle"))
			{
				JsonData price = Row("BuyBattleCountLib", a.friendBattle) ?? Last("BuyBattleCountLib");
				int item, value;
				Pair(price == null ? null : price["Pay"], out item, out value);
				if (!Pay(a, item, value))
				{
					a.friendBattle--;
					return NOT_ENOUGH;
				}
			}
		}
		else
		{
			int item, value;
			Pair(row["RequireItem"], out item, out value);
			if (!Pay(a, item, value))
				return NOT_ENOUGH;
		}
		a.challengeStage = gate;
		a.challengeMode = mode;
		a.betProtected = false;
		List<int> held = HeldStones(a);
		a.betStone = mode == 5 || held.Count == 0 ? -1 : held[_random.Next(held.Count)];
		reply["bet_stone"] = a.betStone;
		return OK;
	}

	/// <summary>
	/// Ends the challenge: state 1 win, 0 lose, 2 tie (ChallengeStageLib.GetGameExp). The record,
	/// experience, coin and stone won, the school score on a win, and the stone at stake lost on
	/// a loss unless protected. The next school opens (with its UpgradeRwd) after UpgradeTimes
	/// challenges there.
	/// </summary>
	string CleanStage(ServerAccount a, JsonData d)
	{
		JsonData row = Row("ChallengeStageLib", a.challengeStage);
		if (row == null)
			return NOT_ALLOWED;
		int state = Int(d, "state");
		a.stageTotal++;
		if (state == 1)
		{
			a.stageWin++;
			a.score += Int(row, "Score");
		}
		a.exp += Int(row["Exp"], state == 1 ? "Win" : state == 2 ? "Tie" : "Lose");
		Give(a, COIN, Math.Min(Math.Max(Int(d, "coin_rwd"), 0), 100000));
		int stone = Int(d, "stone_rwd");
		string table;
		ItemRow(stone, out table);
		if (table == "ItemStoneData")
			Give(a, stone, 1);
		if (state == 0 && a.betStone != -1 && !a.betProtected)
			Pay(a, a.betStone, 1);
		if (a.challengeMode != 5 && a.challengeStage == a.stageCount + 1)
		{
			a.stageChallenge++;
			if (a.stageChallenge >= Int(row, "UpgradeTimes"))
			{
				a.stageCount++;
				a.stageChallenge = 0;
				GiveList(a, row["UpgradeRwd"]);
			}
		}
		a.challengeStage = 0;
		// After a loss the stone taken stays named: the results screen may still protect it.
		if (state != 0)
			a.betStone = -1;
		return OK;
	}

	string ProtectRoleStone(ServerAccount a)
	{
		if (a.betStone == -1 || a.betProtected)
			return NOT_ALLOWED;
		string table;
		JsonData row = ItemRow(a.betStone, out table);
		int item = 0, value = 0;
		if (Has(row, "Protection"))
			Pair(row["Protection"], out item, out value);
		if (!Pay(a, item, value))
			return NOT_ENOUGH;
		a.betProtected = true;
		if (a.challengeStage == 0)
		{
			// The challenge was lost and the stone taken: it comes back.
			Give(a, a.betStone, 1);
			a.betStone = -1;
		}
		return OK;
	}
	#endregion

	#region expedition
	/// <summary>
	/// The activity running now (AnabasisActivityLib StartTime..EndTime as HHMM), 0 for none.
	/// </summary>
	int ActivityNow()
	{
		int hhmm = Now.Hour * 100 + Now.Minute;
		foreach (int id in Ids("AnabasisActivityLib"))
		{
			JsonData row = Row("AnabasisActivityLib", id);
			if (hhmm >= Int(row, "StartTime") && hhmm < Int(row, "EndTime"))
				return id;
		}
		return 0;
	}

	bool ActivityFlag(int id, int bit)
	{
		return id != 0 && (Int(Row("AnabasisActivityLib", id), "Flag") & (1 << bit)) != 0;
	}

	/// <summary>
	/// Enters an expedition stage (1xxxx personal, 2xxxx team) once the level allows and the stage
	/// before it is passed: the stage's coin and each own companion's stamina are paid, unless a
	/// team activity makes them free (Flag bit 0 coin, bit 1 stamina).
	/// </summary>
	string EnterAnabasis(ServerAccount a, JsonData d, JsonData reply)
	{
		reply["maintain"] = maintain ? "True" : "False";
		reply["active_type"] = 0;
		if (maintain)
			return OK;
		int sid = Int(d, "stage_id");
		JsonData row = Row("AnabasisStageLib", sid);
		if (row == null || a.lv < Int(Config, "ExpeditionCondition"))
			return NOT_ALLOWED;
		int passed = sid / 10000 == 1 ? a.personalStage : sid / 10000 == 2 ? a.teamStage : -1;
		if (passed < 0 || sid % 10000 > passed + 1)
			return NOT_ALLOWED;
		int active = sid / 10000 == 2 ? ActivityNow() : 0;
		List<ServerAccount.Role> team = new List<ServerAccount.Role>();
		if (Has(d, "npcArr") && d["npcArr"].IsArray)
		{
			for (int i = 0; i < d["npcArr"].Count; i++)
			{
				ServerAccount.Role r;
				if (a.roles.TryGetValue(int.Parse(d["npcArr"][i].ToString()), out r) && !team.Contains(r))
					team.Add(r);
			}
		}
		int coin = ActivityFlag(active, 0) ? 0 : Int(row, "RequireCoin");
		int hp = ActivityFlag(active, 1) ? 0 : Int(row, "RequireHp");
		if (!CanPay(a, COIN, coin))
			return NOT_ENOUGH;
		foreach (ServerAccount.Role r in team)
		{
			if (Stamina(r) < hp)
				return NOT_ENOUGH;
		}
		Pay(a, COIN, coin);
		foreach (ServerAccount.Role r in team)
			DelStamina(r, hp);
		a.anabasisStage = sid;
		a.anabasisActive = active;
		a.keepTimes = 0;
		reply["active_type"] = active;
		return OK;
	}

	/// <summary>
	/// Ends the expedition battle: state 1 is a win, which passes the stage, readies its treasure
	/// and gives its Reward and its Score as school points (twice with a double-reward activity,
	/// Flag bit 2); a loss gives LoseExp.
	/// </summary>
	string PassAnabasis(ServerAccount a, JsonData d)
	{
		JsonData row = Row("AnabasisStageLib", a.anabasisStage);
		if (row == null)
			return NOT_ALLOWED;
		if (Int(d, "state") == 1)
		{
			PassStage(a, a.anabasisStage);
			int times = ActivityFlag(a.anabasisActive, 2) ? 2 : 1;
			GiveList(a, row["Reward"], times);
			a.score += Int(row, "Score") * times;
		}
		else
			Give(a, EXP, Int(row, "LoseExp"));
		a.anabasisStage = 0;
		return OK;
	}

	/// <summary>Passes an expedition stage and readies its treasure, as Character.PassTheStage does.</summary>
	void PassStage(ServerAccount a, int sid)
	{
		int stage = sid % 10000;
		long bits = (stage - 1) * 2;
		if (sid / 10000 == 1)
		{
			a.personalStage = Math.Max(a.personalStage, stage);
			if (((a.personalTreasure >> (int)bits) & 3) == 0)
				a.personalTreasure |= 1L << (int)bits;
		}
		else if (sid / 10000 == 2)
		{
			a.teamStage = Math.Max(a.teamStage, stage);
			if (((a.teamTreasure >> (int)bits) & 3) == 0)
				a.teamTreasure |= 1L << (int)bits;
		}
	}

	string KeepAnabasis(ServerAccount a)
	{
		if (a.anabasisStage == 0)
			return NOT_ALLOWED;
		JsonData row = Row("ContinueStageLib", a.keepTimes + 1) ?? Last("ContinueStageLib");
		if (row != null && !Pay(a, Int(row, "ItemID"), Int(row, "Value")))
			return NOT_ENOUGH;
		a.keepTimes++;
		return OK;
	}

	/// <summary>
	/// mode 1 personal, 2 team: the first reset is free, later ones cost ResetAnabasisLib's row
	/// for the count (or the last row).
	/// </summary>
	string ResetAnabasis(ServerAccount a, JsonData d)
	{
		int mode = Int(d, "mode");
		if (mode != 1 && mode != 2)
			return BAD_REQUEST;
		if (a.resetTimes > 0)
		{
			JsonData row = Row("ResetAnabasisLib", a.resetTimes + 1) ?? Last("ResetAnabasisLib");
			if (row != null)
			{
				int item, value;
				Pair(row[mode == 2 ? "Multiple" : "Personal"], out item, out value);
				if (!Pay(a, item, value))
					return NOT_ENOUGH;
			}
		}
		a.resetTimes++;
		if (mode == 2)
		{
			a.teamStage = 0;
			a.teamTreasure = 0;
		}
		else
		{
			a.personalStage = 0;
			a.personalTreasure = 0;
		}
		return OK;
	}

	/// <summary>
	/// Opens a passed stage's treasure (two bits a stage: 1 ready, 2 opened) and gives its Box.
	/// </summary>
	string OpenAnabasisBox(ServerAccount a, JsonData d)
	{
		int sid = Int(d, "stage_id");
		JsonData row = Row("AnabasisStageLib", sid);
		if (row == null || (sid / 10000 != 1 && sid / 10000 != 2))
			return NOT_ALLOWED;
		int bits = (sid % 10000 - 1) * 2;
		long flags = sid / 10000 == 1 ? a.personalTreasure : a.teamTreasure;
		if (((flags >> bits) & 3) != 1)
			return NOT_ALLOWED;
		flags = (flags & ~(3L << bits)) | (2L << bits);
		if (sid / 10000 == 1)
			a.personalTreasure = flags;
		else
			a.teamTreasure = flags;
		GiveList(a, row["Box"]);
		return OK;
	}

	/// <summary>
	/// Buys an expedition shop row with its PayItem. A stone row gives one stone of that
	/// companion that the player does not hold (listed in syncData.role_stone).
	/// </summary>
	string BuyAnabasisItem(ServerAccount a, JsonData d, JsonData reply)
	{
		JsonData row = Row("AnabasisShopLib", Int(d, "shop_id"));
		if (row == null)
			return BAD_REQUEST;
		int itemId = Int(row, "ItemID");
		string table;
		JsonData item = ItemRow(itemId, out table);
		List<int> given = new List<int>();
		if (table == "ItemStoneData")
		{
			given = MissingStones(a, Int(item, "NpcID"));
			if (given.Count == 0)
				return NOT_ALLOWED;
			given = new List<int> { given[_random.Next(given.Count)] };
		}
		if (!Pay(a, Int(row, "PayItem"), Int(row, "Pay")))
			return NOT_ENOUGH;
		if (table == "ItemStoneData")
			Give(a, given[0], 1);
		else
			Give(a, itemId, Int(row, "Value"));
		JsonData sync = Obj();
		sync["role_stone"] = IntArr(given);
		reply["syncData"] = sync;
		return OK;
	}
	#endregion
}
