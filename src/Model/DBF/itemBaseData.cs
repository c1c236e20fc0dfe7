/*
 * Common item row fields; ItemBase and ItemFactory read Name and Type from it.
 */
namespace Model.DBF
{
	public class ItemBaseData : DBFItemBase
	{
		public int Type;
		public string Name;
		public int Flag;
		public string Act="-1";
	}
}
