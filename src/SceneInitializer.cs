/*
 * Waits three seconds, then asks SceneManager to load its own scene.
 */
using UnityEngine;
using System.Collections;

public class SceneInitializer : MonoBehaviour {
	private IEnumerator Start() {
		yield return new WaitForSeconds(3.0f);
		SceneManager.ins.LoadOwnScene();
	}
}
