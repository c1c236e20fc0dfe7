/*
 * Moves between scenes. Every scene is reached through its loading scene (SceneNameHolder.loading):
 * LoadScene keeps the target and opens the loading scene, whose LoadAssetBundle or LoadingScene then
 * calls StartLoadTargetScene. The boot scene's SceneInitializer calls LoadOwnScene, which goes to the
 * scene whose SceneLoader woke first (OwnSecne), or to the table's initScene when there is none.
 * gotoUI tells the main scene which screen to reopen when it is entered again.
 * Kept across scenes; ins creates the object the first time it is asked for.
 */
using UnityEngine;

public class SceneManager : MonoBehaviour {
	private static SceneManager _ins = null;
	public static SceneManager ins {
		get {
			if(_ins == null) {
				GameObject go = new GameObject("SceneManager");
				SceneManager sm = go.AddComponent<SceneManager>();
				if(_ins == null) {
					_ins = sm;
				}
			}
			return _ins;
		}
	}

	[SerializeField] SceneNames _sceneNames;

	public int OwnSecne = -1;
	public Enum_UI gotoUI = Enum_UI.UIMain;

	private int _targetScene = -1;

	void Awake() {
		if(_ins != null && _ins != this) {
			Destroy(gameObject);
			return;
		}
		_ins = this;
		DontDestroyOnLoad(gameObject);

		if(_sceneNames == null) {
			_sceneNames = DefaultSceneNames();
		}
	}

	void OnDestroy() {
		if(_ins == this) {
			_ins = null;
		}
	}

	public void LoadOwnScene() {
		int scene = OwnSecne;
		if(scene < 0 || scene == Application.loadedLevel) {
			scene = (int)_sceneNames.initScene;
		}
		LoadScene(scene);
	}

	public void LoadScene(int scene) {
		_targetScene = scene;
		SceneNameHolder holder = FindHolder(scene);
		if(holder == null) {
			StartLoadTargetScene();
			return;
		}
		Debug.Log("SceneManager: " + (Scenes)scene + " through " + holder.loading);
		Application.LoadLevel((int)holder.loading);
	}

	public void StartLoadTargetScene() {
		if(_targetScene < 0) {
			return;
		}
		int scene = _targetScene;
		_targetScene = -1;
		Debug.Log("SceneManager: load " + (Scenes)scene);
		Application.LoadLevel(scene);
	}

	private SceneNameHolder FindHolder(int scene) {
		SceneNameHolder[] list = _sceneNames.scenes;
		for(int i = 0; i < list.Length; i++) {
			if((int)list[i].own == scene) {
				return list[i];
			}
		}
		return null;
	}

	// The table the SceneNames asset holds: the content scenes go through the bundle loading scene,
	// the others through the plain one.
	private static SceneNames DefaultSceneNames() {
		SceneNames names = ScriptableObject.CreateInstance<SceneNames>();
		names.initScene = Scenes.Start;
		names.scenes = new SceneNameHolder[] {
			Holder(Scenes.Start, LoadingScenes.Loading),
			Holder(Scenes.Main, LoadingScenes.LoadAssetBundle),
			Holder(Scenes.ExpeditionBattle, LoadingScenes.LoadAssetBundle),
			Holder(Scenes.Battle, LoadingScenes.LoadAssetBundle),
			Holder(Scenes.Error, LoadingScenes.Loading),
		};
		return names;
	}

	private static SceneNameHolder Holder(Scenes own, LoadingScenes loading) {
		SceneNameHolder holder = new SceneNameHolder();
		holder.own = own;
		holder.loading = loading;
		return holder;
	}
}
