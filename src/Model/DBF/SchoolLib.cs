/*
 * Row with a Type, a Name and a Pic string; the strings are empty by default.
 */
namespace Model.DBF
{
	public class SchoolLib : DBFItemBase
	{
		public int Type;
		public string Name=string.Empty;
		/// <summary>
		/// 图片资源名称
		/// </summary>
		public string Pic=string.Empty;
	}
}
