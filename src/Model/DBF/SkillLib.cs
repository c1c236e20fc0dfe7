/*
 * Skill row with a type, a description, per-link effects and base values. Type defaults to 1,
 * matching SkillType.Type1. GetLinkInfo turns a link count into one Link entry.
 */
using UnityEngine;
namespace Model.DBF
{
	public class SkillLib : DBFItemBase
	{
		/// <summary>
		/// 技能类型（官方实验内部版本定义）
		/// </summary>
		public enum SkillType
		{
			Type1=1,
			/// <summary>
			/// 显示金币变动信息
			/// </summary>
			Type2=2,
			/// <summary>
			/// 判断速连奖励[快速作出判断获得的速连奖励]
			/// </summary>
			Type3=3,
			/// <summary>
			/// 判断速连累积[快速作出判断获得的速连奖励累计]
			/// </summary>
			Type4=4,
			/// <summary>
			/// 浪费行为判断得分[一种行为类型，核实为浪费的判断]
			/// </summary>
			Type5=5,
			/// <summary>
			/// 警告行为判断得分[一种行为类型，核实为警告的判断]
			/// </summary>
			Type6=6,
			/// <summary>
			/// 正确行为判断得分[一种行为类型，核实为正确的判断]
			/// </summary>
			Type7=7,
			/// <summary>
			/// 技能升级专用，NPC解锁[技能升级追加的高级NPC解锁]
			/// </summary>
			Type8=8

		}
		public int Type=1;
		public string Desc=string.Empty;
		public class LinkInfo
		{
			public string Name=string.Empty;
			public int Effect=1;
		}
		/// <summary>
		/// 技能流派触发 ，效果描述
		/// </summary>
		public LinkInfo[] Link;
		/// <summary>
		/// 基础判断
		/// </summary>
		public int BasePercent;
		public int Compute;
		public int Flag;
		/// <summary>
		/// 取对应流派效果
		/// </summary>
		/// <returns>对应流派效果</returns>
		/// <param name="linkCount">连接数</param>
		public SkillLib.LinkInfo GetLinkInfo(int linkCount)
		{
			// Counts are 1-based: linkCount 1 reads Link[0], and with three entries linkCount 3
			// reads Link[2], while 0 or 4 returns null.
			int idx= linkCount -1;
			// Link has no initializer, so reading Length here fails if the row was loaded without
			// it; callers must also handle the null returned for out-of-range counts.
			if(idx<0 || idx>=Link.Length)
			{
				return null;
			}
			return Link[idx];
		}
	}
}
