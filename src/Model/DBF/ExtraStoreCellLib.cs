/*
 * Row naming an ItemID and a Value, both 0 when unset.
 */
namespace Model.DBF
{
	/// <summary>
	/// 额外商店购买
	/// </summary>
	public class ExtraStoreCellLib : DBFItemBase
	{
		public int ItemID;
		public int Value;
	}
}
