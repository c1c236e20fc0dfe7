/*
 * Base class for the row types here; GUID stays -1 until it is assigned.
 */
namespace Model.DBF
{
	public class DBFItemBase
	{
		public int GUID=-1;
	}
}
