/*
 * Row holding a single StoreCell integer, which is 0 when unset.
 */
namespace Model.DBF
{
	public class InStoreConfLib : DBFItemBase
	{
		public int StoreCell;
	}
}
