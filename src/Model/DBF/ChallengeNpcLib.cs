/*
 * Row pairing a name with NpcID and ItemID, both defaulting to -1.
 */
namespace Model.DBF
{
	public class ChallengeNpcLib : DBFItemBase
	{
		public string Name=string.Empty;
		public int NpcID=-1;
		public int ItemID=-1;
	}
}
