/*
 * Row holding a single Pay item, which starts null until loaded.
 */
namespace Model.DBF
{
	public class BuyBattleCountLib : DBFItemBase
	{
		public ItemInfo Pay;
		public class ItemInfo
		{
			public int Value;
			public int ItemID=-1;
		}
	}
}
