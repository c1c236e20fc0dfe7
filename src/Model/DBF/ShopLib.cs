/*
 * Shop row pairing an item grant with a pay item and its cost, plus sale flags and a SkuID.
 */
namespace Model.DBF
{
	public class ShopLib : DBFItemBase
	{
		public int Type;
		public int ItemID;
		public int Value;
		public int PayItem;
		public int Pay;
		/// <summary>
		/// 是否第一次显示
		/// </summary>
		public int OnSale;
		public int FirstReward;
		public string SkuID=string.Empty;
	}
}
