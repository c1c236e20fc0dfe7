/*
 * Announcement row with a title, content, a time window kept as strings, and an optional reward
 * list.
 */
namespace Model.DBF
{
	/// <summary>
	/// 游戏公告
	/// </summary>
	public class AnnouncementLib : DBFItemBase
	{
		/// <summary>
		/// 奖励是否具有
		/// </summary>
		public int RewardFlag;
		/// <summary>
		/// Unlike the string fields, Reward has no initializer and stays null until the loader
		/// fills it.
		/// </summary>
		public RewardInfo[] Reward;
		public class RewardInfo
		{
			public int Value;
			public int ItemID=-1;
		}
		/// <summary>
		/// 类型,如果类型为1是，每日不同
		/// </summary>
		public int Type;
		public string StartTime=string.Empty;
		public string EndTime=string.Empty;
		/// <summary>
		/// 格式：10:00
		/// </summary>
		public string Time=string.Empty;
		public string Title=string.Empty;
		public string Content=string.Empty;
	}
}
