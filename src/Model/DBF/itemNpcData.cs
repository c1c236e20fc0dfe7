/*
 * Item row that extends ItemBaseData with an NpcID field.
 */
namespace Model.DBF
{
	public class ItemNpcData : ItemBaseData
	{
		public int NpcID;
	}
}
