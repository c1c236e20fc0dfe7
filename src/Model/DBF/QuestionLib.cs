/*
 * Question row with a type, catalog, difficulty, question text, four option strings, correct and
 * response ranges, and an author. Type defaults to 2, which matches QuestionType.Choose. The text
 * fields default to the string "-1" rather than to an empty string.
 */
namespace Model.DBF
{
	public class QuestionLib : DBFItemBase
	{
		public enum QuestionType
		{
			YorN=1,
			Choose=2,
			Sort=3,
		}
		/// <summary>
		/// 题目类型
		/// </summary>
		public int Type=2;
		/// <summary>
		/// 题目分类ID ( 文化数学 等 ) 
		/// </summary>
		public int Catalog=1;
		/// <summary>
		/// 题目难度 
		/// </summary>
		public int Difficult=1;
		public string Question="-1";
		public string Option1="-1";
		public string Option2="-1";
		public string Option3="-1";
		public string Option4="-1";
		public int[] CorrectRange=new int[0];
		public int[] ResponseRange=new int[0];
		public string Author="-1";
	}
}
