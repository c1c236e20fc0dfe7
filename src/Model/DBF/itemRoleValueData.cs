/*
 * Item row that adds Max, defaulting to 1, and ClientVar, defaulting to an empty string.
 */
namespace Model.DBF
{
	public class ItemRoleValueData : ItemBaseData
	{
		public int Max=1;
		public string ClientVar=string.Empty;
	}
}
