/*
 * Game-wide constants and mutable static settings: item IDs for the currency-like items, server
 * and config addresses, ad IDs, and flags such as login state, plus a lookup that turns an item ID
 * into its display name.
 */
using UnityEngine;
using LitJson;
using Model.DBF;

public sealed class GameBase {
	public const  int		ITEM_COIN			= 200001;	// 코인
	public const  int		ITEM_GOLD		= 200002;	// 골드
	public const  int		ITEM_EXP			= 200003;	// 경험치
	public const  int		ITEM_STAMINA 		= 200004;	// 원기
	public const  int		ITEM_EXPEDITION	= 200005;	// 무략

	public static readonly string bundleVersion = "2.004.2";
	public static string version = "-1";
	public static string newVersion = "-1";
	public static string configUrl = "https://storage.example/WitCombat/config.xml";
	public static string versionFileUrl = "https://storage.example/WitCombat/{0}/version";
	public static string rootUrl = "https://cdn.example/WitCombat";
	public static string php = "https://game.example/WitCombat/swoole/swooleClient.php";
	public static string fansUrl = "https://www.facebook.com/YOUR_PAGE_ID";

	public static string adAndroidGameId = "YOUR_ANDROID_GAME_ID";
	public static string adIosGameId = "YOUR_IOS_GAME_ID";

	/// <summary>
	/// GameMain_Main reads login to choose between sending a stored login and reopening the UI, and
	/// it also gates the daily refresh check.
	/// </summary>
	public static bool 	login		= false;
	public static bool 	test		= false;
	public static bool		abInit		= false;

	public static string versionFileText = string.Empty;
	public static string errText = string.Empty;

	/// <summary>
	/// Looks the ID up in the DBFManager item table and returns an empty string instead of null
	/// when no ItemBaseData exists for it.
	/// </summary>
	public static string GetItemName(int itemID)
	{
		ItemBaseData data = DBFManager.itemObjLib.Data(itemID) as ItemBaseData;
		if (data == null) return string.Empty;

		return data.Name;
	}
}
