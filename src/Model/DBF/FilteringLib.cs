/*
 * Row holding one String entry, which is empty rather than null by default.
 */
namespace Model.DBF
{
	public class FilteringLib : DBFItemBase
	{
		public string String=string.Empty;
	}
}
