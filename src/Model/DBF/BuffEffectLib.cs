/*
 * Buff effect row holding a level, required level, duration, type and value, plus a required item
 * list and one Immediate item.
 */
namespace Model.DBF
{
	/// <summary>
	/// Buff效果表
	/// </summary>
	public class BuffEffectLib : DBFItemBase
	{
		public int Lv;
		public int RequireLv;
		/// <summary>
		/// 时间
		/// </summary>
		public int Time;
		/// <summary>
		/// Buff类型
		/// </summary>
		public int Type;
		/// <summary>
		/// Require and Immediate both start null; only the ItemID inside ItemInfo defaults to -1.
		/// </summary>
		public ItemInfo[] Require;
		public ItemInfo Immediate;
		public class ItemInfo
		{
			public int Value;
			public int ItemID=-1;
		}
		/// <summary>
		/// Buff效果值
		/// </summary>
		public int BuffValue;
		
	}
}
