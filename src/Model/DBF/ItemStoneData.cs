/*
 * Item row built on ItemNpcData, adding a Protection item that starts null.
 */
namespace Model.DBF
{
	public class ItemStoneData : ItemNpcData
	{
		public class ProtectionInfo
		{
			public int Value;
			public int ItemID=-1;
		}
		/// <summary>
		/// 保护结构
		/// </summary>
		public ProtectionInfo Protection;
	}
}
