/*
 * Pairs an integer ID set by the constructor with a status starting at -1.
 */
namespace GamePlay
{
    public class TTTData
    {
		public int ID = 1;
		public int status = -1;
		
		public TTTData(int id)
		{
			ID = id;
		}
	}
}
