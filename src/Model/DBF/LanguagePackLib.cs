/*
 * Row holding one Content string, which is empty rather than null by default.
 */
namespace Model.DBF
{
	/// <summary>
	/// 语言包表
	/// </summary>
	public class LanguagePackLib : DBFItemBase
	{
		public string Content=string.Empty;
	}
}
