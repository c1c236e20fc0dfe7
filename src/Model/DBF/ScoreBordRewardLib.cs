/*
 * Row with a rank Range and a Reward array. Both Range bounds default to -1, and Reward starts as
 * three null slots, not three items.
 */
namespace Model.DBF
{
	/// <summary>
	/// 记分板奖励范围
	/// </summary>
	public class ScoreBordRewardLib : DBFItemBase
	{
		public RankRange Range=new RankRange();
		public class RankRange
		{
			public int Min=-1;
			public int Max=-1;
		}
		/// <summary>
		/// 奖励物品
		/// </summary>
		public Item[] Reward=new Item[3];
		public class Item
		{
			public int ItemID;
			public int Value;
		}
	}
}
