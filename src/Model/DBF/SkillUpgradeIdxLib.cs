namespace Model.DBF
{
	/// <summary>
	/// 技能升级随机指引其
	/// </summary>
	public class SkillUpgradeIdxLib : DBFItemBase
	{
		/// <summary>
		/// 技能水平
		/// </summary>
		public int PowerVal;
	}
}
