/*
 * Controller for the expedition battle scene: Awake shows the transition cover and registers the
 * instance, then Start waits for the UI, opens the battle view for the stored target stage, starts
 * the music and hides the cover.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class GameMain_BattleExpedition : MonoBehaviour {
	public	GameObject		changeScene;

	private static GameMain_BattleExpedition	_instance	= null;
	public static GameMain_BattleExpedition		instance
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

		UIExpeditionBattleController.instance.Open(Character.ins.expeditionInfo.targetStageID);

		// BGM Play.
		SoundManager.instance.PlayBGM(2, true, 1.00f);

		NGUITools.SetActiveSelf(changeScene, false);
	}
}
