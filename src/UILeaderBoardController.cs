/*
 * Builds the weekly school leaderboard screen. Open copies the school list from Character, sorts
 * it by total score and assigns shared ranks, then fills the visible rows, the player's own school
 * row and the percentile labels. A wrap content recycles the pooled grid rows as the list scrolls
 * and calls ItemChange to bind each row to its entry in _dataList, so that list must keep its
 * order while the screen is open. Update redraws the countdown once per second toward _dueDate,
 * which DueDate sets on every Open. The share button, the reward panel and the settings dialog are
 * reached through OnBtnClick and OnConfirm.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UIFrameWork;
using BelsaLix;

public class UILeaderBoardController: UIController {
    private static UILeaderBoardController _instance=null;
    public static UILeaderBoardController instance {
        get {
            // Looked up once from UIManager and cached; the lookup runs again only while the
            // cached reference is null.
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UILeaderBoardController>();
            return _instance;
        }
    }

    // ui 資料
    [SerializeField]
    private UIGrid _dataGrid;
    /// <summary>
    /// Taken from the grid in Awake; whenever a pooled row is reused for another index, it asks
    /// ItemChange to rebind that row.
    /// </summary>
    private UIMyWrapContent _wrap;
    [SerializeField]
    private UIScrollView _scrollView;

    /// <summary>
    /// Midnight at the start of the coming Sunday, in server time; Update counts down to it.
    /// </summary>
    private DateTime _dueDate = new DateTime();

    [SerializeField]
    private UILabel _lbPoint;
    [SerializeField]
    private UILabel _lbRank;
    [SerializeField]
    private UILabel _lbRankPercent;
    [SerializeField]
    private UILabel _lbRankText;
    [SerializeField]
    private UILabel _lbNextTime;
    [SerializeField]
    private UIKeyBinding _keyBack;

    [SerializeField]
    private SchoolSlot _mySchoolSlot;

    private List<Character.SchoolInfo> _dataList = new List<Character.SchoolInfo>();

    [SerializeField]
    private GameObject _hasData;
    [SerializeField]
    private GameObject _noData;

    [SerializeField]
    private GameObject _pnRewardList;
    [SerializeField]
    private UIGrid _gridReward;

    //Display time
    private bool _twinkling;
    /// <summary>
    /// RealTime of the last countdown redraw; _twinkling flips on each redraw to blink the colons.
    /// </summary>
    private float _lastUpdate;

    private void Awake() {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        // Subscribed once here and removed in OnDestroy, so repeated Open calls add no duplicate
        // handlers.
        _wrap.onInitializeItem += ItemChange;
    }

    private void OnDestroy() {
        _wrap.onInitializeItem -= ItemChange;
    }

    public override void Open(params object[] values) {
        base.Open();

        DueDate();

        // A new list on every Open, so the sort below reorders only this screen's list.
        _dataList = new List<Character.SchoolInfo>(Character.GetSchoolArray());

        NGUITools.SetActiveSelf(_hasData, _dataList.Count > 0);
        NGUITools.SetActiveSelf(_noData, _dataList.Count == 0);
        // With no schools only the empty placeholder is shown, and the labels and rows keep their
        // previous contents.
        if (_dataList.Count == 0)
            return;

        // Highest total first, and schools with a null total go to the end; totals are strings
        // parsed as Int64 for the comparison.
        _dataList.Sort((x, y) => {
            if (x.total == null && y.total == null)
                return 0;
            else if (x.total == null)
                return 1;
            else if (y.total == null)
                return -1;
            else
                return Convert.ToInt64(y.total).CompareTo(Convert.ToInt64(x.total));
        });

        SetRanking();

        UpdateUI();
    }

    public override void Close() {
        base.Close();
    }

    void Update() {
        // Redraws at most once per second of RealTime.
        if (RealTime.time - _lastUpdate >= 1) {
            // Both values are DateTime ticks, so the difference converts straight to a TimeSpan.
            // With 2 days 3 h 15 min left, Days is 2, Hours 3 and Minutes 15, and the day format
            // is chosen because TotalDays is at least 1.
            long duetimeSub = _dueDate.Ticks - NLServerTime.time;
            TimeSpan countdown = new TimeSpan(duetimeSub);

            string text = string.Empty;
            text = countdown.TotalDays >= 1 ? StrUtil.instance.Get(607) : StrUtil.instance.Get(608);
            text = string.Format(text, countdown.Days, countdown.Hours, countdown.Minutes);
            text = StrUtil.instance.Get(606) + text;

            // On every other redraw the colons become spaces, so they are shown one second and
            // hidden the next.
            if (!_twinkling)
                text = text.Replace(':', ' ');

            _lbNextTime.text = text;

            _twinkling = !_twinkling;
            _lastUpdate = RealTime.time;
        }
    }

    /// <summary>
    /// Gives competition ranks over the sorted list: equal totals share a rank and the next
    /// different total takes its position number. Totals 900, 900, 800 give ranks 1, 1, 3. Totals
    /// are compared as strings here.
    /// </summary>
    private void SetRanking() {
        int rank = 0;
        string last = null;
        for (int i = 0; i < _dataList.Count; i++) {
            if (_dataList[i].total != last) {
                rank = i + 1;
                last = _dataList[i].total;
            }
            _dataList[i].rank = rank;
        }
    }

    /// <summary>
    /// Adds up the player counts of every score bucket above the player's school score, adds one
    /// for the player, and divides by totalPlayer. With 37 players above out of 1000 this is 38 /
    /// 1000 * 100 = 3.8, floored to 3. At or below ScoreLimit the result is 100.
    /// </summary>
    private int CalRanking() {
        int rank = 1;
        Model.DBF.ConfigLib configLib = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
        if (Character.ins.schoolScore > configLib.ScoreLimit) {
            int playScoreRank = 0;
            foreach (Character.PlayerScoreInfo playerScoreInfo in Character.GetPlayerScoreInfo()) {
                if (Character.ins.schoolScore < Convert.ToInt32(playerScoreInfo.score))
                    playScoreRank += Convert.ToInt32(playerScoreInfo.total);
            }
            playScoreRank++;

            rank = Mathf.FloorToInt((float)playScoreRank / Character.totalPlayer * 100);
        }
        else
            rank = 100;

        return rank;
    }

    private void UpdateUI() {
        NGUITools.SetActiveSelf(_pnRewardList, false);

        //我的排名狀態
        Character.SchoolInfo mySchoolInfo = _dataList.Find(x => x.school_id == Character.ins.schoolID.ToString());
        if (mySchoolInfo != null)
            _mySchoolSlot.SetData(mySchoolInfo);
        else {
            _mySchoolSlot.transform.FindChild("lbSchollName").GetComponent<UILabel>().text = "暫無資料";
            _mySchoolSlot.transform.FindChild("lbRank").GetComponent<UILabel>().text = string.Empty;
            _mySchoolSlot.transform.FindChild("uiRank").GetComponent<UISprite>().spriteName = "School013";
        }

        int percentRanking = CalRanking();

        // Below 1 a fixed string replaces the number, below 50 the percentage is shown as is, and
        // otherwise 100 minus it is shown, so 80 appears as 20.
        string rankStr = percentRanking < 1 ? StrUtil.instance.Get(609) :
            percentRanking < 50 ? percentRanking.ToString() : (100 - percentRanking).ToString();

        _lbPoint.text = string.Format(StrUtil.instance.Get(605), Character.ins.schoolScore.ToString());

        _lbRank.text = rankStr;
        // The percent sign is hidden when the fixed string replaces the number.
        NGUITools.SetActiveSelf(_lbRankPercent.gameObject, percentRanking >= 1);

        // The wording uses 611 at 50 or below and 612 above, and is empty below 1. At exactly 50
        // the number shown is 100 minus 50.
        _lbRankText.text = string.Format(StrUtil.instance.Get(610),
            percentRanking >= 1 ? percentRanking <= 50 ? StrUtil.instance.Get(611) : StrUtil.instance.Get(612) : string.Empty);

        // 學院列表
        _wrap.maxIndex = Mathf.Max(5, _dataList.Count - 1);
        // maxIndex is at least 5 even with fewer schools. Rows past the data count are deactivated
        // below, and ItemChange skips inactive rows, so those rows do not index past the list; rows
        // within it are shown again.
        List<Transform> transList = _dataGrid.GetChildList();
        Transform trans = null;
        SchoolSlot slot = null;
        Character.SchoolInfo data = null;
        for (int i = 0; i < transList.Count; i++) {
            trans = transList[i];
            if (i < _dataList.Count) {
                data = _dataList[i];
                NGUITools.SetActiveSelf(trans.gameObject, true);
                slot = trans.GetComponent<SchoolSlot>();
                // Rows are named by rank, and ItemChange renames reused rows the same way.
                slot.gameObject.name = _dataList[i].rank.ToString();
                slot.SetData(data);
            }
            else
                NGUITools.SetActiveSelf(trans.gameObject, false);
        }
        // The grid is laid out again after rows were hidden, and then the scroll view is reset to
        // its start.
        _dataGrid.Reposition();

        _scrollView.ResetPosition();
    }

    /// <summary>
    /// realIndex is the data index that the reused row now shows.
    /// </summary>
    private void ItemChange(GameObject go, int wrapIndex, int realIndex) {
        if (go.activeInHierarchy) {
            SchoolSlot slot = go.GetComponent<SchoolSlot>();
            slot.SetData(_dataList[realIndex]);
            go.name = _dataList[realIndex].rank.ToString();
        }
    }

    /// <summary>
    /// DayOfWeek runs from Sunday 0 to Saturday 6, so 7 minus it is the number of days to add.
    /// Wednesday (3) adds 4, and a Sunday adds 7, which gives the following Sunday. The result is
    /// truncated to midnight.
    /// </summary>
    private void DueDate() {
        DateTime time = new DateTime(NLServerTime.time);

        int weekDay = 7 - (int)time.DayOfWeek;

        time = time.AddDays(weekDay);

        _dueDate = new DateTime(time.Year, time.Month, time.Day);
    }

    public void OnBtnClick() {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        // These buttons share one handler and are told apart by GameObject name.
        switch (UIButton.current.name) {
            case "btnFBShare":
                if (FB.IsLoggedIn)
                {
                    Character.SchoolInfo mySchoolInfo = _dataList.Find(x => x.school_id == Character.ins.schoolID.ToString());
                    // Shares only when the player's school is in the list; it posts the shared
                    // rank from SetRanking.
                    if (mySchoolInfo != null)
                        FBFeed.instance.FeedLeaderBoard(mySchoolInfo.rank);
                }
                else
                {
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, StrUtil.instance.Get(613), "OnConfirm", this);
                    // Leaves before the shared break; the dialog receives OnConfirm by name, with
                    // this controller as the target.
                    return;
                }
                break;
            case "btnReward":
                OpenRewardList();
                break;
            case "btnOK":
                UIButton.current.GetComponent<UIPlayTween>().Play(false);
                break;
        }
    }

    public void OnConfirm(DialogOption.OptionType option) {
        // Reopening first reruns the sort and the layout; only an answer other than Cancel then
        // opens settings.
        Open();

        if (option == DialogOption.OptionType.Cancel)
            return;

        UISettingController.instance.OpenTween();
    }

    private void OpenRewardList() {
        NGUITools.SetActiveSelf(_pnRewardList, true);
        // Escape is unbound while the reward panel is up and restored by CloseRrwardList.
        _keyBack.keyCode = 0;

        List<Transform> transList = _gridReward.GetChildList();

        object[] list = DBFManager.scoreBordRewardLib.GetList();
        // Fills the pooled reward slots in table order and hides slots past the table length;
        // table rows beyond the slot count get no slot.
        for (int i = 0; i < transList.Count; i++) {
            Transform trans = transList[i];

            if (i < list.Length) {
                Model.DBF.ScoreBordRewardLib data = list[i] as Model.DBF.ScoreBordRewardLib;

                LeaderBoardRewardSlot slot = trans.GetComponent<LeaderBoardRewardSlot>();
                slot.SetData(data);
            }
            else
                NGUITools.SetActiveSelf(trans.gameObject, false);
        }

        _pnRewardList.GetComponent<UIPlayTween>().Play(true);
    }

    public void CloseRrwardList() {
        NGUITools.SetActiveSelf(_pnRewardList, false);
        _keyBack.keyCode = KeyCode.Escape;
    }
}
