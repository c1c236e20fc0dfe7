/*
 * Difficulty row made of integer arrays, a time limit and Rate/Value pairs. The int arrays start
 * null; only DegreeRate is created, as an empty array.
 */
namespace Model.DBF
{
	/// <summary>
	/// 难度值
	/// </summary>
	public class DiffcultLib : DBFItemBase
	{
		public int[] Degree;
		public int[] CorrectRate;
		public int[] ResponseRange;
		public int[] LvRange;
		public int[] SkillLvRange;
		public int[] BuffRange;
		/// <summary>
		/// 题目时间限制
		/// </summary>
		public int TimeLimit;
		public int[] Match;
		public DiffcultRate[] DegreeRate=new DiffcultRate[0];
		public class DiffcultRate
		{
			public int Rate;
			public int Value;
		}
	}
}
