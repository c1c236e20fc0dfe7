/*
 * Registers the listed screens one after another at startup. The loading indicator stays on and
 * UIManager.isReady stays false until every registration coroutine has finished. If registration
 * is turned off, both are released at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UIFrameWork;

public class UIRegister : MonoBehaviour {
    public Enum_UI[] uiIDList;
	[SerializeField] bool _register = true;

    IEnumerator Start() {
		LoadingManager.instance.SetLoading(true);
		UIManager.instance.isReady = false;
		if (!_register) {
			LoadingManager.instance.SetLoading(false);
			UIManager.instance.isReady = true;
			yield break;
		}
		yield return StartCoroutine(ProcRegister());
    }

	private IEnumerator ProcRegister() {
		int iLen = uiIDList.Length;
		for (int i = 0; i < iLen; i++) {
			// Each registration finishes before the next one starts, so screens are registered in
			// list order.
			yield return StartCoroutine(UIManager.instance.Register(uiIDList[i]));
		}

		UIManager.instance.isReady = true;
		LoadingManager.instance.SetLoading(false);
	}
}
