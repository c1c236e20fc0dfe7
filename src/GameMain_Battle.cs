using UnityEngine;
using System.Collections;

// The Battle scene's script: once its screens are registered it opens the two-grid battle on the
// battle info saved before the scene (UIBattleController.Open without values).
public class GameMain_Battle : MonoBehaviour {
	public	GameObject		changeScene;

	private static GameMain_Battle	_instance	= null;
	public static GameMain_Battle		instance
	{
		get { return _instance; }
	}

	private void Awake()
	{	
		NGUITools.SetActiveSelf(changeScene, true);
		
		_instance = this;
	}

	private IEnumerator Start()
	{
		while( !UIManager.instance.isReady )
			yield return new WaitForSeconds(0.1f);

		UIBattleController.instance.Open();

		// BGM Play.
		SoundManager.instance.PlayBGM(2, true, 1.00f);

		NGUITools.SetActiveSelf(changeScene, false);
	}
}
