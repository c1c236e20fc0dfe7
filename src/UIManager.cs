/*
 * Keeps the scene's screens. Register creates a screen from its prefab "UI/<id>" under this object,
 * takes its controller (the class named "<id>Controller") and keeps it hidden until it is opened.
 * GetUI finds a registered screen by controller type or by id; Free destroys them all before the
 * scene changes; CloseAllUI closes every open one. isReady is set by UIRegister once its list is
 * registered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UIFrameWork;

public class UIManager : MonoBehaviour {
	private static UIManager _instance = null;
	public static UIManager instance {
		get { return _instance; }
	}

	public bool isReady = false;

	private Dictionary<Enum_UI, UIController> _uiDic = new Dictionary<Enum_UI, UIController>();

	void Awake() {
		_instance = this;
	}

	void OnDestroy() {
		if (_instance == this)
			_instance = null;
	}

	public IEnumerator Register(Enum_UI id) {
		if (_uiDic.ContainsKey(id) && _uiDic[id] != null)
			yield break;

		System.Type type = typeof(UIManager).Assembly.GetType(id + "Controller");
		GameObject prefab = Resources.Load<GameObject>("UI/" + id);
		if (type == null || prefab == null) {
			Debug.LogError("UIManager: cannot register " + id);
			yield break;
		}

		GameObject go = NGUITools.AddChild(gameObject, prefab);
		go.name = id.ToString();
		UIController ui = go.GetComponent(type) as UIController;
		if (ui == null) {
			Debug.LogError("UIManager: " + id + " has no " + type.Name);
			Destroy(go);
			yield break;
		}
		NGUITools.SetActiveSelf(go, false);
		_uiDic[id] = ui;
	}

	public T GetUI<T>() where T : UIController {
		foreach (UIController ui in _uiDic.Values) {
			if (ui is T && ui != null)
				return (T)ui;
		}
		return null;
	}

	public UIController GetUI(Enum_UI id) {
		UIController ui = null;
		_uiDic.TryGetValue(id, out ui);
		return ui;
	}

	public void Free() {
		foreach (UIController ui in _uiDic.Values) {
			if (ui != null)
				Destroy(ui.gameObject);
		}
		_uiDic.Clear();
		isReady = false;
	}

	public void CloseAllUI() {
		foreach (UIController ui in new List<UIController>(_uiDic.Values)) {
			if (ui != null && ui.visible)
				ui.Close();
		}
	}
}
