/*
 * Row holding talk entries; each entry has an ID, InLeft, InRight, a Right string list and Win,
 * all non-null by default.
 */
namespace Model.DBF
{
	/// <summary>
	/// NPC喊话
	/// </summary>
	public class NpcTalkLib : DBFItemBase
	{
		public TalkInfo[] Talk=new TalkInfo[0];
		public class TalkInfo
		{
			public int ID=-1;
			public string InLeft=string.Empty;
			public string InRight=string.Empty;
			public string[] Right=new string[0];
			public string Win=string.Empty;
		}
	}
}
