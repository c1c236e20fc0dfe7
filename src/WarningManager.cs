/*
 * Shows one short-lived warning label at a time, at a given world position. A new message removes
 * the label still on screen. Each label is destroyed after its animation clip's length.
 */
using UnityEngine;
using System.Collections;

public class WarningManager : MonoBehaviour {
	private static WarningManager _instance = null;
	void Awake() {
		if (_instance == null) {
			_instance = this;
		}
		else if(_instance != this) {
			Destroy(gameObject);
		}
	}

	public static WarningManager instance
	{
		get
		{
			return _instance;
		}
	}

	private GameObject _prefab;
	void Start() {
		_prefab = AssetsManager.instance.GetAsset<GameObject>("WarningLabel");
	}

	/// <summary>
	/// Only the oldest child is destroyed; any label already waiting for its timed removal is
	/// removed when its own timer ends.
	/// </summary>
	public void ShowMessage(Vector3 pos, string text) {
		if (transform.childCount > 0) {
			Destroy(transform.GetChild(0).gameObject);
		}
		GameObject tObj = NGUITools.AddChild(gameObject, _prefab);
		tObj.transform.FindChild("WarningLabel").GetComponent<UILabel>().text = text;
		tObj.transform.position = pos;
		// The label's lifetime equals its animation clip's length in seconds.
		StartCoroutine(WaitDestroyObject(tObj.GetComponent<Animation>().clip.length, tObj));
	}

	private IEnumerator WaitDestroyObject(float seconds, GameObject go) {
		yield return new WaitForSeconds(seconds);
		Destroy(go);
	}

	void OnDestroy()
	{
		_prefab = null;
		// Unloads assets that are no longer referenced, now that the prefab reference is cleared.
		Resources.UnloadUnusedAssets();
	}
}
