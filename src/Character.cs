/*
 * The player's state on the client, one object kept across scenes (ins, set in Awake). The login
 * reply fills it (SyncFromServer) and the screens read and change it. Items: 200001 coin, 200002
 * gold, 200003 experience, 200004 stamina of the selected NPC, 200005 expedition points; an NPC
 * item row (ItemNpcData, Type 3) gives or levels up that NPC; a stone (ItemStoneData) is held at
 * most once, and holding every stone an NPC's SnatchStageLib.Require names levels the NPC up
 * (roleStoneFull); any other item is counted. Each NPC's stamina comes back one point every
 * ConfigLib.HPRecover seconds up to ConfigLib.DefaultHP. Experience per level is RoleConfigLib.Exp
 * of the current level; reaching a level grants that level's RoleConfigLib.Reward and sends lvup.
 * Tutorial id N is flag N-1 of tutorialFlag. The expedition team has TEAM_SIZE places; each place
 * holds one of the player's NPCs or another player's. Custom battle sentences are SENTENCE_COUNT
 * strings: [0] the opening line, [1..10] the lines on a right answer, [11] the winning line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Model.DBF;
using BelsaLix;

/// <summary>
/// Holds the player's state in instance fields that are reached through ins. The static item, NPC
/// and stamina helpers return 0, false or null, or do nothing, while ins is null. So they can run
/// before the object exists or after it is destroyed without throwing.
/// </summary>
public class Character : MonoBehaviour
{
    #region nested types
    /// <summary>
    /// nowStage and treasure pick the team fields only for Team. None and Personal both read the
    /// personal progress, and Reset also treats None as personal.
    /// </summary>
    public enum ExpeditionType
    {
        None,
        Personal,
        Team,
    }

    public enum RoomVisible
    {
        Public,
        Friend,
    }

    /// <summary>
    /// Index into ActivityTimeManager.Activity.Preferential.
    /// </summary>
    public enum PreferentialFlag
    {
        /// <summary>
        /// Each member is given the int value of the ActivityPreferential member it names, so
        /// casting between the two enums keeps the same index.
        /// </summary>
        C = (int)ActivityTimeManager.ActivityPreferential.FreeCoin,      //免金幣
        S = (int)ActivityTimeManager.ActivityPreferential.FreeStamina,   //免體力
        E = (int)ActivityTimeManager.ActivityPreferential.DoubleReward,  //遠征2倍
    }

    /// <summary>
    /// Tutorial ids that are also read as flags.
    /// </summary>
    public static class TutoralFlag
    {
        /// <summary>
        /// Passed to TutorialComplete as an id, this maps to bit 9 of tutorialFlag, because id N is
        /// stored at index N-1.
        /// </summary>
        public const int Expedition_Tutoral = 10;
    }

    /// <summary>
    /// _buffs is keyed by type, so a second server entry with the same type replaces the first.
    /// abilityF looks up the BuffEffectLib row type*100+lv; for example, type 2 at lv 3 reads row
    /// 203.
    /// </summary>
    public class BuffInfo
    {
        public int type;
        public int lv;
    }

    /// <summary>
    /// SetWorkingAry rebuilds this object each time it runs. abilityF adds coinPer into BonusPer
    /// and scorePer into SchoolPointPer.
    /// </summary>
    public class WorkingBuffInfo
    {
        public int coinPer;
        public int scorePer;
    }

    /// <summary>
    /// One entry per held role, stored in _npcs under roleID. An NPC that is not held has no entry
    /// at all, so GetNpc returning null means "not owned".
    /// </summary>
    public class NpcInfo
    {
        public int roleID;
        public int lv = 1;
        /// <summary>
        /// Can go above ConfigLib.DefaultHP, because GiveItem for the stamina item adds without a
        /// cap. UpdateStamina then treats the NPC as full and does not add more.
        /// </summary>
        public int stamina;
        /// <summary>
        /// Time left until the next stamina point, in ticks (0 when full).
        /// </summary>
        public long nextStaminaTick;
        /// <summary>
        /// Server time (ticks) from which the running stamina point is counted.
        /// </summary>
        public long staminaTick;
        /// <summary>
        /// Power added by each trained skill level.
        /// </summary>
        public List<int> skillUpgradeList = new List<int>();
        /// <summary>
        /// Index into expeditionInfo.teamList, or -1 when the NPC is in no place. JoinTeam,
        /// LeaveTeam and ClearTeam keep it matched with the list slot.
        /// </summary>
        public int teamPos = -1;
    }

    /// <summary>
    /// LeaveTeam looks up friendList with a team member's FBID to clear the matching entry's
    /// teamPos.
    /// </summary>
    public class FriendData
    {
        public string uid = string.Empty;
        public string fbID = string.Empty;
        public int charID;
        public int charLv = 1;
        public int lv = 1;
        public int schoolID;
        public int schoolLv;
        public long score;
        public int totalRound;
        public int winRound;
        /// <summary>
        /// -1 when this friend holds no team place. LeaveTeam and ClearTeam reset it, but nothing
        /// shown here sets it to a place.
        /// </summary>
        public int teamPos = -1;
    }

    /// <summary>
    /// Sentences starts as SENTENCE_COUNT empty strings. FilteringData masks them in place on each
    /// stranger it keeps.
    /// </summary>
    public class StrangerInfo
    {
        public string UID = string.Empty;
        public string FBID = string.Empty;
        public int SchoolID;
        public string[] Sentences = NewSentences();
    }

    /// <summary>
    /// school_id and total keep the text read from JSON, or null when a key is missing.
    /// SyncSchoolPointFromServer never fills rank, so it stays 0 there.
    /// </summary>
    public class SchoolInfo
    {
        public string school_id;
        public string total;
        public int rank;
    }

    public class PlayerScoreInfo
    {
        public string score;
        public string total;
    }

    /// <summary>
    /// JoinTeam builds one of these for each of the player's own NPCs. playerRank holds the owner's
    /// player level, which ability uses to pick the RoleConfigLib row for HP.
    /// </summary>
    public class ExpeditionPlayer
    {
        public int charID;
        public int charLv = 1;
        public string FBID = string.Empty;
        public string playerName = string.Empty;
        public int playerRank = 1;
        public int SkillPower;
        public int ATK;
    }

    public class ExpeditionAbility
    {
        public int atk;
        public int hp;
    }

    /// <summary>
    /// SyncFromServer replaces this object wholesale, so the team, type and every counter restart
    /// on each login sync.
    /// </summary>
    public class ExpeditionInfo
    {
        public ExpeditionType type = ExpeditionType.None;
        public int activeID;
        public int targetStageID;
        public int rewardID;
        /// <summary>
        /// Resets done this week, including the free first one. GetResetCost prices the next reset
        /// with the row resetTimes+1, and OnWeekChange sets this back to 0.
        /// </summary>
        public int resetTimes;
        public int point;
        public int personalStage;
        public int teamStage;
        /// <summary>
        /// 30 bits at two bits per stage give room for treasure states of stages 1 to 15.
        /// </summary>
        public Flag personalTreasure = new Flag(TREASURE_BITS);
        public Flag teamTreasure = new Flag(TREASURE_BITS);
        public RoomVisible roomVisible = RoomVisible.Public;
        /// <summary>
        /// Always TEAM_SIZE slots long: empty places are set to null rather than removed, so
        /// positions and Count stay fixed.
        /// </summary>
        public List<ExpeditionPlayer> teamList = NewTeamList();

        /// <summary>
        /// Stages passed in the current mode.
        /// </summary>
        public int nowStage
        {
            // With 2 personal stages and 5 team stages passed, this reads 5 only while type is
            // Team, and 2 otherwise.
            get { return type == ExpeditionType.Team ? teamStage : personalStage; }
        }

        /// <summary>
        /// Treasure states of the current mode, two bits a stage: 0 closed, 1 ready, 2 opened.
        /// </summary>
        public Flag treasure
        {
            get { return type == ExpeditionType.Team ? teamTreasure : personalTreasure; }
        }

        /// <summary>
        /// The team's attack (sum of the members' NPC attack) and HP (sum of the members' level HP).
        /// </summary>
        public ExpeditionAbility ability
        {
            // Computed fresh on each read. For example, members with ATK 120 and 80 at player
            // levels 5 and 7 give atk 200 and hp HP(5)+HP(7). Null places add nothing, and a
            // member whose rank has no RoleConfigLib row still adds ATK but no HP.
            get
            {
                ExpeditionAbility a = new ExpeditionAbility();
                for (int i = 0; i < teamList.Count; i++)
                {
                    ExpeditionPlayer p = teamList[i];
                    if (p == null)
                    {
                        continue;
                    }
                    a.atk += p.ATK;
                    RoleConfigLib role = DBFManager.roleConfigLib.Data(p.playerRank) as RoleConfigLib;
                    if (role != null)
                    {
                        a.hp += role.HP;
                    }
                }
                return a;
            }
        }

        /// <summary>
        /// Starts the mode's stages again. The first reset is free; later ones cost the
        /// ResetAnabasisLib row for that count (or its last row).
        /// </summary>
        public void Reset(ExpeditionType resetType)
        {
            // With resetTimes 0 nothing is charged. With resetTimes 2, the price is row 3 of the
            // reset table. DelItem clamps at zero rather than failing; CheckResetExpedition is the
            // matching affordability check.
            if (resetTimes > 0)
            {
                ResetAnabasisLib.Item cost = GetResetCost(resetType, resetTimes);
                if (cost != null)
                {
                    DelItem(cost.ItemID, cost.Value);
                }
            }
            // Counted before the stages are cleared, so the free reset also moves the next one
            // onto a priced row.
            resetTimes++;

            // Only Team clears the team progress; any other type, None included, clears the
            // personal progress.
            if (resetType == ExpeditionType.Team)
            {
                teamStage = 0;
                // A new Flag sets every stage's treasure back to 0 (closed), dropping ready and
                // opened states alike.
                teamTreasure = new Flag(TREASURE_BITS);
            }
            else
            {
                personalStage = 0;
                personalTreasure = new Flag(TREASURE_BITS);
            }
        }
    }
    #endregion

    /// <summary>
    /// CheckAddItem refuses a stone when the count after adding would exceed this, so a second copy
    /// of a held stone is rejected.
    /// </summary>
    const int STONE_MAX = 1;
    public const int TEAM_SIZE = 3;
    public const int SENTENCE_COUNT = 12;
    const int TUTORIAL_BITS = 32;
    const int TREASURE_BITS = 30;
    /// <summary>
    /// Names longer than this are cut for display; "abcdefghij" becomes "abcdefgh...".
    /// </summary>
    const int NAME_LENGTH = 8;

    /// <summary>
    /// Set only by the first Awake and cleared only by that same object's OnDestroy.
    /// </summary>
    public static Character ins = null;

    #region player
    /// <summary>
    /// Also the suffix of every PlayerPrefs key made by PrefKey. This is why SyncFromServer sets it
    /// before it reads the saved LastUpdateData value.
    /// </summary>
    public string uid = string.Empty;
    public string playName = string.Empty;
    public int schoolID = 1;
    /// <summary>
    /// Filled from "stage_count". It is the number of schools opened, and RandEveryDayStone sizes
    /// everyDayNpcs from it.
    /// </summary>
    public int schoolLv;
    public int schoolChallengeCount;
    public long schoolScore;
    public int lv = 1;
    public int exp;
    /// <summary>
    /// Stored unsigned; GiveItem clamps at uint.MaxValue and DelItem clamps at 0.
    /// </summary>
    public uint coin;
    public uint gold;
    /// <summary>
    /// The selected NPC. The stamina item (200004) in GetItemCount, CheckAddItem, GiveItem and
    /// DelItem always acts on this NPC.
    /// </summary>
    public int charID;
    public int totalRound;
    public int winRound;
    public Flag tutorialFlag = new Flag(TUTORIAL_BITS);
    public string[] sentences = NewSentences();
    /// <summary>
    /// Set by NpcLevelUPClient before it raises OnNpcLevelUp, so handlers can read which NPC
    /// changed; SyncFromServer puts it back to 0.
    /// </summary>
    public int levelUpID;
    public int loseStone = -1;
    public int extraCount;
    public int adRewardCount;
    public int friendBattleCount;
    public int friendBattleGateID;
    /// <summary>
    /// Index i holds the day's stone NPC for school i+1. RandEveryDayStone keeps existing entries
    /// and only picks for new indexes.
    /// </summary>
    public int[] everyDayNpcs = new int[0];

    public int loginDay;
    public bool loginReward;
    public List<int> rewardIDList = new List<int>();

    public ExpeditionInfo expeditionInfo = new ExpeditionInfo();
    public UIExpeditionController.Mode backToMode = UIExpeditionController.Mode.None;

    public event System.Action OnNpcLevelUp;

    /// <summary>
    /// Keyed by role id and holding owned NPCs only.
    /// </summary>
    private Dictionary<int, NpcInfo> _npcs = new Dictionary<int, NpcInfo>();
    /// <summary>
    /// Only positive counts are kept: SyncFromServer skips counts of 0 or less, and DelItem removes
    /// an entry when it reaches 0. A missing key therefore reads as 0.
    /// </summary>
    private Dictionary<int, long> _items = new Dictionary<int, long>();
    private Dictionary<int, BuffInfo> _buffs = new Dictionary<int, BuffInfo>();
    private long _lastUpdateDataTick;
    private long _lastGetPayTick;
    #endregion

    #region friend, invite
    public Dictionary<string, FriendData> friendList = new Dictionary<string, FriendData>();
    public bool requestFriendData;
    /// <summary>
    /// Starts as an empty delegate, so invoking it with no subscribers does not throw.
    /// </summary>
    public System.Action OnGetFriendData = delegate { };
    public List<StrangerInfo> strangerList = new List<StrangerInfo>();

    public bool haveGiftData;
    public int inviteTotal;
    public int inviteLogin;
    public bool[] inviteReward = new bool[0];
    public bool[] firstReward = new bool[0];
    #endregion

    #region static
    /// <summary>
    /// Static, so it outlives the Character object. SetWorkingAry stores the caller's array itself,
    /// not a copy.
    /// </summary>
    public static int[] workingAry = new int[0];
    public static WorkingBuffInfo workingBuff = new WorkingBuffInfo();
    public static int totalPlayer;
    /// <summary>
    /// Handed out only through GetSchoolArray, which returns a new array holding the same
    /// SchoolInfo objects.
    /// </summary>
    private static SchoolInfo[] _schoolArray = new SchoolInfo[0];
    private static PlayerScoreInfo[] _playerScoreInfo = new PlayerScoreInfo[0];
    #endregion

    #region properties
    public string shortPlayName
    {
        get
        {
            // Returns the full name when it is 8 characters or fewer, and otherwise the first 8
            // characters followed by "...".
            if (playName.Length <= NAME_LENGTH)
            {
                return playName;
            }
            return playName.Substring(0, NAME_LENGTH) + "...";
        }
    }

    public string schoolName
    {
        get
        {
            SchoolLib school = DBFManager.schoolLib.Data(schoolID) as SchoolLib;
            return school != null ? school.Name : string.Empty;
        }
    }

    public float winRate
    {
        // 3 wins in 4 rounds gives 0.75. With no rounds played it returns 0 instead of dividing by
        // zero.
        get { return totalRound > 0 ? (float)winRound / totalRound : 0f; }
    }

    /// <summary>
    /// Bonus percentages from the trained buffs (BuffEffectLib.Type 1 power, 2 coin, 3 exp, 4 school
    /// point, 5 cost) and from the NPCs at work (coin, school point).
    /// </summary>
    public Ability abilityF
    {
        // For a buff of type 2 at lv 3, row 203 is read; if that row has Type 2 and BuffValue 10,
        // BonusPer gains 10. Rows with a Type outside 1 to 5, or with no row at all, add nothing.
        // The working NPCs' bonuses are added after the loop.
        get
        {
            Ability a = new Ability();
            foreach (BuffInfo b in _buffs.Values)
            {
                BuffEffectLib effect = DBFManager.buffEffectLib.Data(b.type * 100 + b.lv) as BuffEffectLib;
                if (effect == null)
                {
                    continue;
                }
                switch (effect.Type)
                {
                    case 1: a.PowerPer += effect.BuffValue; break;
                    case 2: a.BonusPer += effect.BuffValue; break;
                    case 3: a.ExpPer += effect.BuffValue; break;
                    case 4: a.SchoolPointPer += effect.BuffValue; break;
                    case 5: a.CostPer += effect.BuffValue; break;
                }
            }
            a.BonusPer += workingBuff.coinPer;
            a.SchoolPointPer += workingBuff.scorePer;
            return a;
        }
    }
    #endregion

    #region Unity
    /// <summary>
    /// The first instance becomes ins and survives scene loads. Any later copy destroys its own
    /// GameObject, so all state stays in the first one.
    /// </summary>
    void Awake()
    {
        if (ins == null)
        {
            ins = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (ins != this)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (ins == this)
        {
            ins = null;
        }
    }

    /// <summary>
    /// Runs each frame and recomputes stamina from server time, so regeneration depends on elapsed
    /// time, not on frame rate.
    /// </summary>
    void Update()
    {
        long now = NLServerTime.time;
        foreach (NpcInfo npc in _npcs.Values)
        {
            UpdateStamina(npc, now);
        }
    }
    #endregion

    #region server sync
    /// <summary>
    /// Fills the player from the login reply's data.
    /// </summary>
    public void SyncFromServer(JsonData data)
    {
        // Set first, so later steps that read NLServerTime.time or convert server times with
        // ServerTimeToTick use the new server time.
        if (Has(data, "system_time"))
        {
            NLServerTime.ins.SetServerTime(ReadInt(data, "system_time", 0));
        }

        // Identity fields and charID keep their current values when a key is missing, while the
        // counters fall back to 0 (or 1 for lv).
        uid = ReadString(data, "uid", uid);
        playName = ReadString(data, "name", playName);
        schoolID = ReadInt(data, "school_id", schoolID);
        lv = ReadInt(data, "lv", 1);
        exp = ReadInt(data, "exp", 0);
        coin = (uint)ReadLong(data, "coin", 0);
        gold = (uint)ReadLong(data, "gold", 0);
        charID = ReadInt(data, "now_role", charID);
        totalRound = ReadInt(data, "stage_total", 0);
        winRound = ReadInt(data, "stage_win", 0);
        schoolLv = ReadInt(data, "stage_count", 0);
        schoolChallengeCount = ReadInt(data, "stage_challenge", 0);
        schoolScore = ReadLong(data, "score", 0);
        extraCount = ReadInt(data, "extra_store_cell", 0);
        friendBattleCount = ReadInt(data, "friend_battle", 0);
        adRewardCount = ReadInt(data, "ad_reward", 0);

        // A fresh Flag, then the whole 32-bit "teach" value is copied in, so tutorial bits from an
        // earlier session do not survive.
        tutorialFlag = new Flag(TUTORIAL_BITS);
        tutorialFlag.SetFlagValue((uint)ReadLong(data, "teach", 0), 0, TUTORIAL_BITS);

        // Starts from empty lines, so any slot the reply leaves out reads as empty rather than
        // keeping an older line.
        sentences = NewSentences();
        if (Has(data, "sentences"))
        {
            ReadSentences(data["sentences"], sentences);
        }

        // Cleared first so roles missing from the reply are dropped; SyncStamina then creates each
        // listed role as a new NpcInfo with teamPos -1.
        _npcs.Clear();
        if (Has(data, "userRoles"))
        {
            SyncStamina(data["userRoles"]);
        }

        _items.Clear();
        if (Has(data, "items"))
        {
            JsonData items = data["items"];
            for (int i = 0; i < items.Count; i++)
            {
                int itemID = ReadInt(items[i], "item_id", 0);
                long num = ReadLong(items[i], "num", 0);
                // Entries with item_id 0 or a count of 0 or less are skipped. A repeated item_id
                // keeps the later count.
                if (itemID != 0 && num > 0)
                {
                    _items[itemID] = num;
                }
            }
        }

        _buffs.Clear();
        if (Has(data, "buff"))
        {
            JsonData buff = data["buff"];
            for (int i = 0; i < buff.Count; i++)
            {
                BuffInfo info = new BuffInfo();
                info.type = ReadInt(buff[i], "type", 0);
                info.lv = ReadInt(buff[i], "lv", 0);
                _buffs[info.type] = info;
            }
        }

        // Replaced before it is filled, so the team list and type are empty after every sync; the
        // new NpcInfo objects also start outside the team.
        expeditionInfo = new ExpeditionInfo();
        if (Has(data, "anabasis"))
        {
            JsonData ana = data["anabasis"];
            expeditionInfo.point = ReadInt(ana, "point", 0);
            expeditionInfo.personalStage = ReadInt(ana, "personal_stage", 0);
            expeditionInfo.teamStage = ReadInt(ana, "team_stage", 0);
            expeditionInfo.resetTimes = ReadInt(ana, "reset_times", 0);
            expeditionInfo.personalTreasure.SetFlagValue((uint)ReadLong(ana, "personal_treasure", 0), 0, TREASURE_BITS);
            expeditionInfo.teamTreasure.SetFlagValue((uint)ReadLong(ana, "team_treasure", 0), 0, TREASURE_BITS);
        }

        List<int> store = new List<int>();
        if (Has(data, "store_roles"))
        {
            JsonData roles = data["store_roles"];
            for (int i = 0; i < roles.Count; i++)
            {
                store.Add(Convert.ToInt32(roles[i].ToString()));
            }
        }
        // Runs after _npcs is rebuilt, because SetWorkingAry reads each working NPC's level; ids
        // not held add no bonus.
        SetWorkingAry(store.ToArray());

        // The server's daily_update wins. Otherwise the tick saved under this uid is used, and
        // otherwise the current time. save is false so a server value is not written into
        // PlayerPrefs.
        if (Has(data, "daily_update"))
        {
            SetLastUpdateDataTick(NLServerTime.ins.ServerTimeToTick(ReadInt(data, "daily_update", 0)), false);
        }
        else if (!string.IsNullOrEmpty(PlayerPrefs.GetString(PrefKey("LastUpdateData"))))
        {
            SetLastUpdateDataTick(Convert.ToInt64(PlayerPrefs.GetString(PrefKey("LastUpdateData"))), false);
        }
        else
        {
            SetLastUpdateDataTick(NLServerTime.time, false);
        }
        // bank_update is taken as ticks as-is, without the ServerTimeToTick conversion used for
        // daily_update.
        SetLastGetPayTick(ReadLong(data, "bank_update", 0), false);

        levelUpID = 0;
        loseStone = -1;
        loginDay = 0;
        loginReward = false;
        rewardIDList = new List<int>();
        friendList.Clear();
        requestFriendData = false;
        strangerList.Clear();
        haveGiftData = false;
        // Emptied before RandEveryDayStone so every opened school gets a fresh pick instead of
        // keeping picks from before the sync.
        everyDayNpcs = new int[0];
        RandEveryDayStone();
    }

    /// <summary>
    /// Updates the NPCs from a list of role records: role_id, lv, stamina, stamina_time (Unix
    /// seconds from which the running stamina point is counted) and skill (the trained
    /// SkillUpgradeIdxLib ids). An NPC not yet held is added.
    /// </summary>
    public void SyncStamina(JsonData data)
    {
        // Anything but a JSON array is ignored without changing any NPC.
        if (data == null || !data.IsArray)
        {
            return;
        }
        long now = NLServerTime.time;
        for (int i = 0; i < data.Count; i++)
        {
            JsonData role = data[i];
            int roleID = ReadInt(role, "role_id", 0);
            if (roleID == 0)
            {
                continue;
            }
            // An NPC already held is updated in place, so teamPos and any field missing from the
            // record keep their values.
            NpcInfo npc = GetNpc(roleID);
            if (npc == null)
            {
                npc = new NpcInfo();
                npc.roleID = roleID;
                // A new NPC counts stamina from now unless the record carries stamina_time.
                npc.staminaTick = now;
                _npcs[roleID] = npc;
            }
            npc.lv = ReadInt(role, "lv", npc.lv);
            npc.stamina = ReadInt(role, "stamina", npc.stamina);
            if (Has(role, "stamina_time"))
            {
                npc.staminaTick = NLServerTime.ins.ServerTimeToTick(ReadInt(role, "stamina_time", 0));
            }
            if (Has(role, "skill"))
            {
                // The skill list is replaced only when "skill" is present. Ids with no
                // SkillUpgradeIdxLib row are dropped, and each kept id adds that row's PowerVal.
                npc.skillUpgradeList.Clear();
                JsonData skill = role["skill"];
                for (int j = 0; j < skill.Count; j++)
                {
                    SkillUpgradeIdxLib idx = DBFManager.skillUpgradeIdxLib.Data(Convert.ToInt32(skill[j].ToString())) as SkillUpgradeIdxLib;
                    if (idx != null)
                    {
                        npc.skillUpgradeList.Add(idx.PowerVal);
                    }
                }
            }
            // Credits points earned since staminaTick. For example, with HPRecover 300 s, stamina
            // 3 of 5 and stamina_time 700 s ago, the gain is 2, so stamina becomes 5 and the timer
            // stops.
            UpdateStamina(npc, now);
        }
    }

    /// <summary>
    /// The school totals of this week's leaderboard: schools [{school_id, total}], scores
    /// [{score, total}] (how many players hold each score) and total_player.
    /// </summary>
    public static void SyncSchoolPointFromServer(string json)
    {
        // Both arrays are replaced wholesale, so a reply without "schools" or "scores" leaves an
        // empty array.
        JsonData data = JsonMapper.ToObject(json);

        List<SchoolInfo> schools = new List<SchoolInfo>();
        if (Has(data, "schools"))
        {
            JsonData list = data["schools"];
            for (int i = 0; i < list.Count; i++)
            {
                SchoolInfo info = new SchoolInfo();
                info.school_id = ReadString(list[i], "school_id", null);
                info.total = ReadString(list[i], "total", null);
                schools.Add(info);
            }
        }
        _schoolArray = schools.ToArray();

        List<PlayerScoreInfo> scores = new List<PlayerScoreInfo>();
        if (Has(data, "scores"))
        {
            JsonData list = data["scores"];
            for (int i = 0; i < list.Count; i++)
            {
                PlayerScoreInfo info = new PlayerScoreInfo();
                // Missing score fields read as "0", unlike school fields, which read as null.
                info.score = ReadString(list[i], "score", "0");
                info.total = ReadString(list[i], "total", "0");
                scores.Add(info);
            }
        }
        _playerScoreInfo = scores.ToArray();

        totalPlayer = ReadInt(data, "total_player", 0);
    }

    /// <summary>
    /// Last week's result for the player: reward_id (a ScoreBordRewardLib row, -1 for none); the
    /// reward's items are given here.
    /// </summary>
    public static void SyncLastSchoolLeaderBoardFromServer(string json)
    {
        // A missing reward_id reads as -1 and gives nothing. Items go through GiveItem, so NPC
        // items add or level NPCs and stones may set off CheckStoneFull.
        int lastRewardID = ReadInt(JsonMapper.ToObject(json), "reward_id", -1);
        if (lastRewardID == -1)
        {
            return;
        }
        ScoreBordRewardLib reward = DBFManager.scoreBordRewardLib.Data(lastRewardID) as ScoreBordRewardLib;
        if (reward == null)
        {
            return;
        }
        for (int i = 0; i < reward.Reward.Length; i++)
        {
            if (reward.Reward[i] != null && reward.Reward[i].ItemID > 0)
            {
                GiveItem(reward.Reward[i].ItemID, reward.Reward[i].Value);
            }
        }
    }

    public static SchoolInfo[] GetSchoolArray()
    {
        // Clone gives the caller a new array, so reordering it does not touch the stored one; the
        // elements are the same objects.
        return (SchoolInfo[])_schoolArray.Clone();
    }

    public static PlayerScoreInfo[] GetPlayerScoreInfo()
    {
        return (PlayerScoreInfo[])_playerScoreInfo.Clone();
    }

    /// <summary>
    /// Drops the strangers that are the player or already listed, and masks filtered words in
    /// their sentences.
    /// </summary>
    public void FilteringData()
    {
        // Keeps the first entry for each UID in list order and drops nulls and the player's own
        // uid; for example, [A, B, A, self] becomes [A, B]. Only sentences of kept strangers are
        // masked.
        List<StrangerInfo> list = new List<StrangerInfo>();
        for (int i = 0; i < strangerList.Count; i++)
        {
            StrangerInfo s = strangerList[i];
            if (s == null || s.UID == uid || list.Exists(x => x.UID == s.UID))
            {
                continue;
            }
            for (int j = 0; j < s.Sentences.Length; j++)
            {
                if (!string.IsNullOrEmpty(s.Sentences[j]))
                {
                    s.Sentences[j] = StringManager.instance.FillterString(s.Sentences[j]);
                }
            }
            list.Add(s);
        }
        strangerList = list;
    }

    /// <summary>
    /// A new day: the daily counts start again.
    /// </summary>
    public void DailyRefresh()
    {
        // Clears everyEyDayNpcs before RandEveryDayStone so each opened school gets a new stone
        // NPC for the day.
        loginDay = 0;
        loginReward = false;
        rewardIDList = new List<int>();
        adRewardCount = 0;
        friendBattleCount = 0;
        haveGiftData = false;
        everyDayNpcs = new int[0];
        RandEveryDayStone();
        if (ActivityTimeManager.instance != null)
        {
            ActivityTimeManager.instance.ResetActivity();
        }
    }

    /// <summary>
    /// A new week: the week's school score and the expedition reset count start again.
    /// </summary>
    public void OnWeekChange()
    {
        // Stage progress and treasures are left alone here; only Reset clears them.
        schoolScore = 0;
        expeditionInfo.resetTimes = 0;
    }

    public long GetLastUpdateDataTick()
    {
        return _lastUpdateDataTick;
    }

    /// <summary>
    /// With save set, the tick is written under "LastUpdateData_" plus uid. SyncFromServer falls
    /// back to this saved value when the reply has no daily_update.
    /// </summary>
    public void SetLastUpdateDataTick(long tick, bool save)
    {
        _lastUpdateDataTick = tick;
        if (save)
        {
            PlayerPrefs.SetString(PrefKey("LastUpdateData"), tick.ToString());
        }
    }

    public long GetLastGetPayTick()
    {
        return _lastGetPayTick;
    }

    /// <summary>
    /// When the bank reward was last taken, in DateTime ticks.
    /// </summary>
    public void SetLastGetPayTick(long tick, bool save)
    {
        // The saved "LastGetPay_" value is not read back in this class; SyncFromServer sets this
        // field from bank_update.
        _lastGetPayTick = tick;
        if (save)
        {
            PlayerPrefs.SetString(PrefKey("LastGetPay"), tick.ToString());
        }
    }
    #endregion

    #region item
    public static long GetItemCount(int itemID)
    {
        if (ins == null)
        {
            return 0;
        }
        // The fixed currency ids are answered first; then an NPC item row counts as 1 when that
        // NPC is held and 0 when not; every other id reads its _items count, 0 when absent.
        switch (itemID)
        {
            case GameBase.ITEM_COIN:
                return ins.coin;
            case GameBase.ITEM_GOLD:
                return ins.gold;
            case GameBase.ITEM_EXP:
                return ins.exp;
            case GameBase.ITEM_STAMINA:
                NpcInfo npc = GetNpc(ins.charID);
                return npc != null ? npc.stamina : 0;
            case GameBase.ITEM_EXPEDITION:
                return ins.expeditionInfo.point;
        }
        ItemBaseData row = ItemRow(itemID);
        if (IsNpcItem(row))
        {
            return GetNpc((row as ItemNpcData).NpcID) != null ? 1 : 0;
        }
        long count;
        ins._items.TryGetValue(itemID, out count);
        return count;
    }

    /// <summary>
    /// A value of 0 or less is allowed because nothing would be added. after is the current count
    /// from GetItemCount plus value; for example, with coin at uint.MaxValue minus 5, adding 10 is
    /// refused.
    /// </summary>
    public static bool CheckAddItem(int itemID, int value)
    {
        if (ins == null)
        {
            return false;
        }
        if (value <= 0)
        {
            return true;
        }
        ItemBaseData row = ItemRow(itemID);
        long after = GetItemCount(itemID) + value;
        switch (itemID)
        {
            case GameBase.ITEM_COIN:
            case GameBase.ITEM_GOLD:
                if (after > uint.MaxValue)
                {
                    return false;
                }
                break;
            // The stamina item needs a selected NPC that is held, since GiveItem adds to that NPC.
            case GameBase.ITEM_STAMINA:
                if (GetNpc(ins.charID) == null)
                {
                    return false;
                }
                break;
        }
        // An NPC item is accepted when the NPC is not held, so it would be given, or is below
        // ConfigLib.RoleMaxLv.
        if (IsNpcItem(row))
        {
            NpcInfo npc = GetNpc((row as ItemNpcData).NpcID);
            return npc == null || !AtMaxLevel(npc);
        }
        if (row is ItemStoneData)
        {
            return after <= STONE_MAX;
        }
        ItemRoleValueData roleValue = row as ItemRoleValueData;
        if (roleValue != null)
        {
            return after <= roleValue.Max;
        }
        return true;
    }

    public static bool CheckDelItem(int itemID, int value)
    {
        if (ins == null)
        {
            return false;
        }
        if (value <= 0)
        {
            return true;
        }
        // Uses GetItemCount, so an NPC item counts as 1 when held and stamina is the selected
        // NPC's.
        return GetItemCount(itemID) >= value;
    }

    public static void GiveItem(int itemID, int value)
    {
        if (ins == null || value <= 0)
        {
            return;
        }
        switch (itemID)
        {
            case GameBase.ITEM_COIN:
                // Widened to long before adding, then clamped; for example, 4294967290 + 10 gives
                // 4294967295 instead of wrapping.
                ins.coin = (uint)Math.Min((long)ins.coin + value, uint.MaxValue);
                return;
            case GameBase.ITEM_GOLD:
                ins.gold = (uint)Math.Min((long)ins.gold + value, uint.MaxValue);
                return;
            case GameBase.ITEM_EXP:
                // AddExp may raise the player level and give that level's rewards through
                // GiveItem.
                ins.AddExp(value);
                return;
            case GameBase.ITEM_STAMINA:
                NpcInfo npc = GetNpc(ins.charID);
                if (npc != null)
                {
                    npc.stamina += value;
                }
                return;
            case GameBase.ITEM_EXPEDITION:
                ins.expeditionInfo.point += value;
                return;
        }

        ItemBaseData row = ItemRow(itemID);
        if (IsNpcItem(row))
        {
            // Each unit is one NpcLevelUPClient call. The first call gives an NPC not yet held at
            // level 1, and later calls raise it until RoleMaxLv, after which each call returns
            // without change.
            for (int i = 0; i < value; i++)
            {
                NpcLevelUPClient((row as ItemNpcData).NpcID);
            }
            return;
        }

        long count;
        ins._items.TryGetValue(itemID, out count);
        // A new id starts from 0, because TryGetValue leaves count at 0 when the key is missing.
        ins._items[itemID] = count + value;

        ItemStoneData stone = row as ItemStoneData;
        if (stone != null)
        {
            // Stones are counted before this check, so the stone just received counts towards the
            // required set.
            ins.CheckStoneFull(stone.NpcID);
        }
    }

    public static void DelItem(int itemID, int value)
    {
        if (ins == null || value <= 0)
        {
            return;
        }
        // Deleting more than is held clamps to 0 rather than failing; for example, 5 coins minus
        // 10 leaves 0. CheckDelItem is the check that refuses such a delete.
        switch (itemID)
        {
            case GameBase.ITEM_COIN:
                ins.coin = (uint)Math.Max((long)ins.coin - value, 0);
                return;
            case GameBase.ITEM_GOLD:
                ins.gold = (uint)Math.Max((long)ins.gold - value, 0);
                return;
            case GameBase.ITEM_EXP:
                ins.exp = Math.Max(ins.exp - value, 0);
                return;
            case GameBase.ITEM_STAMINA:
                // Goes through DelStamina so a full NPC's recovery timer starts at this moment.
                DelStamina(ins.charID, value);
                return;
            case GameBase.ITEM_EXPEDITION:
                ins.expeditionInfo.point = Math.Max(ins.expeditionInfo.point - value, 0);
                return;
        }

        long count;
        // Ids not held are ignored. A count that reaches 0 or below removes the key, keeping
        // _items free of empty entries.
        if (!ins._items.TryGetValue(itemID, out count))
        {
            return;
        }
        count -= value;
        if (count > 0)
        {
            ins._items[itemID] = count;
        }
        else
        {
            ins._items.Remove(itemID);
        }
    }

    /// <summary>
    /// Holding every stone the NPC requires takes one of each and raises the NPC a level, here and
    /// on the server (roleStoneFull).
    /// </summary>
    private void CheckStoneFull(int npcID)
    {
        // npcID is the SnatchStageLib key. Require entries of 0 or less are skipped, and a single
        // missing stone returns with nothing taken.
        SnatchStageLib lib = DBFManager.snatchStageLib.Data(npcID) as SnatchStageLib;
        if (lib == null || lib.Require == null)
        {
            return;
        }
        List<int> stones = new List<int>();
        for (int i = 0; i < lib.Require.Length; i++)
        {
            if (lib.Require[i] <= 0)
            {
                continue;
            }
            if (GetItemCount(lib.Require[i]) <= 0)
            {
                return;
            }
            stones.Add(lib.Require[i]);
        }
        NpcInfo npc = GetNpc(npcID);
        // Nothing happens when no stones are required. At max level the stones are kept, so a full
        // set can wait in the inventory.
        if (stones.Count == 0 || (npc != null && AtMaxLevel(npc)))
        {
            return;
        }
        // For example, holding both required stones A and B removes one of each, raises the NPC
        // one level (or gives it at level 1), then tells the server.
        for (int i = 0; i < stones.Count; i++)
        {
            DelItem(stones[i], 1);
        }
        NpcLevelUPClient(npcID);
        NetworkLib.instance.SendNpcLvUp(uid, npcID);
    }

    static ItemBaseData ItemRow(int itemID)
    {
        return DBFManager.itemObjLib.Data(itemID) as ItemBaseData;
    }

    static bool IsNpcItem(ItemBaseData row)
    {
        // Stone rows are excluded even when they are also ItemNpcData, and the row's Type must
        // equal Enum_ItemType.Npc.
        return row is ItemNpcData && !(row is ItemStoneData) && row.Type == (int)Enum_ItemType.Npc;
    }
    #endregion

    #region level, tutorial
    /// <summary>
    /// Each level needs RoleConfigLib.Exp of that level; the last row's level is the top.
    /// </summary>
    public void AddExp(int value)
    {
        // Example: lv 1, exp 0, Exp(1)=100, Exp(2)=150, Exp(3)=200, adding 300 gives exp 200 and
        // lv 2, then exp 50 and lv 3, then stops since 50 < 200. At the top row exp keeps growing,
        // and a row with Exp 0 ends the loop.
        if (value <= 0)
        {
            return;
        }
        exp += value;

        RoleConfigLib row = DBFManager.roleConfigLib.Data(lv) as RoleConfigLib;
        while (row != null && row.Exp > 0 && exp >= row.Exp)
        {
            RoleConfigLib next = DBFManager.roleConfigLib.Data(lv + 1) as RoleConfigLib;
            if (next == null)
            {
                break;
            }
            exp -= row.Exp;
            lv++;
            if (next.Reward != null)
            {
                for (int i = 0; i < next.Reward.Length; i++)
                {
                    // Experience rewards are skipped, so giving rewards does not re-enter AddExp
                    // in the middle of this loop.
                    if (next.Reward[i] != null && next.Reward[i].ItemID > 0 && next.Reward[i].ItemID != GameBase.ITEM_EXP)
                    {
                        GiveItem(next.Reward[i].ItemID, next.Reward[i].Value);
                    }
                }
            }
            // Sent once for each level gained, so one large AddExp can send several level-ups.
            NetworkLib.instance.SendLvUp(uid);
            row = next;
        }
    }

    /// <summary>
    /// School points (contribution) earned in battle count towards this week's school score.
    /// </summary>
    public void AddPoint(int point)
    {
        // Points of 0 or less are ignored, so this can only raise the week's score.
        if (point > 0)
        {
            schoolScore += point;
        }
    }

    public void TutorialComplete(int id)
    {
        // Id 1 sets bit 0 and id 10 sets bit 9; the server is sent the id, not the bit index.
        tutorialFlag.SetFlagValue(1u, id - 1, 1);
        NetworkLib.instance.SendUpdateTeach(uid, id);
    }
    #endregion

    #region npc
    public static NpcInfo GetNpc(int charID)
    {
        if (ins == null)
        {
            return null;
        }
        // TryGetValue leaves npc null for a role not held, which every caller treats as "not
        // owned".
        NpcInfo npc = null;
        ins._npcs.TryGetValue(charID, out npc);
        return npc;
    }

    /// <summary>
    /// Gives the NPC at level 1 when not held, otherwise raises its level (up to
    /// ConfigLib.RoleMaxLv), and raises OnNpcLevelUp with levelUpID set.
    /// </summary>
    public static void NpcLevelUPClient(int charID)
    {
        // A newly given NPC starts with full stamina. At max level the method returns before
        // levelUpID is set or OnNpcLevelUp is raised.
        if (ins == null)
        {
            return;
        }
        NpcInfo npc = GetNpc(charID);
        if (npc == null)
        {
            npc = new NpcInfo();
            npc.roleID = charID;
            npc.lv = 1;
            npc.stamina = MaxStamina();
            npc.staminaTick = NLServerTime.time;
            ins._npcs[charID] = npc;
        }
        else if (AtMaxLevel(npc))
        {
            return;
        }
        else
        {
            npc.lv++;
        }
        // Run again because the working bonus is read from InStoreRoleLib by NPC level, and this
        // NPC's level may have changed.
        SetWorkingAry(workingAry);

        ins.levelUpID = charID;
        if (ins.OnNpcLevelUp != null)
        {
            ins.OnNpcLevelUp();
        }
    }

    /// <summary>
    /// The skill's base percent plus the power of each trained level.
    /// </summary>
    public static int GetSkillPower(int charID)
    {
        // For example, BasePercent 10 with trained powers [5, 5, 8] gives 28. An NPC not held gets
        // the base only.
        SkillLib skill = DBFManager.skillLib.Data(charID) as SkillLib;
        int power = skill != null ? skill.BasePercent : 0;
        NpcInfo npc = GetNpc(charID);
        if (npc != null)
        {
            for (int i = 0; i < npc.skillUpgradeList.Count; i++)
            {
                power += npc.skillUpgradeList[i];
            }
        }
        return power;
    }

    /// <summary>
    /// A computer opponent's skill power: the base percent plus the sure power of every upgrade
    /// its level allows.
    /// </summary>
    public static int GetSkillPower_Npc(int charID, int charLv)
    {
        // Reads rows charID*1000+1, +2 and so on until a row is missing or its RequireLV is above
        // charLv. For example, with charID 12 at level 5 and rows 12001 (RequireLV 1), 12002
        // (RequireLV 3) and 12003 (RequireLV 6), the first two count.
        SkillLib skill = DBFManager.skillLib.Data(charID) as SkillLib;
        int power = skill != null ? skill.BasePercent : 0;
        int key = charID * 1000 + 1;
        SkillUpgradeLib up = DBFManager.skillUpgradeLib.Data(key) as SkillUpgradeLib;
        while (up != null && up.RequireLV <= charLv)
        {
            SkillUpgradeIdxLib idx = DBFManager.skillUpgradeIdxLib.Data(up.EnsureUpgrade) as SkillUpgradeIdxLib;
            if (idx != null)
            {
                power += idx.PowerVal;
            }
            key++;
            up = DBFManager.skillUpgradeLib.Data(key) as SkillUpgradeLib;
        }
        return power;
    }

    public static bool CheckSelectNpc(int charID)
    {
        // True only for a held NPC that is not already selected.
        return ins != null && GetNpc(charID) != null && ins.charID != charID;
    }

    public static void SelectNpc(int charID)
    {
        // When ins is null GetNpc returns null, so ins.charID is never reached in that case.
        if (GetNpc(charID) != null)
        {
            ins.charID = charID;
        }
    }

    public static BuffInfo GetBuff(int buffType)
    {
        if (ins == null)
        {
            return null;
        }
        BuffInfo info = null;
        ins._buffs.TryGetValue(buffType, out info);
        return info;
    }

    /// <summary>
    /// Sets the NPCs at work and sums their InStoreRoleLib buffs by level.
    /// </summary>
    public static void SetWorkingAry(int[] ary)
    {
        // For example, two working NPCs at levels 2 and 4 give coinPer = CoinBuff(2) +
        // CoinBuff(4). Ids not held are skipped.
        workingAry = ary == null ? new int[0] : ary;
        WorkingBuffInfo buff = new WorkingBuffInfo();
        for (int i = 0; i < workingAry.Length; i++)
        {
            NpcInfo npc = GetNpc(workingAry[i]);
            if (npc == null)
            {
                continue;
            }
            InStoreRoleLib role = DBFManager.inStoreRoleLib.Data(npc.lv) as InStoreRoleLib;
            if (role != null)
            {
                buff.coinPer += role.CoinBuff;
                buff.scorePer += role.ScoreBuff;
            }
        }
        // A new object is assigned rather than the old one changed, so a reference taken earlier
        // keeps the old sums.
        workingBuff = buff;
    }

    static bool AtMaxLevel(NpcInfo npc)
    {
        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        // With no config row, or RoleMaxLv of 0 or less, no NPC is ever at max.
        return config != null && config.RoleMaxLv > 0 && npc.lv >= config.RoleMaxLv;
    }
    #endregion

    #region stamina
    public static bool CheckDelStamina(int charID, int value)
    {
        NpcInfo npc = GetNpc(charID);
        // False for an NPC not held; otherwise compares the current stamina directly, without
        // calling UpdateStamina first.
        return npc != null && npc.stamina >= value;
    }

    public static void DelStamina(int charID, int value)
    {
        NpcInfo npc = GetNpc(charID);
        if (npc == null || value <= 0)
        {
            return;
        }
        long now = NLServerTime.time;
        // A full NPC has no running timer, so the clock starts now. For example, with max 5 and
        // HPRecover 60 s, spending 2 from 5 leaves 3, and the next point arrives in 60 s. A partly
        // spent NPC keeps its running timer.
        if (npc.stamina >= MaxStamina())
        {
            npc.staminaTick = now;
        }
        // Clamped so stamina never goes negative when more is spent than held.
        npc.stamina = Math.Max(npc.stamina - value, 0);
        UpdateStamina(npc, now);
    }

    static int MaxStamina()
    {
        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        // 0 without a config row, which makes UpdateStamina treat every NPC as full.
        return config != null ? config.DefaultHP : 0;
    }

    static long StaminaInterval()
    {
        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        // Seconds times TimeSpan.TicksPerSecond (10,000,000), to match NLServerTime.time ticks.
        return config != null ? config.HPRecover * TimeSpan.TicksPerSecond : 0;
    }

    static void UpdateStamina(NpcInfo npc, long now)
    {
        int max = MaxStamina();
        long interval = StaminaInterval();
        // A full NPC, or one with no recovery interval, parks its timer at now with nothing
        // pending.
        if (npc.stamina >= max || interval <= 0)
        {
            npc.staminaTick = now;
            npc.nextStaminaTick = 0;
            return;
        }
        long elapsed = now - npc.staminaTick;
        // A start time in the future restarts the count from now instead of producing a negative
        // wait.
        if (elapsed < 0)
        {
            npc.staminaTick = now;
            elapsed = 0;
        }
        if (elapsed >= interval)
        {
            // For example, with an interval of 60 s, stamina 2 of 5 and 150 s elapsed, the gain is
            // 2, so stamina is 4, staminaTick moves forward 120 s and the next point is due in 30
            // s. Moving forward by whole intervals keeps the 30 s already earned.
            long gain = elapsed / interval;
            if (npc.stamina + gain >= max)
            {
                npc.stamina = max;
                npc.staminaTick = now;
                npc.nextStaminaTick = 0;
                return;
            }
            // The cast is safe here because stamina plus gain is below max.
            npc.stamina += (int)gain;
            npc.staminaTick += gain * interval;
            elapsed -= gain * interval;
        }
        npc.nextStaminaTick = interval - elapsed;
    }
    #endregion

    #region school
    public string GetSchoolName(int index)
    {
        // index is 0-based while ChallengeStageLib rows start at 1.
        ChallengeStageLib stage = DBFManager.challengeStageLib.Data(index + 1) as ChallengeStageLib;
        return stage != null ? stage.NAME : string.Empty;
    }

    /// <summary>
    /// The next school can be opened once its challenge has been played UpgradeTimes times.
    /// </summary>
    public bool CheckSchoolLvUp()
    {
        ChallengeStageLib next = DBFManager.challengeStageLib.Data(schoolLv + 1) as ChallengeStageLib;
        // False when there is no next row, so the last school can never be raised.
        return next != null && schoolChallengeCount >= next.UpgradeTimes;
    }

    public void SchoolLvUp()
    {
        // At the last school nothing changes and the challenge count is kept.
        if (DBFManager.challengeStageLib.Data(schoolLv + 1) == null)
        {
            return;
        }
        schoolLv++;
        schoolChallengeCount = 0;
        // Adds a pick only for the newly opened school; earlier picks stay.
        RandEveryDayStone();
    }

    /// <summary>
    /// Picks the day's stone NPC (a ChallengeNpcLib id) for each opened school not picked yet, by
    /// the weights of the school's Appear list, or any row when the list names none.
    /// </summary>
    public void RandEveryDayStone()
    {
        // A schoolLv of 0 or less gives an empty array. A lower schoolLv trims the array, and a
        // higher one picks for the new indexes only; for example, 2 picks with schoolLv 3 keeps
        // both and picks for school 3.
        int count = Math.Max(schoolLv, 0);
        int[] npcs = new int[count];
        object[] all = DBFManager.challengeNpcLib.GetList();
        for (int i = 0; i < count; i++)
        {
            npcs[i] = i < everyDayNpcs.Length ? everyDayNpcs[i] : RandDailyNpc(i + 1, all);
        }
        everyDayNpcs = npcs;
    }

    int RandDailyNpc(int stageID, object[] all)
    {
        List<int> ids = new List<int>();
        List<int> weights = new List<int>();
        int total = 0;
        ChallengeStageLib stage = DBFManager.challengeStageLib.Data(stageID) as ChallengeStageLib;
        if (stage != null && stage.Appear != null)
        {
            for (int i = 0; i < stage.Appear.Length; i++)
            {
                // Appear entries whose NPC matches no ChallengeNpcLib row, or whose weight is 0 or
                // less, are left out of the draw.
                int id = ChallengeNpcID(stage.Appear[i].NpcID, all);
                if (id > 0 && stage.Appear[i].Weight > 0)
                {
                    ids.Add(id);
                    weights.Add(stage.Appear[i].Weight);
                    total += stage.Appear[i].Weight;
                }
            }
        }
        if (ids.Count > 0)
        {
            // Random.Range with ints excludes the upper bound, so the roll lies in 0 to total-1.
            int index = NLToolLib.ToolLib.IndexByWeight(weights, UnityEngine.Random.Range(0, total));
            if (index >= 0)
            {
                return ids[index];
            }
        }
        // Without usable weights, any row is picked with equal chance, or 0 when the table is
        // empty.
        if (all.Length == 0)
        {
            return 0;
        }
        return (all[UnityEngine.Random.Range(0, all.Length)] as ChallengeNpcLib).GUID;
    }

    static int ChallengeNpcID(int npcID, object[] all)
    {
        // Taken as a row key when such a row exists. Otherwise the first row whose NpcID matches
        // gives its GUID, and -1 means no match.
        if (DBFManager.challengeNpcLib.Data(npcID) != null)
        {
            return npcID;
        }
        for (int i = 0; i < all.Length; i++)
        {
            ChallengeNpcLib row = all[i] as ChallengeNpcLib;
            if (row != null && row.NpcID == npcID)
            {
                return row.GUID;
            }
        }
        return -1;
    }
    #endregion

    #region expedition
    public static bool CheckIntoStage_Cost(int stageID)
    {
        AnabasisStageLib lib = DBFManager.teamPlayStageLib.Data(stageID) as AnabasisStageLib;
        // Only checks; nothing is deducted. An unknown stage is refused, and a RequireCoin of 0 or
        // less passes.
        return lib != null && CheckDelItem(GameBase.ITEM_COIN, lib.RequireCoin);
    }

    /// <summary>
    /// Every NPC of the player in the team (or the selected NPC when none is) has the stage's stamina.
    /// </summary>
    public static bool CheckIntoStage_Stamina(int stageID)
    {
        AnabasisStageLib lib = DBFManager.teamPlayStageLib.Data(stageID) as AnabasisStageLib;
        if (lib == null || ins == null)
        {
            return false;
        }
        List<int> chars = new List<int>();
        List<ExpeditionPlayer> team = ins.expeditionInfo.teamList;
        for (int i = 0; i < team.Count; i++)
        {
            // Own members are found by FBID equal to FB.UserId. For example, two own NPCs in the
            // team with RequireHp 2 must each hold at least 2 stamina.
            if (team[i] != null && team[i].FBID == FB.UserId)
            {
                chars.Add(team[i].charID);
            }
        }
        if (chars.Count == 0)
        {
            chars.Add(ins.charID);
        }
        for (int i = 0; i < chars.Count; i++)
        {
            if (!CheckDelStamina(chars[i], lib.RequireHp))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A stage is open when the player's level allows expeditions and the stage before it in its
    /// mode (1xxxx personal, 2xxxx team) has been passed.
    /// </summary>
    public bool CheckJoinStage(int stageID)
    {
        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        if (config != null && lv < config.ExpeditionCondition)
        {
            return false;
        }
        // For example, 10003 is personal stage 3 and is open once personalStage is at least 2;
        // 20001 is always open once the level allows. Other prefixes return true, and with no
        // config row the level check is skipped.
        int stage = stageID % 10000;
        switch (stageID / 10000)
        {
            case 1:
                return stage <= expeditionInfo.personalStage + 1;
            case 2:
                return stage <= expeditionInfo.teamStage + 1;
        }
        return true;
    }

    public bool CheckResetExpedition(ExpeditionType type)
    {
        // Same rule as Reset: the first reset is free. A missing price row or an ItemID of 0 or
        // less also allows the reset.
        if (expeditionInfo.resetTimes == 0)
        {
            return true;
        }
        ResetAnabasisLib.Item cost = GetResetCost(type, expeditionInfo.resetTimes);
        return cost == null || cost.ItemID <= 0 || CheckDelItem(cost.ItemID, cost.Value);
    }

    static ResetAnabasisLib.Item GetResetCost(ExpeditionType type, int resetTimes)
    {
        // For example, with rows 1 to 3 and resetTimes 5, row 6 is missing, so the last row sets
        // the price. Team reads the Multiple price and any other type reads Personal.
        ResetAnabasisLib lib = DBFManager.teamPlayResetLib.Data(resetTimes + 1) as ResetAnabasisLib;
        if (lib == null && DBFManager.teamPlayResetLib.Count > 0)
        {
            lib = DBFManager.teamPlayResetLib.Last as ResetAnabasisLib;
        }
        if (lib == null)
        {
            return null;
        }
        return type == ExpeditionType.Team ? lib.Multiple : lib.Personal;
    }

    /// <summary>
    /// Records the stage as passed and readies its treasure.
    /// </summary>
    public void PassTheStage(int stageID, ExpeditionType type)
    {
        // The passed count keeps its highest value, so replaying an earlier stage does not lower
        // progress. With type None nothing is recorded.
        int stage = stageID % 10000;
        Flag treasure = null;
        if (type == ExpeditionType.Personal)
        {
            expeditionInfo.personalStage = Math.Max(expeditionInfo.personalStage, stage);
            treasure = expeditionInfo.personalTreasure;
        }
        else if (type == ExpeditionType.Team)
        {
            expeditionInfo.teamStage = Math.Max(expeditionInfo.teamStage, stage);
            treasure = expeditionInfo.teamTreasure;
        }
        // Stage 3 uses bits 4 and 5. Only a closed treasure (0) becomes ready, so an opened one
        // (2) is never turned back.
        if (treasure != null && stage > 0 && treasure.GetFlagValue((stage - 1) * 2, 2) == 0)
        {
            treasure.SetFlagValue(1u, (stage - 1) * 2, 2);
        }
    }

    /// <summary>
    /// Pays the ContinueStageLib price for continuing a lost expedition battle.
    /// </summary>
    public bool KeepPlay(int keepPlayTimes)
    {
        // Priced by row keepPlayTimes+1, or the last row past the table. With no price it is free
        // and returns true; when the player cannot pay it returns false and takes nothing.
        ContinueStageLib lib = DBFManager.teamPlayContinueLib.Data(keepPlayTimes + 1) as ContinueStageLib;
        if (lib == null && DBFManager.teamPlayContinueLib.Count > 0)
        {
            lib = DBFManager.teamPlayContinueLib.Last as ContinueStageLib;
        }
        if (lib == null || lib.ItemID <= 0 || lib.Value <= 0)
        {
            return true;
        }
        if (!CheckDelItem(lib.ItemID, lib.Value))
        {
            return false;
        }
        DelItem(lib.ItemID, lib.Value);
        return true;
    }

    public bool IsValidTeamPos(int pos)
    {
        // Valid places are 0 to teamList.Count-1, so -1 (not in the team) is never valid.
        return pos >= 0 && pos < expeditionInfo.teamList.Count;
    }

    /// <summary>
    /// Puts one of the player's NPCs at a team place, moving it from its old place.
    /// </summary>
    public bool JoinTeam(int charID, int charLv, int pos)
    {
        NpcInfo npc = GetNpc(charID);
        if (!IsValidTeamPos(pos) || npc == null)
        {
            return false;
        }
        // An NPC moving from another place frees that place first, so it never holds two places.
        if (IsValidTeamPos(npc.teamPos) && npc.teamPos != pos)
        {
            expeditionInfo.teamList[npc.teamPos] = null;
            npc.teamPos = -1;
        }
        // Clears whoever holds the target place, own NPC or friend. If this same NPC was there,
        // its teamPos is set back to pos below.
        LeaveTeam(pos);

        SnatchStageLib lib = DBFManager.snatchStageLib.Data(charID) as SnatchStageLib;
        ExpeditionPlayer player = new ExpeditionPlayer();
        player.charID = charID;
        player.charLv = charLv;
        player.FBID = FB.UserId;
        player.playerName = shortPlayName;
        player.playerRank = lv;
        player.SkillPower = GetSkillPower(charID);
        // For example, BaseATK 50, GrowingATK 5 and charLv 4 give 50 + 3*5 = 65. charLv comes from
        // the caller, not from npc.lv.
        player.ATK = lib != null ? lib.BaseATK + (charLv - 1) * lib.GrowingATK : 0;

        expeditionInfo.teamList[pos] = player;
        npc.teamPos = pos;
        return true;
    }

    public void LeaveTeam(int pos)
    {
        if (!IsValidTeamPos(pos))
        {
            return;
        }
        ExpeditionPlayer player = expeditionInfo.teamList[pos];
        if (player == null)
        {
            return;
        }
        // Own members are told apart by FBID. An NPC's teamPos is cleared only if it still points
        // at this place.
        if (player.FBID == FB.UserId)
        {
            NpcInfo npc = GetNpc(player.charID);
            if (npc != null && npc.teamPos == pos)
            {
                npc.teamPos = -1;
            }
        }
        else
        {
            FriendData friend = null;
            if (player.FBID != null && friendList.TryGetValue(player.FBID, out friend))
            {
                friend.teamPos = -1;
            }
        }
        expeditionInfo.teamList[pos] = null;
    }

    public void ClearTeam()
    {
        // Slots are set to null rather than removed, so the list keeps TEAM_SIZE places.
        for (int i = 0; i < expeditionInfo.teamList.Count; i++)
        {
            expeditionInfo.teamList[i] = null;
        }
        foreach (NpcInfo npc in _npcs.Values)
        {
            npc.teamPos = -1;
        }
        foreach (FriendData friend in friendList.Values)
        {
            friend.teamPos = -1;
        }
    }

    /// <summary>
    /// The player's own NPCs in the team.
    /// </summary>
    public int GetCharCount()
    {
        int count = 0;
        List<ExpeditionPlayer> team = expeditionInfo.teamList;
        for (int i = 0; i < team.Count; i++)
        {
            // Empty places are skipped; only members whose FBID equals FB.UserId are counted.
            if (team[i] != null && team[i].FBID == FB.UserId)
            {
                count++;
            }
        }
        return count;
    }

    public int GetOtherPlayersCount()
    {
        int count = 0;
        List<ExpeditionPlayer> team = expeditionInfo.teamList;
        for (int i = 0; i < team.Count; i++)
        {
            // Empty places are not counted as other players.
            if (team[i] != null && team[i].FBID != FB.UserId)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// A personal expedition starts with one of the player's NPCs in the team; a team expedition
    /// with every place taken.
    /// </summary>
    public bool CheckGameStart()
    {
        if (GetCharCount() == 0)
        {
            return false;
        }
        if (expeditionInfo.type == ExpeditionType.Team)
        {
            // A team run needs every place filled, with 3 members for TEAM_SIZE 3. Personal and
            // None need only one own NPC.
            return GetCharCount() + GetOtherPlayersCount() >= expeditionInfo.teamList.Count;
        }
        return true;
    }
    #endregion

    #region sentences
    /// <summary>
    /// The lines a fighter says in battle: the NPC's talk (NpcTalkLib row of charID, the entry for
    /// targetCharID or else the general one; InLeft for side 0, InRight for side 1), with the
    /// player's own lines in their place when custom and written.
    /// </summary>
    public static void GetSentences(string[] sentences, int charID, int targetCharID, int side, bool custom, ref string sentence, ref string[] ansRight, ref string win)
    {
        // The outputs are cleared first, so with no talk row and no custom lines all three come
        // back empty.
        sentence = string.Empty;
        ansRight = new string[0];
        win = string.Empty;

        NpcTalkLib.TalkInfo talk = GetTalk(charID, targetCharID);
        if (talk != null)
        {
            sentence = side == 0 ? talk.InLeft : talk.InRight;
            ansRight = talk.Right;
            win = talk.Win;
        }

        if (!custom || sentences == null)
        {
            return;
        }
        if (sentences.Length > 0 && !string.IsNullOrEmpty(sentences[0]))
        {
            sentence = sentences[0];
        }
        List<string> right = new List<string>();
        // Slots 1 to 10 are gathered, skipping empty ones; for example, custom lines only in [0]
        // and [3] give the opening from [0], answers [[3]], and the win line from the talk row.
        for (int i = 1; i < sentences.Length && i < SENTENCE_COUNT - 1; i++)
        {
            if (!string.IsNullOrEmpty(sentences[i]))
            {
                right.Add(sentences[i]);
            }
        }
        if (right.Count > 0)
        {
            ansRight = right.ToArray();
        }
        if (sentences.Length >= SENTENCE_COUNT && !string.IsNullOrEmpty(sentences[SENTENCE_COUNT - 1]))
        {
            win = sentences[SENTENCE_COUNT - 1];
        }
    }

    static NpcTalkLib.TalkInfo GetTalk(int charID, int targetCharID)
    {
        NpcTalkLib lib = DBFManager.npcTalkLib.Data(charID) as NpcTalkLib;
        if (lib == null || lib.Talk == null || lib.Talk.Length == 0)
        {
            return null;
        }
        NpcTalkLib.TalkInfo general = null;
        for (int i = 0; i < lib.Talk.Length; i++)
        {
            // An exact target match wins even after a general entry was seen. The first ID -1
            // entry is the fallback, and otherwise the first entry is used.
            if (lib.Talk[i].ID == targetCharID)
            {
                return lib.Talk[i];
            }
            if (lib.Talk[i].ID == -1 && general == null)
            {
                general = lib.Talk[i];
            }
        }
        return general != null ? general : lib.Talk[0];
    }

    static string[] NewSentences()
    {
        string[] list = new string[SENTENCE_COUNT];
        for (int i = 0; i < list.Length; i++)
        {
            // Empty strings rather than null, so Length reads and IsNullOrEmpty checks on every
            // slot are safe.
            list[i] = string.Empty;
        }
        return list;
    }

    static void ReadSentences(JsonData data, string[] list)
    {
        if (data == null || !data.IsArray)
        {
            return;
        }
        // Entries past list.Length are ignored, and slots past the JSON array keep their values.
        for (int i = 0; i < data.Count && i < list.Length; i++)
        {
            list[i] = data[i] != null ? data[i].ToString() : string.Empty;
        }
    }
    #endregion

    #region helpers
    static List<ExpeditionPlayer> NewTeamList()
    {
        List<ExpeditionPlayer> list = new List<ExpeditionPlayer>();
        for (int i = 0; i < TEAM_SIZE; i++)
        {
            // Filled with nulls so every index below TEAM_SIZE exists and can be assigned.
            list.Add(null);
        }
        return list;
    }

    string PrefKey(string name)
    {
        // For example, "LastUpdateData" becomes "LastUpdateData_" plus uid, so each player keeps
        // separate saved values.
        return name + "_" + uid;
    }

    static bool Has(JsonData data, string key)
    {
        // A key holding JSON null counts as missing, so the Read helpers return their defaults for
        // it.
        return data != null && data.IsObject && data.Keys.Contains(key) && data[key] != null;
    }

    static string ReadString(JsonData data, string key, string def)
    {
        return Has(data, key) ? data[key].ToString() : def;
    }

    static int ReadInt(JsonData data, string key, int def)
    {
        int value;
        // Parses the value's text, so "12" reads as 12 while "12.5" or an out-of-range number
        // gives the default.
        return Has(data, key) && int.TryParse(data[key].ToString(), out value) ? value : def;
    }

    static long ReadLong(JsonData data, string key, long def)
    {
        long value;
        // Same as ReadInt but with long range, so values above int.MaxValue still parse.
        return Has(data, key) && long.TryParse(data[key].ToString(), out value) ? value : def;
    }
    #endregion
}
