/*
 * Offers one rewarded video ad at a time and then shows the item it earned. Open closes at once if
 * the character's ad reward count or the open count stored in player prefs has reached the config
 * limit, or if no ad is ready. Otherwise it counts this open and shows the offer view. The Ok
 * button plays the ad behind a loading overlay, and a finished ad sends a reward request with the
 * player's uid. GetReward then clears the overlay, stores the item and amount, and switches to the
 * reward view, where the get button grants the item.
 */
using Model.DBF;
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections.Generic;
using Parse;

/// <summary>
/// UIShowAdDialogController.Show Ad Dialog ui
/// </summary>
public class UIShowAdDialogController : UIFrameWork.UIController
{
    [SerializeField]
    UISprite _uiItem;
    [SerializeField]
    UILabel _lbItemVal;

    [SerializeField]
    GameObject _goBox;
    [SerializeField]
    GameObject _goBtnOk;
    [SerializeField]
    GameObject _goBtnCancel;
    [SerializeField]
    GameObject _goBtnGetItem;

    private int _openTimes;
    private int _rewardId;
    private int _rewardVal;

    private static Dictionary<string, int> iapToGemDict;

    #region instance
    private static UIShowAdDialogController _instance = null;
    public static UIShowAdDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIShowAdDialogController>();
            }
            return _instance;
        }
    }
    #endregion

    public override void Open(params object[] values)
    {
        base.Open();

        var data = PlayerPrefManager.instance.GetADRewardInfo();
        var cfg = DBFManager.configLib.Data(1) as ConfigLib;
        _openTimes = System.Convert.ToInt16(data["openTimes"].ToString());
        // Both counts are checked against the same AdRewardMax. For example, with a max of 5 and a
        // stored openTimes of 5, the dialog closes before it is ever shown.
        if (Character.ins.adRewardCount >= cfg.AdRewardMax
            || _openTimes >= cfg.AdRewardMax
            || !Advertisement.IsReady("rewardedVideoZone"))
        {
            Close();
            return;
        }

        // The open is counted before any ad plays, so opening and then cancelling still uses one
        // of the AdRewardMax chances.
        _openTimes++;
        PlayerPrefManager.instance.SetADRewardInfo(_openTimes, 0);

        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal);

        // A reward id of 0 means no reward yet, so UpdateUI shows the offer view.
        _rewardId = 0;
        _rewardVal = 0;
        UpdateUI();
    }

    public override void Close()
    {
        // Repeated Close calls do nothing once the dialog is hidden.
        if (visible == false) return;

        base.Close();
    }

    //  update ui
    void UpdateUI()
    {
        // An id of 0 shows the box with the Ok and Cancel buttons. Any other id shows the item
        // sprite, its count and the get button. An id missing from the item table returns before
        // the toggles run, so the previous view stays.
        if (_rewardId != 0)
        {
            var dbfItem = DBFManager.itemObjLib.Data(_rewardId) as ItemBaseData;
            if (dbfItem == null)
                return;
            _uiItem.spriteName = dbfItem.Act;
            _uiItem.MakePixelPerfect();
            _uiItem.transform.localScale = new Vector3(0.8f, 0.8f);
            _lbItemVal.text = "x" + _rewardVal;
        }

        NGUITools.SetActiveSelf(_goBox, _rewardId == 0);
        NGUITools.SetActiveSelf(_goBtnCancel, _rewardId == 0);
        NGUITools.SetActiveSelf(_goBtnOk, _rewardId == 0);
        NGUITools.SetActiveSelf(_goBtnGetItem, _rewardId != 0);
        NGUITools.SetActiveSelf(_uiItem.gameObject, _rewardId != 0);
        NGUITools.SetActiveSelf(_lbItemVal.gameObject, _rewardId != 0);
    }

    //  event handle
    public void OnBtnClick()
    {
        switch (UIButton.current.name)
        {
            case "btnOk":
                SoundManager.instance.PlayEventSound(EventSource.button_sound_check);

                // The overlay stays on until HandleShowResult clears it on a skip or a failure, or
                // GetReward clears it after a finished ad.
                LoadingManager.instance.SetLoading(true);
                var options = new ShowOptions { resultCallback = HandleShowResult };
                Advertisement.Show("rewardedVideoZone", options);
                break;
            case "btnCancel":
                SoundManager.instance.PlayEventSound(EventSource.button_sound_back);
                UIButton.current.GetComponent<UIPlayAnimation>().Play(true);
                break;
            case "btnGetItem":
                // Grants the id and amount stored by GetReward.
                Character.GiveItem(_rewardId, _rewardVal);

                SoundManager.instance.PlayEventSound(EventSource.button_sound_check);
                UIButton.current.GetComponent<UIPlayAnimation>().Play(true);
                break;
        }
    }

    void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                OnAdFinished();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                LoadingManager.instance.SetLoading(false);
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                LoadingManager.instance.SetLoading(false);
                break;
        }
    }

    // reward call
    void OnAdFinished()
    {
        // Only the uid is sent. The loading overlay set in OnBtnClick stays on, and GetReward is
        // what turns it off.
        BelsaLix.NetworkLib.instance.SendAdReward(Character.ins.uid);
    }

    public void GetReward(int item, int val)
    {
        LoadingManager.instance.SetLoading(false);

        // This raises the in-memory count that Open compares with AdRewardMax.
        Character.ins.adRewardCount += 1;
        _rewardId = item;
        _rewardVal = val;
        UpdateUI();
    }
}
