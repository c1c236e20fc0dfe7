// Stands in for OpenIAB's OnePF.Purchase: a store receipt for one bought SKU.
namespace OnePF
{
	public class Purchase
	{
		public string ItemType { get; internal set; }
		public string OrderId { get; internal set; }
		public string Sku { get; internal set; }
		public string Token { get; internal set; }
		public string AppstoreName { get; internal set; }

		public override string ToString()
		{
			return "SKU:" + Sku + ";orderId:" + OrderId + ";appstore:" + AppstoreName;
		}
	}
}
