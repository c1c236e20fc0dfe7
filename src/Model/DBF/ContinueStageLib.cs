namespace Model.DBF
{
	/// <summary>
	/// 续费活动 dbf表
	/// </summary>
	public class ContinueStageLib : DBFItemBase
	{
		/// <summary>
		/// 道具类型
		/// </summary>
		public int ItemID=-1;
		/// <summary>
		/// 数量
		/// </summary>
		public int Value=-1;
	}
}
