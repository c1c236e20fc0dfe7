/*
 * Row holding a name, RequestNum, a FirstReward pair created up front, and another ItemID and
 * Value pair.
 */
namespace Model.DBF
{
	public class InvietLib : DBFItemBase
	{
		public string Name=string.Empty;
		public int RequestNum;
		public ItemInfo FirstReward=new ItemInfo();
		public int ItemID;
		public int Value;
		public class ItemInfo
		{
			public int ItemID;
			public int Value;
		}
	}
}
