/*
 * Table row giving an activity's start time, end time and effect flag.
 */
namespace Model.DBF
{
	/// <summary>
	/// 远征活动
	/// </summary>
	public class AnabasisActivityLib : DBFItemBase
	{
		public int StartTime;
		public int EndTime;
		/// <summary>
		/// 0: 无效果 1: 代表增加匹配 2:代表设置时间限制
		/// </summary>
		public int Flag;
	}
}
