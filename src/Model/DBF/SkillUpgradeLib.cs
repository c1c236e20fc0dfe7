/*
 * Skill upgrade row giving a required level, an NpcID, several ItemInfo cost pairs, weighted
 * random upgrade entries and a guaranteed-upgrade count. Pay, EnsuerPay, Rollback and ToZero are
 * created up front; RandUpgrade stays null until loaded.
 */
namespace Model.DBF
{
	/// <summary>
	/// 技能园Nup关卡点击收费表
	/// </summary>
	public class SkillUpgradeLib : DBFItemBase
	{
		/// <summary>
		/// 需求级别
		/// </summary>
		public int RequireLV;
		/// <summary>
		/// 对应解锁NPC[低级转高级增加的NPC]
		/// </summary>
		public int NpcID;
		/// <summary>
		/// 保底消费
		/// </summary>
		public ItemInfo Pay=new ItemInfo();
		public ItemInfo EnsuerPay=new ItemInfo();
		/// <summary>
		/// 随机水平判断
		/// </summary>
		public RandUpgradeInfo[] RandUpgrade;
		public class RandUpgradeInfo
		{
			public int Idx;
			public int Weight;
		}
		/// <summary>
		/// 保底次数
		/// </summary>
		public int EnsureUpgrade;
		public ItemInfo Rollback=new ItemInfo();
		public ItemInfo ToZero=new ItemInfo();
		public class ItemInfo
		{
			public int ItemID;
			public int Value;
		}
	}
}
