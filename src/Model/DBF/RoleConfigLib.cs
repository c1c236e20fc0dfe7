/*
 * Row with Exp, HP and a Reward array that starts null.
 */
namespace Model.DBF
{
	public class RoleConfigLib : DBFItemBase
	{
		public int Exp;
		public int HP;
		public RewardInfo[] Reward;
		public class RewardInfo
		{
			public int Value;
			public int ItemID=-1;
		}
	}
}
