/*
 * Row holding one RequireItem pair, created up front with ItemID -1.
 */
namespace Model.DBF
{
	/// <summary>
	/// 对应DBF表 鹰眼功能花费
	/// </summary>
	public class SnatchCostLib : DBFItemBase
	{
		public RequireInfo RequireItem=new RequireInfo();
		public class RequireInfo
		{
			public int Value;
			public int ItemID=-1;
		}
	}
}
