// The scene table the engine holds: for each scene, its root objects and their components, as the
// scene files would, with the few button links the scenes wire themselves. Prefabs and art stay
// blank placeholders.
using System;
using UnityEngine;
using BelsaLix.Socket.Team;

public static class SceneTable
{
	/// <summary>
	/// Every defined Enum_UI value, taken once, so the Main scene's UIRegister is handed the full
	/// list of screens while the other scenes name only their own.
	/// </summary>
	static readonly Enum_UI[] mainScreens = (Enum_UI[])Enum.GetValues(typeof(Enum_UI));

	public static void Register()
	{
		// Each scene is registered under its Scenes value as an int, with its name and a builder
		// that creates its root objects; Init holds only the managers and no SceneLoader.
		Engine.RegisterScene((int)Scenes.Init, "Init", () =>
		{
			Root("PlayerPrefManager", typeof(PlayerPrefManager));
			Root("SoundManager", typeof(SoundManager));
			Root("LoadingManager", typeof(LoadingManager));
			Root("MouseLocker", typeof(MouseLocker));
			Root("SceneInitializer", typeof(SceneInitializer));
		});
		Engine.RegisterScene((int)Scenes.Start, "Start", () =>
		{
			Loader(Scenes.Start);
			GameMain_Start start = Root("GameMain_Start", typeof(GameMain_Start)).GetComponent<GameMain_Start>();
			Button(start.transform, "_click", start, "ClickToStart");
			Button(start.transform, "_goStore", start, "GoStore");
		});
		Engine.RegisterScene((int)Scenes.Main, "Main", () =>
		{
			Loader(Scenes.Main);
			Root("UIRoot", typeof(UIRoot), typeof(UICamera));
			Root("Character", typeof(Character));
			// The friend-battle room manager sits under the kept network object, so its room lasts into
			// the battle scene.
			GameObject network = Root("NetworkManager", typeof(NetworkManager));
			// The two PhotonViews get fixed ids, 2 here and 1 on TeamRoomManager, so the
			// friend-battle and team rooms each keep their own view id.
			Child(network, "RoomManager", typeof(PhotonView), typeof(BelsaLix.Socket.RoomManager)).GetComponent<PhotonView>().viewID = 2;
			Root("FBManager", typeof(FBManager));
			Root("ShopManager", typeof(ShopManager));
			Root("TeamRoomManager", typeof(PhotonView), typeof(TeamRoomManager)).GetComponent<PhotonView>().viewID = 1;
			Root("ActivityTimeManager", typeof(ActivityTimeManager));
			// NpcTalk comes from the built-in resources; a missing asset leaves npcTalkAsset null.
			Root("TutorialManager", typeof(TutorialManager)).GetComponent<TutorialManager>().npcTalkAsset = Resources.Load<TextAsset>("NpcTalk");
			Root("WarningManager", typeof(WarningManager));
			UIScreens(mainScreens);
			Root("GameMain_Main", typeof(GameMain_Main));
		});
		Engine.RegisterScene((int)Scenes.ExpeditionBattle, "ExpeditionBattle", () =>
		{
			Loader(Scenes.ExpeditionBattle);
			// The battle scenes' UIRoot also carries an Animation, and the expedition one adds two
			// background children under it.
			GameObject root = Root("UIRoot", typeof(UIRoot), typeof(UICamera), typeof(Animation));
			Child(root, "BG_mode1");
			Child(root, "BG_mode2");
			UIScreens(Enum_UI.UIExpeditionBattle, Enum_UI.UIExpeditionBattleInfo, Enum_UI.UIDialog, Enum_UI.UICashFlowDialog,
				Enum_UI.UIShop, Enum_UI.UIPayItemDialog, Enum_UI.UIRewardDialog, Enum_UI.UINpcLevelUp, Enum_UI.UISpriteTitleDialog);
			Root("GameMain_BattleExpedition", typeof(GameMain_BattleExpedition));
		});
		Engine.RegisterScene((int)Scenes.Battle, "Battle", () =>
		{
			Loader(Scenes.Battle);
			Root("UIRoot", typeof(UIRoot), typeof(UICamera), typeof(Animation));
			UIScreens(Enum_UI.UIBattle, Enum_UI.UIBattleInfo, Enum_UI.UIDialog, Enum_UI.UINpcLevelUp, Enum_UI.UISpriteTitleDialog);
			Root("GameMain_Battle", typeof(GameMain_Battle));
		});
		Engine.RegisterScene((int)Scenes.Error, "Error", () =>
		{
			Loader(Scenes.Error);
			UIScreens(Enum_UI.UIDialog);
			Root("GameMain_Error", typeof(GameMain_Error));
		});
		Engine.RegisterScene((int)Scenes.LoadAssetBundle, "LoadAssetBundle", () =>
		{
			Root("DBFManager", typeof(DBFManager));
			Root("AssetsManager", typeof(AssetsManager));
			Root("LoadAssetBundle", typeof(LoadAssetBundle));
		});
		Engine.RegisterScene((int)Scenes.Loading, "Loading", () =>
		{
			Root("LoadingScene", typeof(LoadingScene));
		});
	}

	/// <summary>
	/// Creates a top-level object and adds the components in the order listed, so in Character's
	/// case, or TeamRoomManager's, the PhotonView is added before the script that reads it.
	/// </summary>
	static GameObject Root(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		foreach (Type type in components)
			go.AddComponent(type);
		return go;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		// Built as a root first, then moved under the parent, so its components exist before it
		// has a parent.
		GameObject go = Root(name, components);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>
	/// The object is switched off before SceneLoader is added and on again after own is set, so in
	/// Unity the component's Awake and OnEnable are deferred until activation and already see own.
	/// </summary>
	static void Loader(Scenes own)
	{
		GameObject go = new GameObject("SceneLoader");
		go.SetActive(false);
		go.AddComponent<SceneLoader>().own = own;
		go.SetActive(true);
	}

	/// <summary>
	/// Each call makes a new UIManager object; the screens array is passed by reference, so
	/// UIRegister shares it.
	/// </summary>
	static void UIScreens(params Enum_UI[] screens)
	{
		GameObject go = new GameObject("UIManager");
		go.AddComponent<UIManager>();
		go.AddComponent<UIRegister>().uiIDList = screens;
	}

	// Links a serialized child (a placeholder, made once the scene is built) to a method, as the
	// scene's button would.
	static void Button(Transform parent, string child, MonoBehaviour target, string method)
	{
		// EventDelegate binds the method by name on target, e.g. ClickToStart on GameMain_Start,
		// so a renamed method is not caught at compile time.
		Engine.Post(() => parent.FindChild(child).gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method)));
	}
}
