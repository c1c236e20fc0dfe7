// Server stand-in: one player account as the game server keeps it in memory.
using System;
using System.Collections.Generic;

public class ServerAccount
{
	public class Role
	{
		public int roleId;
		public int lv = 1;
		public int stamina;
		/// <summary>
		/// Unix seconds from which the running stamina point is counted.
		/// </summary>
		public long staminaTime;
		/// <summary>
		/// The trained SkillUpgradeIdxLib ids, in order.
		/// </summary>
		public List<int> skill = new List<int>();
	}

	public string uid;
	public string pwd;
	public string name;
	public string connectId = "0";
	public int source;
	public int schoolId = 1;
	public int lv = 1;
	public int exp;
	public long coin;
	public long gold;
	public int nowRole;
	public int stageTotal;
	public int stageWin;
	/// <summary>
	/// Schools opened (the school level), and the challenges played at the next one.
	/// </summary>
	public int stageCount;
	public int stageChallenge;
	/// <summary>
	/// This week's school score; last week's school, score and reward (ScoreBordRewardLib, -1 none) are answered once by lastRankingBoard.
	/// </summary>
	public long score;
	public int lastSchool;
	public long lastScore;
	public int lastReward = -1;
	public int extraStoreCell;
	public int friendBattle;
	public int adReward;
	public long teach;
	public string[] sentences = new string[12];
	public Dictionary<int, Role> roles = new Dictionary<int, Role>();
	/// <summary>
	/// Items other than coin, gold, exp, stamina and points (stones and the rest), by id.
	/// </summary>
	public Dictionary<int, long> items = new Dictionary<int, long>();
	/// <summary>
	/// Buff levels by buff type, and the buff being trained (0 when none).
	/// </summary>
	public Dictionary<int, int> buffs = new Dictionary<int, int>();
	public int buffTraining;
	public long buffStart;
	public int[] storeRoles = new int[0];

	public int point;
	public int personalStage;
	public int teamStage;
	public int resetTimes;
	public long personalTreasure;
	public long teamTreasure;
	/// <summary>
	/// The expedition stage entered, its companions and the continues bought.
	/// </summary>
	public int anabasisStage;
	public int anabasisActive;
	public int keepTimes;

	/// <summary>
	/// The challenge entered: gate, mode, the stone at stake (-1 none) and whether it is protected.
	/// </summary>
	public int challengeStage;
	public int challengeMode;
	public int betStone = -1;
	public bool betProtected;

	/// <summary>
	/// The local date of the last daily refresh, the login day count and today's claim.
	/// </summary>
	public DateTime lastDay;
	public int loginDay;
	public bool loginReward;
	public List<int> annRewardLog = new List<int>();
	/// <summary>
	/// Unix seconds of the last daily refresh, and DateTime ticks of the last bank reward.
	/// </summary>
	public long dailyUpdate;
	public long bankUpdate;

	public string inviteUid = "0";
	public int inviteTotal;
	public int inviteLogin;
	public List<int> inviteReward = new List<int>();
	public List<int> firstReward = new List<int>();

	public ServerAccount()
	{
		for (int i = 0; i < sentences.Length; i++)
			sentences[i] = string.Empty;
	}
}
