/*
 * Row giving a category Name and an integer Weight.
 */
namespace Model.DBF
{
	/// <summary>
	/// 题目分类名
	/// </summary>
	public class QuestionTypeLib : DBFItemBase
	{
		public int Weight;
		public string Name=string.Empty;
	}
}
