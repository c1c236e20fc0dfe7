// Stands in for OpenIAB's OnePF.Inventory: the purchases the store still holds (owned, not consumed).
using System.Collections.Generic;

namespace OnePF
{
	public class Inventory
	{
		private readonly Dictionary<string, Purchase> _purchases;

		internal Inventory(Dictionary<string, Purchase> purchases)
		{
			_purchases = purchases;
		}

		public Purchase GetPurchase(string sku)
		{
			Purchase purchase;
			return _purchases.TryGetValue(sku, out purchase) ? purchase : null;
		}

		public override string ToString()
		{
			return "Inventory: " + _purchases.Count + " purchase(s)";
		}
	}
}
