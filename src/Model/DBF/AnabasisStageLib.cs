/*
 * Stage row joining entry requirements, a nested boss description, score, loss experience and two
 * item lists, Reward and Box. The nested objects, arrays and strings are all created non-null, so
 * a row whose loader leaves them untouched can be iterated and shown without null checks.
 */
namespace Model.DBF
{
	/// <summary>
	/// 远征关卡
	/// </summary>
	public class AnabasisStageLib : DBFItemBase
	{
		/// <summary>
		/// 该声望通过需求
		/// </summary>
		public int RequireCoin;
		/// <summary>
		/// 消耗HP
		/// </summary>
		public int RequireHp;
		/// <summary>
		/// boss信息
		/// </summary>
		public BossInfo Boss=new BossInfo();
		public string NAME=string.Empty;
		public int Degree=1;
		/// <summary>
		/// 积分
		/// </summary>
		public int Score;
		/// <summary>
		/// 本关卡失败经验
		/// </summary>
		public int LoseExp;
		/// <summary>
		/// 奖励物品
		/// </summary>
		public Item[] Reward=new Item[0];
		public Item[] Box=new Item[0];
		public class Item
		{
			public int Value;
			public int ItemID=-1;
		}
		public class BossInfo
		{
			public int HP;
			public int ATK;
			public int SkillID;
			public string Clothing=string.Empty;
			public string Head=string.Empty;
			public int Talk=1;
			public string NPCName=string.Empty;
			public int LV=1;
			public int RoundsAttack=1;
			
		}
	}
}
