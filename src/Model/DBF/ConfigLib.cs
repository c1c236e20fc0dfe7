/*
 * Settings row for global game values: starting currencies and HP, level caps, costs, free counts,
 * tutorial grants, ad conditions and feature unlock levels. Several caps and conditions default to
 * 1 rather than 0. The nested info objects are created inline, except lotteryRole, which stays
 * null until the loader sets it.
 */
namespace Model.DBF
{
	public class ConfigLib : DBFItemBase
	{
		/// <summary>
		/// 默认金币数量
		/// </summary>
		public int DefaultCoin;
		/// <summary>
		/// 默认钻石数量
		/// </summary>
		public int DefaultGold;
		/// <summary>
		/// 默认体力值
		/// </summary>
		public int DefaultHP;
		/// <summary>
		/// Npc最大级别
		/// </summary>
		public int MaxLv=1;
		/// <summary>
		/// 默认角色解锁
		/// </summary>
		public int DefaultRole;
		/// <summary>
		/// 角色最大等级
		/// </summary>
		public int RoleMaxLv;
		/// <summary>
		/// 技能最大级别
		/// </summary>
		public int SkillLv=1;
		/// <summary>
		/// 抽奖花费
		/// </summary>
		public ItemInfo lotteryRole;
		/// <summary>
		/// 金币（game）转化为游戏金币的比例
		/// </summary>
		public int Gold2Coin;
		/// <summary>
		/// 免费挑战场次
		/// </summary>
		public int FreeChallengeCount;
		/// <summary>
		/// 免费好友邀请场次
		/// </summary>
		public int FreeFriendBattle;
		/// <summary>
		/// 最大邀请人数
		/// </summary>
		public int MaxInviteCount;
		/// <summary>
		/// 教学关卡获得金币数量
		/// </summary>
		public int TeachStageCoin;
		public int TeachStageExp;
		/// <summary>
		/// 回复HP的指引
		/// </summary>
		public int HPRecover=1;
		/// <summary>
		/// 拾取队形得分上限
		/// </summary>
		public int ScoreLimit;
		/// <summary>
		/// 广告条件
		/// </summary>
		public AdConditionInfo AdCondition=new AdConditionInfo();
		/// <summary>
		/// Both AdConditionInfo values are plain ints that default to 0 when the table omits them.
		/// </summary>
		public class AdConditionInfo
		{
			public int Value;
			public int PayTimes;
		}
		/// <summary>
		/// 同时观看同一视频广告的最大次数
		/// </summary>
		public int AdRewardMax;
		/// <summary>
		/// 重置记录道具
		/// </summary>
		public ItemInfo ResetRecord=new ItemInfo();
		/// <summary>
		/// 远征开启需求
		/// </summary>
		public int ExpeditionCondition=1;
		/// <summary>
		/// 商店开启等级
		/// </summary>
		public int InStoreCondition=1;
		/// <summary>
		/// ItemInfo adds DirectPrice to the usual ItemID and Value pair, and ItemID defaults to -1.
		/// </summary>
		public class ItemInfo
		{
			public int Value;
			public int ItemID=-1;
			public int DirectPrice;
		}
	}
}
