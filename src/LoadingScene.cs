/*
 * After a one-second pause, asks SceneManager to start loading the target scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingScene : MonoBehaviour {
	IEnumerator Start () {
		yield return new WaitForSeconds(1f);
		SceneManager.ins.StartLoadTargetScene();
	}
}
