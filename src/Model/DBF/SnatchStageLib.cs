/*
 * Companion (NPC) row: name, attack BaseATK + GrowingATK per level, the stone items Require (-1 for
 * an empty slot) and the looks by level. Each Act entry applies from its Lv up: the last entry whose
 * Lv is not above the asked level gives the model name (GetNpcAct, e.g. "Npc001", used as
 * "NpcPrefabs/Npc001_Ani") and the head sprite (GetNpcHeadAct). Level 0 is a companion not owned.
 */
namespace Model.DBF
{
	/// <summary>
	/// 角色
	/// </summary>
	public class SnatchStageLib : DBFItemBase
	{
		public string NAME=string.Empty;
		public int BaseATK;
		public int GrowingATK;
		/// <summary>
		/// 所需宝石，-1 为空
		/// </summary>
		public int[] Require=new int[0];
		public ActInfo[] Act=new ActInfo[0];
		public class ActInfo
		{
			public int Lv;
			public string Model=string.Empty;
			public string Head=string.Empty;
		}

		public string GetNpcAct(int lv)
		{
			ActInfo info=GetActInfo(lv);
			return info==null ? string.Empty : info.Model;
		}

		public string GetNpcHeadAct(int lv)
		{
			ActInfo info=GetActInfo(lv);
			return info==null ? string.Empty : info.Head;
		}

		/// <summary>
		/// Act lists its entries by rising Lv; a level below the first entry takes the first one.
		/// </summary>
		ActInfo GetActInfo(int lv)
		{
			if(Act.Length==0)
			{
				return null;
			}
			ActInfo found=Act[0];
			for(int i=1;i<Act.Length;i++)
			{
				if(Act[i].Lv<=lv)
				{
					found=Act[i];
				}
			}
			return found;
		}
	}
}
