/*
 * Waits until the UI manager is ready, and frees unreferenced assets when destroyed.
 */
using UnityEngine;
using System.Collections;

public class GameMain_Error : MonoBehaviour {

	
	private IEnumerator Start()
	{
		while( !UIManager.instance.isReady )
			yield return new WaitForSeconds(0.1f);
		
	}
	
	private void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}
}
