/*
 * Buff table row with a display name, level and tip; BuffType numbers types 1 to 10.
 */
namespace Model.DBF
{
	/// <summary>
	/// 游戏buff相关托 表
	/// </summary>
	public class BuffTabelLib : DBFItemBase
	{
		public string Name=string.Empty;
		public int Lv=1;
		public string Tip=string.Empty;
		public enum BuffType
		{
			Type1=1,
			Type2=2,
			Type3=3,
			Type4=4,
			Type5=5,
			Type6=6,
			Type7=7,
			Type8=8,
			Type9=9,
			Type10=10
		}
	}
}
