/*
 * Sets up store billing once per game session and handles the billing callbacks. Start maps each
 * Storage-type row of the shop table to the iOS store, then Init starts billing. Only the
 * billing-supported callback sets _isInitialized, which every public request checks, and that
 * callback also queries inventory right away. Owned Storage items found by the query are consumed
 * so they can be bought again, and so is each completed purchase. PurchaseProduct freezes game
 * time, and the purchase success or failure callback restores it.
 */
using System;
using System.Collections.Generic;
using OnePF;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
	private const string SKU = "witc_test001";

	bool _isInitialized;

	#region Singleton
	private static ShopManager _instance = null;

	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys any later copy, so only one
	/// object answers the billing events.
	/// </summary>
	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (_instance != this)
			Destroy(gameObject);
	}

	public static ShopManager instance { get { return _instance; } }
	#endregion

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable with the same handlers stops a disabled
	/// manager from getting callbacks.
	/// </summary>
	private void OnEnable()
	{
		// Listen to all billing events
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}

	private void OnDisable()
	{
		// Remove all event handlers
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	void Start ()
	{
		Model.DBF.ShopLib temp = null;

		// Reset is needed because the inventory callback walks this same shared enumerator again.
		DBFManager.shopLib.Reset ();
		while (DBFManager.shopLib.MoveNext())
		{
			temp = DBFManager.shopLib.Current as Model.DBF.ShopLib;

			if (temp.Type == (int)Define.ItemType.Storage)
			{
				// The SKU ID is used as both the game-side and the iOS store-side identifier.
				OpenIAB.mapSku(temp.SkuID, OpenIAB_iOS.STORE, temp.SkuID);
			}
		}

		Init ();
	}

	void Init ()
	{
		string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		var options = new Options ();
		options.checkInventoryTimeoutMs = 20000;
		options.discoveryTimeoutMs = 10000;
		// Inventory is not checked during init, because billingSupportedEvent queries it once
		// billing is confirmed.
		options.checkInventory = false;
		options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
		options.storeKeys = new Dictionary<string, string> {
			{OpenIAB_Android.STORE_GOOGLE, publicKey}
		};
		options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;

		OpenIAB.init (options);
	}

	void OnDestroy()
	{
		// The service is unbound only if billing came up, since only billingSupportedEvent sets
		// _isInitialized.
		if (!_isInitialized) {
			return;
		}
		
		_isInitialized = false;
		OpenIAB.unbindService ();

		if (this == _instance)
			_instance = null;
	}
	
	public void QueryInventory() {
		if (!_isInitialized)
			return;

		// Getting full product descriptions, even for the products that are not purchased
		OpenIAB.queryInventory();
	}
	
	public void QueryInventory(string[] skus) {
		if (!_isInitialized)
			return;

		// Getting full product descriptions, even for the products that are not purchased
		OpenIAB.queryInventory(skus);
	}

	/// <summary>
	/// Does nothing until billing is supported. Otherwise it starts the store flow and sets
	/// timeScale to 0, and either purchase callback sets it back to 1.
	/// </summary>
	public void PurchaseProduct(string sku) {
		if (!_isInitialized)
			return;

		OpenIAB.purchaseProduct(sku, string.Empty);
		Time.timeScale = 0.0f;
	}

	#region Hanlding events



	void billingSupportedEvent() {
		_isInitialized = true;
		Debug.Log("billingSupportedEvent");
		OpenIAB.queryInventory();
	}

	void billingNotSupportedEvent(string error) {
		Debug.Log("billingNotSupportedEvent: " + error);
	}

	void queryInventorySucceededEvent(Inventory inventory) {
		Debug.Log("queryInventorySucceededEvent: " + inventory);

		if (inventory == null)
			return;
		
		Model.DBF.ShopLib temp = null;
		Purchase itemPurchase = null;
		
		DBFManager.shopLib.Reset ();
		while (DBFManager.shopLib.MoveNext())
		{
			temp = DBFManager.shopLib.Current as Model.DBF.ShopLib;
			
			if (temp.Type == (int)Define.ItemType.Storage)
			{
				// A non-null purchase means the player still owns this item, so it is consumed to
				// make it purchasable again.
				itemPurchase = inventory.GetPurchase(temp.SkuID);
				if (itemPurchase!=null)
				{
					OpenIAB.consumeProduct(itemPurchase);
				}
			}
		}
	}

	void queryInventoryFailedEvent(string error) {
		Debug.Log("queryInventoryFailedEvent: " + error);
	}

	/// <summary>
	/// Time is restored before consuming, so the game resumes whatever the consume result.
	/// </summary>
	void purchaseSucceededEvent(Purchase purchase) {
		Time.timeScale = 1.0f;
		Debug.Log("purchaseSucceededEvent: " + purchase);
		// Consume purchase and return it's callback results
		OpenIAB.consumeProduct(purchase);
	}

	void purchaseFailedEvent(int errorCode, string errorMessage) {
		Time.timeScale = 1.0f;
		Debug.Log("purchaseFailedEvent: " + errorMessage);
	}

	/// <summary>
	/// Consume results are only logged, and no item is granted here.
	/// </summary>
	void consumePurchaseSucceededEvent(Purchase purchase) {
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
	}

	void consumePurchaseFailedEvent(string error) {
		Debug.Log("consumePurchaseFailedEvent: " + error);
	}
	#endregion
}
