/*
 * Row holding a Reward array that stays null until the loader fills it.
 */
namespace Model.DBF
{
	/// <summary>
	/// 登录奖励
	/// </summary>
	public class LoginRewardLib : DBFItemBase
	{
		public RewardInfo[] Reward;
		public class RewardInfo
		{
			public int Value;
			public int ItemID=-1;
		}
	}
}
