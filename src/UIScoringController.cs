/*
 * Asks the player to rate the app. The rate button opens the store page, and the never button only
 * plays a sound. Either click closes the dialog and passes -1 to SetUseHpTimes.
 */
using UnityEngine;
using UIFrameWork;

public class UIScoringController : UIController
{
	#region static instance
	static UIScoringController _instance = null;
	public static UIScoringController instance
	{
		get
		{
			if (_instance == null) _instance = UIManager.instance.GetUI<UIScoringController>();
			return _instance;
		}
	}
	#endregion

	#region public etc
	public override void Open(params object[] values)
	{
		if(visible) return;
		base.Open();
		SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);
	}

	public override void Close()
	{
		if(!visible) return;
		base.Close();
	}

	public void OnBtnClick()
	{
		// Branches on the name of the clicked button; any other name skips straight to closing.
		switch(UIButton.current.name)
		{
			case "btnScoring":
			{
				SoundManager.instance.PlayEventSound(EventSource.button_sound_check);
				try
				{
					Application.OpenURL("market://details?id=com.SELVANOR.WitCombatTW");
				}
				catch (System.Exception exception)
				{
					Application.OpenURL("https://play.google.com/store/apps/details?id=com.SELVANOR.WitCombatTW");
					Debug.Log(exception);
				}
			}
			break;
			case "btnNever":
			{
				SoundManager.instance.PlayEventSound(EventSource.button_sound_back);
			}
			break;
		}
		// Runs for every button, so any click closes the dialog and resets the stored value.
		Close();
		PlayerPrefManager.instance.SetUseHpTimes(-1);
	}
	#endregion
}
