/*
 * Drives the main scene. Awake registers the instance, points the network manager at the game
 * server and subscribes to push notifications, and OnDestroy unsubscribes. Start waits for the UI,
 * then either logs in with saved credentials or shows the connect screen, or, when already logged
 * in, reopens the screen recorded in SceneManager and Character and clears those routing values.
 * Update fades the dark overlay when the main screen's visibility changes and runs a throttled
 * daily refresh check, and SetBG swaps and fades the background layers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using BelsaLix;
using Facebook;

public class GameMain_Main : MonoBehaviour {

	
	private static GameMain_Main	_instance	= null;
	public static GameMain_Main		instance
	{
		get { return _instance; }
	}
	[SerializeField]
	private GameObject _dark;
	[SerializeField]
	private GameObject _mainBG;
	[SerializeField]
	private GameObject _loginBG;
	[SerializeField]
	private GameObject _personalBG;
	[SerializeField]
	private GameObject _teamBG;

	public	GameObject		changeScene;

	/// <summary>
	/// Update compares against this so the overlay fade starts only when visibility changes, not
	/// every frame.
	/// </summary>
	private bool _lastMainVisible;

	private void Awake()
	{	
		NGUITools.SetActiveSelf(changeScene, true);
		
		_instance = this;
		NetworkManager.instance.server_url = GameBase.php;
		// Removed again in OnDestroy, so a destroyed instance stops receiving notifications.
		Parse.ParsePush.ParsePushNotificationReceived += OnPushReceived;
	}

	private void OnDestroy()
	{
		Parse.ParsePush.ParsePushNotificationReceived -= OnPushReceived;
		Destroy();
	}

	// A friend's room invitation reaches the expedition screen's dialog.
	private void OnPushReceived(object sender, Parse.ParsePushNotificationEventArgs args)
	{
		UIExpeditionController.instance.OpenInviteDialog(new Dictionary<string, object>(args.Payload));
	}
	
	private IEnumerator Start()
	{
		// Polls every 0.1 s so no UI controller is opened before the UI manager is ready.
		while( !UIManager.instance.isReady )
			yield return new WaitForSeconds(0.1f);

		LoadingManager.instance.SetLoading(false);
		
		SetBG(BgType.Main);

		if(!GameBase.login) {
			JsonData jd = PlayerPrefManager.instance.GetLoginInfo();
			// ActivateApp needs an initialized SDK, so when it is not ready, init runs with
			// ActivateApp as its callback.
			if (!FB.IsInitialized)
			{
				FBManager.instance.CallFBInit(() =>
				{ FB.ActivateApp(); }, null);
			}
			else
			{
				FB.ActivateApp();
			}
			
			// A saved UID means automatic login and the transition cover stays on; without one,
			// the login background and connect dialog appear and the cover is removed here.
			if(jd.Keys.Contains("UID")) {
				string uid = jd["UID"].ToString();
				string pwd = jd["PWD"].ToString();
				NetworkLib.instance.SendLogin(uid, pwd);

			} else {
				SetBG(BgType.Login);
				UIFBConnectController.instance.Open();
				NGUITools.SetActiveSelf(changeScene, false);
			}
		}else {
	        switch (SceneManager.ins.gotoUI) {
	            case Enum_UI.UIGateSelect:
					// Gate select reopens only when the saved battle info holds a mode, parsed to
					// the int the controller takes; otherwise this branch opens nothing.
					JsonData jd = PlayerPrefManager.instance.GetBattleInfo();
					if (jd.Keys.Contains("mode"))
					{
						UIMainInfoController.instance.Open();
		                UIGateSelectController.instance.Open(System.Convert.ToInt32(jd["mode"].ToString()));
					}
	                
	                break;
	            case Enum_UI.UIMode:
					UIMainInfoController.instance.Open();
					UIModeController.instance.Open();
	                break;
				default:
					break;
	        }

			// 원정 분기
			switch (Character.ins.backToMode)
			{
			case UIExpeditionController.Mode.Stage:
				UIMainInfoController.instance.Open();
				UIExpeditionController.instance.Open(Character.ins.backToMode, Character.ExpeditionType.Personal);
				break;

			case UIExpeditionController.Mode.Menu:
				UIMainInfoController.instance.Open();
				UIExpeditionController.instance.Open();
				break;

			default:
				break;
			}

			// 메인 화면으로 이동하며 모든 팝업이 닫힌 그 시점에 출력합니다.
			if (SceneManager.ins.gotoUI == Enum_UI.UIMain && Character.ins.backToMode == UIExpeditionController.Mode.None)
			{
				UIMainController.instance.Open();
			}

	        // Both routing values are reset, so the next return to this scene defaults to the main
	        // screen.
	        SceneManager.ins.gotoUI = Enum_UI.UIMain;
			Character.ins.backToMode = UIExpeditionController.Mode.None;
			
			NGUITools.SetActiveSelf(changeScene, false);
		}
	}

	private void Update()
	{
		if (!UIManager.instance.isReady)
			return;

		if (_lastMainVisible != UIMainController.instance.visible)
		{
			_lastMainVisible = UIMainController.instance.visible;

			// When the main screen appears, the overlay starts opaque and fades out over 0.5 s.
			// When it hides, the overlay fades in.
			if (_lastMainVisible)
			{
				_dark.GetComponent<UI2DSprite>().alpha = 1.0f;
				TweenAlpha.Begin(_dark, 0.5f, 0.0f);
			}
			else
			{
				_dark.GetComponent<UI2DSprite>().alpha = 0.0f;
				TweenAlpha.Begin(_dark, 0.5f, 1.0f);
			}
		}

		// Runs every frame, but CheckDailyRefresh returns at once while its 60-second cooldown is
		// active.
		CheckDailyRefresh();
	}

	public void SetBG(BgType bg)
	{
		switch (bg)
		{
		case BgType.Main:
			// 팀전, 개인전 화면이었다면
			if (_personalBG.GetComponent<UI2DSprite>().alpha != 0 || _teamBG.GetComponent<UI2DSprite>().alpha != 0)
			{
				TweenAlpha.Begin(_personalBG, 0.5f, 0.0f);
				TweenAlpha.Begin(_teamBG, 0.5f, 0.0f);

				if (UIMainController.instance.visible)
				{
					_dark.GetComponent<UI2DSprite>().alpha = 1.0f;
					TweenAlpha.Begin(_dark, 0.5f, 0.0f);
				}
				else
				{
					_dark.GetComponent<UI2DSprite>().alpha = 0.0f;
					TweenAlpha.Begin(_dark, 0.5f, 1.0f);
				}
			}
			NGUITools.SetActiveSelf(_mainBG, true);
			NGUITools.SetActiveSelf(_loginBG, false);
			break;

		case BgType.Login:
			NGUITools.SetActiveSelf(_mainBG, false);
			NGUITools.SetActiveSelf(_loginBG, true);
			break;

		case BgType.Personal:
			// The alpha check keeps a repeated call from restarting the fade. The overlay dims to
			// 0.25 here and to 0.35 for the team screen.
			if (_personalBG.GetComponent<UI2DSprite>().alpha == 0)
			{
				TweenAlpha.Begin(_personalBG, 0.5f, 1.0f);
				TweenAlpha.Begin(_dark, 0.5f, 0.25f);
			}
			break;
		case BgType.TeamBG:
			if (_teamBG.GetComponent<UI2DSprite>().alpha == 0)
			{
				TweenAlpha.Begin(_teamBG, 0.5f, 1.0f);
				TweenAlpha.Begin(_dark, 0.5f, 0.35f);
			}
			break;

		}
	}

	private void Destroy()
	{
		Resources.UnloadUnusedAssets();
	}



	public string lastResponse = string.Empty;

	/// <summary>
	/// SetBG has no case for Battle, so passing it changes nothing.
	/// </summary>
	public enum BgType
	{
		Main = 0, 		// 메인화면
		Login,			// 로그인 화면
		Battle,   		// 미션 진행 화면
		Personal,      // 개인전
		TeamBG,      // 팀전
	}

	public void OnApplicationFocus( bool focus )
	{
		// Only a change of focus counts. _isFocue starts true, so server time is resynced once
		// each time focus comes back.
		if( focus != _isFocue )
		{
			_isFocue = focus;

			if( _isFocue )
			{
				NetworkLib.instance.SendSyncTime();
			}
		}

		// On losing focus the app activation is reported to Facebook, and the SDK is initialized
		// first if needed.
		if (!focus)
		{
			if (FB.IsInitialized)
			{
				FB.ActivateApp();
			}
			else
			{
				FB.Init(() =>
						{ FB.ActivateApp(); });
			}
		}
	}


	private bool _isFocue = true;

	private bool _updating = false;
	private void CheckDailyRefresh()
	{
		// _updating limits checks to one per 60 seconds. It is set here and cleared by
		// UpdateDailyTimer after the delay.
		if (!GameBase.login || _updating)
			return;

		System.DateTime updateTime = new System.DateTime(Character.ins.GetLastUpdateDataTick());
		System.DateTime nowTime = new System.DateTime(NLServerTime.time);
		_updating = true;
		StartCoroutine(UpdateDailyTimer());

		// Compares by calendar day. For example, a last update on day 365 of one year against day
		// 1 of the next differs in both fields, so a refresh is sent while the loading indicator
		// shows.
		if (updateTime.DayOfYear != nowTime.DayOfYear || updateTime.Year != nowTime.Year)
		{
			Debug.Log("Send DailyRefresh");
			LoadingManager.instance.SetLoading(true);
			NetworkLib.instance.SendDailyRefresh(Character.ins.uid);
		}
	}

	IEnumerator UpdateDailyTimer()
	{
		yield return new WaitForSeconds(60);
		_updating = false;
	}

	public void ParseInstall()
	{
		Parse.ParseInstallation installation = Parse.ParseInstallation.CurrentInstallation;
		// Stores "0" when the player is not logged in to Facebook.
		installation["fbid"] = FB.IsLoggedIn ? FB.UserId : "0";
		// Push is on only when the saved activity value's string form is exactly "True".
		installation["push"] = PlayerPrefManager.instance.GetPushInfo()["activity"].ToString() == "True";
		installation.SaveAsync();
	}
}
