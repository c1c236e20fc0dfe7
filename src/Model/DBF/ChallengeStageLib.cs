/*
 * Challenge stage row carrying difficulty, the sweep requirement and rewards, weighted NPC
 * appearance entries, and win, lose and tie experience. GetGameExp maps a match result code onto
 * the Exp block.
 */
namespace Model.DBF
{
	public class ChallengeStageLib : DBFItemBase
	{
		/// <summary>
		/// 关卡难度（系数为1）
		/// </summary>
		public int Degree;
		public string NAME=string.Empty;
		public int BossDegree;
		/// <summary>
		/// 关卡最高评定
		/// </summary>
		public int Star;
		/// <summary>
		/// 扫荡需求道具
		/// </summary>
		public Require RequireItem=new Require();
		public int UpgradeTimes;
		/// <summary>
		///  扫荡回报( 干掉一个玩家得到的分数 * UpgradeTimes )
		/// </summary>
		public int Score;
		/// <summary>
		/// NPC出场配置权重( 随机用)
		/// </summary>
		public GateInfo[] Appear=new GateInfo[0];
		/// <summary>
		/// 扫荡回报
		/// </summary>
		public GetItemInfo[] UpgradeRwd=new GetItemInfo[0];
		public class Require
		{
			public int Value;
			public int ItemID=-1;
		}
		public class GetItemInfo
		{
			public int Value;
			public int ItemID=-1;
		}
		public class GateInfo
		{
			public int Weight;
			public int NpcID=-1;
		}
		public int BOSS;
		/// <summary>
		/// 活动名称
		/// </summary>
		public string Act=string.Empty;
		/// <summary>
		/// Exp has no initializer, so GetGameExp dereferences null if the row was loaded without
		/// it; fill Exp before calling.
		/// </summary>
		public ExpInfo Exp;
		public class ExpInfo
		{
			public int Win;
			public int Lose;
			public int Tie;
		}
		/// <summary>
		/// 获得游戏经验
		/// </summary>
		public int GetGameExp(int result)
		{
			int gameExp=0;
			// Code 0 gives Exp.Lose, 1 gives Exp.Win and 2 gives Exp.Tie; any other code matches
			// no case and returns the initial 0, so result 3 yields 0.
			switch(result)
			{
				case 0:
					gameExp=Exp.Lose;
					break;
				case 1:
					gameExp=Exp.Win;
					break;
				case 2:
					gameExp=Exp.Tie;
					break;
			}

			return gameExp;
		}
	}
}
