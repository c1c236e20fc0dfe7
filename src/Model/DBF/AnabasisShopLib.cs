/*
 * Shop row in which PayItem, ItemID and Value default to -1 when unset.
 */
namespace Model.DBF
{
	/// <summary>
	/// 探险系统商店 dbf对应类
	/// </summary>
	public class AnabasisShopLib : DBFItemBase
	{	
		public int Pay;
		public int PayItem=-1;
		public int ItemID=-1;
		public int Value=-1;
	}
}
