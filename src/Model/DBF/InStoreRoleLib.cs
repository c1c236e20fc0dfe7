/*
 * Row with two integers, CoinBuff and ScoreBuff, both defaulting to 0.
 */
namespace Model.DBF
{
	public class InStoreRoleLib : DBFItemBase
	{
		public int CoinBuff;
		public int ScoreBuff;
	}
}
