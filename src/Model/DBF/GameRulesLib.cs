/*
 * Row pairing Sign and Content strings, both empty rather than null by default.
 */
namespace Model.DBF
{
	public class GameRulesLib : DBFItemBase
	{
		public string Sign=string.Empty;
		public string Content=string.Empty;
	}
}
