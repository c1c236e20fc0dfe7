/*
 * Row holding two costs, Personal and Multiple, each an Item created up front with ItemID -1.
 */
namespace Model.DBF
{
	/// <summary>
	/// 重置远征探险相关DBF托
	/// </summary>
	public class ResetAnabasisLib : DBFItemBase
	{
		/// <summary>
		/// 单人重置消耗
		/// </summary>
		public Item Personal=new Item();
		/// <summary>
		/// 多人重置消耗
		/// </summary>
		public Item Multiple=new Item();
		public class Item
		{
			public int Value;
			public int ItemID=-1;
		}
		
	}
}
