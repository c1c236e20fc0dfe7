/*
 * Shows the announcement panel with a daily login reward. Open loads the announcement rows and
 * restores the read IDs and the fans flag from saved preferences. It then either asks the server
 * for board data or passes the login values cached on Character to SetAnnouncementData, which
 * fills the list and the reward area. FilterData rebuilds _annList with the rows visible at the
 * current server time, and both the first fill and the wrap callback index into that list.
 * Clicking a slot sets _openNewsID, which UpdateNews, OnRewardClick and GetReward all read, so a
 * slot must be opened before its reward can be claimed.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using UIFrameWork;

public class UINewsController : UIController
{
    /// <summary>
    /// Every announcement row from the table, unfiltered; FilterData builds _annList from it.
    /// </summary>
    object[] _data;
    [SerializeField] UIGrid _dataGrid;
    /// <summary>
    /// Wrap component on the grid, taken in Awake; its onInitializeItem callback is ItemChange.
    /// </summary>
    UIMyWrapContent _wrap;
    [SerializeField] UIScrollView _scrollView;

    [SerializeField] GameObject _goFans;
    [SerializeField] GameObject _goGift;
    [SerializeField] GameObject _goReward;
    [SerializeField] GameObject _goBtnDailyGet;
    [SerializeField] GameObject _goNoReward;

    [SerializeField] GameObject _goMain;
    [SerializeField] GameObject _goNews;

    //Main
    [SerializeField] UILabel _lbLoginDay;
    [SerializeField] UISprite _uiItem;
    [SerializeField] UILabel _lbItemVal;

    //News
    [SerializeField] UILabel _lbNewContent;
    [SerializeField] UIButton _btnNewGet;
    [SerializeField] UIScrollView _newsScrlloview;
    [SerializeField] UITable _newsTable;

    //Var
    int _openNewsID = 0;
    int _loginDay = 0;
    /// <summary>
    /// True once today's login reward has been collected; it decides whether the reward or the
    /// no-reward view is shown.
    /// </summary>
    bool _loginReward = false;
    List<Model.DBF.AnnouncementLib> _annList = new List<Model.DBF.AnnouncementLib>();
    /// <summary>
    /// GUIDs the player has opened; they are saved with the fans flag on every click so the read
    /// markers survive restarts.
    /// </summary>
    List<int> _readNewsID = new List<int>();
    /// <summary>
    /// Announcement GUIDs whose reward has already been claimed; UpdateNews disables the claim
    /// button for these.
    /// </summary>
    List<int> _rewardIDList = new List<int>();
    /// <summary>
    /// While true, the fans panel is shown in place of the gift panel; it is cleared once the fans
    /// link is opened.
    /// </summary>
    bool _gotoFans = true;

    //提供简易引用的接口
    private static UINewsController _instance = null;
    /// <summary>
    /// Looks the controller up through UIManager on first use and caches it for later calls.
    /// </summary>
    public static UINewsController instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = UIManager.instance.GetUI<UINewsController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        // Subscribed here and removed in OnDestroy, so the handler is not left attached to the
        // wrap after this object is destroyed.
        _wrap.onInitializeItem += ItemChange;
    }

    void OnDestroy()
    {
        _wrap.onInitializeItem -= ItemChange;
    }

    public override void Open(params object[] values)
    {
        base.Open();

        _data = DBFManager.announcementLib.GetList();
        // With no announcement rows the panel closes at once, so nothing below runs on an empty
        // table.
        if (_data.Length == 0)
        {
            Close();
            return;
        }
        SoundManager.instance.PlayEventSound(EventSource.show_window_3_normal, true);
        JsonData jd = PlayerPrefManager.instance.GetNewsInfo();
        // The saved flag is compared with "True", the text form of a boolean true; any other value
        // turns the fans prompt off.
        _gotoFans = jd["needGotoFans"].ToString() == "True";
        _readNewsID.Clear();
        Debug.Log(jd.ToJson());
        // The "read" entry holds a JSON array of IDs; entries equal to "0" are skipped, so a zero
        // ID is never marked as read.
        if(jd.Keys.Contains("read"))
        {
            jd = JsonMapper.ToObject(jd["read"].ToString());
            for(int i=0; i<jd.Count; i++)
            {
                if(jd[i].ToString() != "0")
                {
                    _readNewsID.Add(System.Convert.ToInt32(jd[i].ToString()));
                }
            }
        }

        NGUITools.SetActiveSelf(_goMain, true);
        NGUITools.SetActiveSelf(_goNews, false);
        NGUITools.SetActiveSelf(_goGift, false);
        NGUITools.SetActiveSelf(_goFans, false);

        // The grid stays hidden until UpdateUI fills it, so stale slots are not shown while board
        // data is pending.
        NGUITools.SetActiveSelf(_dataGrid.gameObject, false);

        // A login day of zero means Character has no board data yet, so it is requested from the
        // server; otherwise the cached day, reward state and claimed IDs are used directly.
        if (Character.ins.loginDay == 0)
        {
            BelsaLix.NetworkLib.instance.SendAnnouncementBoard(Character.ins.uid);
        }
        else
        {
            SetAnnouncementData(Character.ins.loginDay, Character.ins.loginReward, Character.ins.rewardIDList);
        }
    }

    public override void Close()
    {
        // Guard so that closing an already hidden panel does not call base.Close a second time.
        if (!visible)
        {
            return;
        }
        base.Close();
    }

    /// <summary>
    /// 設置公告Data
    /// </summary>
    /// <param name="loginDay">登入天數</param>
    /// <param name="loginReward">
    /// daily after click
    /// [ false : 未領， true : 已領 ]</param>
    /// <param name="rewardIDList">List of ID Announcement ID</param>
    public void SetAnnouncementData(int loginDay, bool loginReward, List<int> rewardIDList)
    {
        _loginDay = loginDay;
        _loginReward = loginReward;
        _rewardIDList = rewardIDList;
        // The argument is the inverse of the fans flag: with _gotoFans true, UpdateUI receives
        // false and shows the fans panel rather than the gift panel.
        UpdateUI(!_gotoFans);
    }

    void UpdateUI(bool isFans)
    {
        FilterData();
        // The wrap index never goes below 5: with 3 announcements maxIndex is 5, with 10 it is 9.
        // ItemChange ignores indices past the end of the list.
        _wrap.maxIndex = Mathf.Max(5, _annList.Count - 1);
        List<Transform> childList = _dataGrid.GetChildList();
        Transform childTrans = null;
        NewsSlot newsSlot = null;
        for (int i = 0; i < childList.Count; i++)
        {
            childTrans = childList[i];
            // Slots beyond the filtered list are hidden; each shown slot is renamed to its GUID,
            // which OnNewsClick parses back.
            if (i < _annList.Count)
            {
                NGUITools.SetActiveSelf(childTrans.gameObject, true);
                newsSlot = childTrans.GetComponent<NewsSlot>();
                newsSlot.SetData(_annList[i], _readNewsID.Contains(_annList[i].GUID));
                childTrans.name = _annList[i].GUID.ToString();
            }
            else
            {
                NGUITools.SetActiveSelf(childTrans.gameObject, false);
            }
        }
        NGUITools.SetActiveSelf(_dataGrid.gameObject, true);
        _dataGrid.Reposition();
        _scrollView.ResetPosition();

        UpdateLoginReward();

        NGUITools.SetActiveSelf(_goFans, !isFans);
        NGUITools.SetActiveSelf(_goGift, isFans);
    }

    void FilterData()
    {
        _annList.Clear();
        for (int i = 0; i < _data.Length; i++)
        {
            Model.DBF.AnnouncementLib aLib = _data[i] as Model.DBF.AnnouncementLib;
            // An EndTime of "0" means no expiry, so the row is always kept.
            if (aLib.EndTime == "0")
            {
                _annList.Add(aLib);
            }
            else
            {
                System.DateTime e_time;
                // Rows whose end time cannot be parsed are dropped. If the start time fails to
                // parse, s_time keeps its default of zero ticks, so only the end time limits the
                // row.
                if(System.DateTime.TryParse(aLib.EndTime, out e_time))
                {
                    System.DateTime s_time;
                    System.DateTime.TryParse(aLib.Time, out s_time);
                    // NLServerTime.time is compared directly with tick counts, so it must be on
                    // the same scale; the window includes the start and excludes the end.
                    if (s_time.Ticks <= NLServerTime.time && NLServerTime.time < e_time.Ticks)
                    {
                        _annList.Add(aLib);
                    }
                }
            }
        }
    }

    void UpdateLoginReward()
    {
        _lbLoginDay.text = _loginDay.ToString();
        Model.DBF.LoginRewardLib login = DBFManager.loginRewardLib.Data(_loginDay) as Model.DBF.LoginRewardLib;
        // When the table has no row for this login day, the last row is used, so days past the end
        // of the table repeat the final reward.
        if (login == null)
        {
            login = DBFManager.loginRewardLib.Last as Model.DBF.LoginRewardLib;
        }
        // Only the first reward entry is displayed, even if the row lists more.
        int itemID = login.Reward[0].ItemID;
        int itemVal = login.Reward[0].Value;
        Model.DBF.ItemBaseData item = DBFManager.itemObjLib.Data(itemID) as Model.DBF.ItemBaseData;
        _uiItem.spriteName = item.Act;
        _uiItem.MakePixelPerfect();
        _lbItemVal.text = itemVal.ToString();

        NGUITools.SetActiveSelf(_goReward, !_loginReward);
        NGUITools.SetActiveSelf(_goBtnDailyGet, !_loginReward);
        NGUITools.SetActiveSelf(_goNoReward, _loginReward);
    }

    void UpdateNews(Model.DBF.AnnouncementLib news)
    {
        _lbNewContent.text = news.Content;
        _lbNewContent.GetComponent<BoxCollider>().size = _lbNewContent.localSize;

        // The claim button exists only for announcements flagged as having a reward.
        NGUITools.SetActiveSelf(_btnNewGet.gameObject, news.RewardFlag == (int)NewsModel.RewardFlag.HaveReward);
        if (news.RewardFlag == (int)NewsModel.RewardFlag.HaveReward)    // IF need reward
        {
            System.DateTime s_time;
            System.DateTime.TryParse(news.StartTime, out s_time);
            UISprite newTextSprite = _btnNewGet.transform.FindChild("uiText").GetComponent<UISprite>();

            _btnNewGet.disabledSprite = "Set031";
            _btnNewGet.disabledColor = new Color(1, 1, 1, 0.5f);
            // First the button is disabled if this announcement's reward was already claimed,
            // using the claimed-state sprites.
            _btnNewGet.isEnabled = !_rewardIDList.Contains(_openNewsID);
            newTextSprite.spriteName = _btnNewGet.isEnabled ? "Teaching028" : "Teaching030";
            newTextSprite.MakePixelPerfect();
            // If not yet claimed, it is further disabled before the start time with different
            // sprites and full opacity. For example, with server time before StartTime the button
            // shows the not-yet-open sprite and cannot be pressed.
            if (_btnNewGet.isEnabled)   // IF no Got
            {
                newTextSprite.spriteName = NLServerTime.time >= s_time.Ticks ? "Teaching028" : "Teaching031";
                newTextSprite.MakePixelPerfect();
                _btnNewGet.disabledSprite = NLServerTime.time >= s_time.Ticks ? "Set031" : "Teaching032";
                _btnNewGet.disabledColor = NLServerTime.time >= s_time.Ticks ? new Color(1, 1, 1, 0.5f) : new Color(1, 1, 1, 1);
                _btnNewGet.isEnabled = NLServerTime.time >= s_time.Ticks;
            }
        }
        NGUITools.SetActiveSelf(_goNews, true);
        NGUITools.SetActiveSelf(_goMain, false);
        // The table and scroll view are repositioned after the content text changes so the layout
        // matches the new label size.
        _newsTable.Reposition();
        _newsScrlloview.ResetPosition();
    }

    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        // The wrap can ask for indices past the filtered list because maxIndex is at least 5;
        // those requests are ignored.
        if (realIndex < 0 || realIndex >= _annList.Count)
        {
            return;
        }
        // Only active slots are refreshed; each one is renamed to its GUID so a later click
        // resolves to the right announcement.
        if (go.activeInHierarchy)
        {
            NewsSlot ns = go.GetComponent<NewsSlot>();
            ns.SetData(_annList[realIndex], _readNewsID.Contains(_annList[realIndex].GUID));
            go.gameObject.name = _annList[realIndex].GUID.ToString();
        }
    }

    public void OnNewsClick()
    {
        UIButton btn = UIButton.current;
        // The clicked button's name is parsed as the announcement GUID, so every slot must carry a
        // numeric name.
        _openNewsID = System.Convert.ToInt32(btn.name);
        if (!_readNewsID.Contains(_openNewsID))
            _readNewsID.Add(_openNewsID);
        // The read list is saved immediately with the current fans flag, so one preference entry
        // holds both values.
        PlayerPrefManager.instance.SetNewsInfo(_gotoFans, _readNewsID.ToArray());

        // The GUID is looked up in the filtered list; if the row has since been filtered out,
        // nothing more happens.
        Model.DBF.AnnouncementLib refrashData = _annList.Find(x => { return x.GUID == _openNewsID; });
        if (refrashData != null)
        {
            btn.GetComponent<NewsSlot>().SetData(refrashData, true);
            UpdateNews(refrashData);
        }
    }
    
    /// <summary>
    /// 領取每日禮物
    /// </summary>
    public void OnDailyRewardClick()
    {
        Model.DBF.LoginRewardLib login = DBFManager.loginRewardLib.Data(_loginDay) as Model.DBF.LoginRewardLib;
        if (login == null)
        {
            login = DBFManager.loginRewardLib.Last as Model.DBF.LoginRewardLib;
        }
        // Every reward with a positive item ID must fit in the inventory; if one does not, a
        // message is shown and nothing is sent.
        for (int i = 0;i < login.Reward.Length;i++)
        {
            if (login.Reward[i].ItemID > 0 && !Character.CheckAddItem(login.Reward[i].ItemID, login.Reward[i].Value))
            {
                UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1901));
                return;
            }
        }
        // The button is hidden before the request is sent, so it cannot be pressed twice while the
        // reply is pending; items are granted in GetDailyReward.
        NGUITools.SetActiveSelf(_goBtnDailyGet, false);
        NGUITools.SetActiveSelf(_goReward, false);
        NGUITools.SetActiveSelf(_goNoReward, true);
        BelsaLix.NetworkLib.instance.SendLoginReward(Character.ins.uid);
    }

    /// <summary>
    /// 領取禮物
    /// </summary>
    public void OnRewardClick()
    {
        Model.DBF.AnnouncementLib news = _annList.Find(x => { return x.GUID == _openNewsID; });
        for (int i = 0; i < news.Reward.Length; i++)
        {
            if (news.Reward[i].ItemID > 0 && !Character.CheckAddItem(news.Reward[i].ItemID, news.Reward[i].Value))
            {
                UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1901));
                return;
            }
        }
        // The triggering control is reached through UIPlayAnimation.current, so this handler must
        // be invoked from an animation callback.
        UIPlayAnimation.current.GetComponent<UIButton>().isEnabled = false;
        BelsaLix.NetworkLib.instance.SendAnnouncementReward(Character.ins.uid, _openNewsID);
    }

    public void OnBtnClick()
    {
        UIButton btn = UIButton.current;
        switch (btn.name)
        {
            case "btnClose":
                SoundManager.instance.PlayEventSound(EventSource.button_sound_back, true);
                // Closing happens after the button animation: OnAnimationEnd calls Close when the
                // animation named btnClose finishes.
                btn.GetComponent<UIPlayAnimation>().Play(true);
                break;
            case "btnFans":
                SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
                Application.OpenURL(GameBase.fansUrl);
                // Opening the fans link clears the flag permanently and swaps the fans panel for
                // the gift panel.
                _gotoFans = false;
                PlayerPrefManager.instance.SetNewsInfo(_gotoFans, _readNewsID.ToArray());
                NGUITools.SetActiveSelf(_goFans, _gotoFans);
                NGUITools.SetActiveSelf(_goGift, !_gotoFans);
                break;
            case "btnBack":
                SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
                NGUITools.SetActiveSelf(_goNews, false);
                NGUITools.SetActiveSelf(_goMain, true);
                break;
            default:
                SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
                break;
        }
    }

    public void OnAnimationEnd()
    {
        UIPlayAnimation ani = UIPlayAnimation.current;
        switch (ani.name)
        {
            case "btnClose":
                Close();
                break;
        }
    }

    /// <summary>
    /// Grants the items of the same login row that OnDailyRewardClick checked, with the same
    /// last-row fallback, and records the claim locally and on Character.
    /// </summary>
    public void GetDailyReward()
    {
        Model.DBF.LoginRewardLib login = DBFManager.loginRewardLib.Data(_loginDay) as Model.DBF.LoginRewardLib;
        if (login == null)
			login = DBFManager.loginRewardLib.Last as Model.DBF.LoginRewardLib;
        for (int i = 0;i < login.Reward.Length;i++)
        {
            if (login.Reward[i].ItemID > 0)
            {
                Character.GiveItem(login.Reward[i].ItemID, login.Reward[i].Value);
            }
        }
        _loginReward = true;
        Character.ins.loginReward = true;
        UpdateLoginReward();
    }

    /// <summary>
    /// Grants the open announcement's items and records its GUID, so a later UpdateNews shows the
    /// reward as claimed.
    /// </summary>
    public void GetReward()
    {
        Model.DBF.AnnouncementLib news =  _annList.Find(x => { return x.GUID == _openNewsID; });
        for (int i = 0; i < news.Reward.Length; i++)
        {
            if (news.Reward[i].ItemID > 0)
            {
                Character.GiveItem(news.Reward[i].ItemID,news.Reward[i].Value);
            }
        }
        _rewardIDList.Add(_openNewsID);
    }

    public void OnConfirm(DialogOption.OptionType option)
    {
        // The main screen is reopened whatever the choice; the settings screen opens as well
        // unless the option was Cancel.
        UIMainController.instance.OpenTween();
        if (option == DialogOption.OptionType.Cancel)
        {
            return;
        }
        UISettingController.instance.OpenTween();
    }
}
