// Stands in for OpenIAB's OnePF.OpenIAB: a store that answers unpaid (purchases fail, the inventory is empty). Only code among the tests makes it pay, by setting the private static field _paid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	public static class OpenIAB
	{
		// Set by tests alone (reflection); nothing in the stand-ins sets it.
#pragma warning disable CS0649
		private static bool _paid;
#pragma warning restore CS0649
		private static int _lastOrder;
		private static readonly Dictionary<string, Purchase> _owned = new Dictionary<string, Purchase>();
		// The store's own SKU names are not needed here: receipts name the game's SKU.
		public static void mapSku(string sku, string storeName, string storeSku)
		{
		}

		public static void init(Options options)
		{
			Engine.Post(OpenIABEventManager.RaiseBillingSupported);
		}

		public static void unbindService()
		{
		}

		public static void queryInventory()
		{
			queryInventory(null);
		}

		public static void queryInventory(string[] skus)
		{
			Inventory inventory = new Inventory(new Dictionary<string, Purchase>(_owned));
			Engine.Post(() => OpenIABEventManager.RaiseQueryInventorySucceeded(inventory));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (!_paid)
			{
				Engine.Post(() => OpenIABEventManager.RaisePurchaseFailed(6, "unpaid stand-in: the store takes no payment"));
				return;
			}
			Purchase purchase = new Purchase();
			purchase.ItemType = "inapp";
			purchase.Sku = sku;
			purchase.OrderId = "STANDIN." + (++_lastOrder);
			purchase.Token = "token." + purchase.OrderId;
			purchase.AppstoreName = OpenIAB_Android.STORE_GOOGLE;
			_owned[sku] = purchase;
			Engine.Post(() => OpenIABEventManager.RaisePurchaseSucceeded(purchase));
		}

		public static void consumeProduct(Purchase purchase)
		{
			if (purchase != null && _owned.Remove(purchase.Sku))
			{
				Engine.Post(() => OpenIABEventManager.RaiseConsumePurchaseSucceeded(purchase));
			}
			else
			{
				Engine.Post(() => OpenIABEventManager.RaiseConsumePurchaseFailed("Item not owned"));
			}
		}
	}
}
