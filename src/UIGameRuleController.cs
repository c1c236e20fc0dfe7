/*
 * Shows the rules, FAQ and terms-of-use screen, driven by three toggles. For rules or FAQ, rows
 * from the matching DBF table are copied into pre-built table children, extra children are hidden,
 * and a layout pass is left to FixedUpdate. For terms on iOS or Android, the web view added in
 * Open is shown instead of the table. The web view is hidden on returning to a text tab or
 * pressing a button, and destroyed when the close tween ends, just before the settings screen
 * opens.
 */
using UnityEngine;
using System.Collections.Generic;

using Model.DBF;

using Kogarasi.WebView;

public class UIGameRuleController : UIFrameWork.UIController
{
    private static UIGameRuleController _instance = null;
    public static UIGameRuleController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIGameRuleController>();
            }

            return _instance;
        }
    }

    [SerializeField]
    private UIToggle _togRule;
    [SerializeField]
    private UIToggle _togQue;
    [SerializeField]
    private UIToggle _togLaw;

    /// <summary>
    /// Rows of the current tab; SetText reads every one as GameRulesLib.
    /// </summary>
    private object[] _data = new object[0];
    [SerializeField]
    private UITable _dataTable;

    [SerializeField]
    private UIScrollView _scrollView;

    /// <summary>
    /// Read once in Awake, so a tab can show no more rows than there are children.
    /// </summary>
    private List<Transform> _childList;
    private bool reposition = false;

    void Awake()
    {
        _childList = _dataTable.GetChildList();
    }


    public override void Open(params object[] values)
    {
        base.Open();

        // Only mobile builds get a web view; elsewhere _wed stays null and the terms tab shows
        // nothing new.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            _wed = gameObject.AddComponent<WebViewBehavior>();
        }

        _togRule.value = true;
        _togQue.value = false;
        _togLaw.value = false;

        UpdateUI();
    }

    public override void Close()
    {
        // Closing an already hidden screen does nothing.
        if (!visible)
        {
            return;
        }

        base.Close();
    }

    void FixedUpdate()
    {
        // Layout runs once after each content change, here rather than inside UpdateUI.
        if (reposition)
        {
            _dataTable.Reposition();
            _scrollView.ResetPosition();
            reposition = false;
        }
    }

    void UpdateUI()
    {
        if (!_togLaw.value)
        {
            if (_wed != null)
            {
                _wed.SetVisibility(false);
            }

            NGUITools.SetActive(_dataTable.gameObject, true);

            // A table is chosen only when exactly one toggle is on; any other combination returns
            // and leaves the rows unchanged.
            if (_togRule.value && !_togQue.value && !_togLaw.value)
            {
                _data = DBFManager.gameRulesLib.GetList();
            }
            else if (_togQue.value && !_togRule.value && !_togLaw.value)
            {
                _data = DBFManager.quesAndAnsLib.GetList();
            }
            else if (_togLaw.value && !_togQue.value && !_togRule.value)
            {
                _data = DBFManager.termsOfUseLib.GetList();
            }
            else
            {
                return;
            }

            Transform t = null;
            for (int i = 0; i < _childList.Count; i++)
            {
                t = _childList[i];
                if (i < _data.Length)
                {
                    NGUITools.SetActiveSelf(t.gameObject, true);
                    SetText(t, i);
                    continue;
                }

                NGUITools.SetActiveSelf(t.gameObject, false);
            }

            // Asks FixedUpdate to reposition the table and reset the scroll.
            reposition = true;
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                NGUITools.SetActive(_dataTable.gameObject, false);

                _callback = new RuleWebViewCallback();

                if (_wed != null)
                {
                    _wed.LoadURL("https://terms.example/html/WitCombat/terms/index.html");
                    _wed.SetVisibility(true);
                    _wed.setCallback(_callback);

                    // Margins are in UI units and are divided by the root's pixel-size adjustment
                    // to get screen pixels; with an adjustment of 2, 486 becomes 243.
                    var adjustment = UIRoot.list[0].GetPixelSizeAdjustment(Screen.height);
                    _wed.SetMargins((int)(105 / adjustment), (int)(486 / adjustment), (int)(105 / adjustment), (int)(344 / adjustment));
                }
            }
        }
    }

    /// <summary>
    /// A Sign of "-1" leaves the sign label empty; the content goes into the lbText child.
    /// </summary>
    void SetText(Transform t, int idx)
    {
        var data = _data[idx] as GameRulesLib;
        t.GetComponent<UILabel>().text = (data.Sign != "-1") ? data.Sign : string.Empty;
        t.FindChild("lbText").GetComponent<UILabel>().text = data.Content;
    }
    
    #region UI

    public void OnValueChange()
    {
        UpdateUI();
    }

    /// <summary>
    /// Hides the web view so it does not stay on top while other UI is shown.
    /// </summary>
    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);

        if (_wed != null)
        {
            _wed.SetVisibility(false);
        }
    }

    public void OnTweenEnd()
    {
        // Only the close button's tween closes the screen, destroys the web view and opens the
        // settings screen.
        switch (UIPlayTween.current.name)
        {
            case "btnClose":
                {  
                    Close();

                    if (_wed != null)
                    {
                        Destroy(_wed);
                    }

                    UISettingController.instance.OpenTween();
                }
                break;
        }
    }

    #endregion

    private WebViewBehavior _wed;
    private RuleWebViewCallback _callback;

    /// <summary>
    /// Only logs load start, finish and failure; it does not change the screen.
    /// </summary>
    private class RuleWebViewCallback : IWebViewCallback
    {
        public RuleWebViewCallback()
        {
        }
        public void onLoadStart(string url)
        {
            Debug.Log("call onLoadStart : " + url);
        }
        public void onLoadFinish(string url)
        {
            Debug.Log("call onLoadFinish : " + url);
        }
        public void onLoadFail(string url)
        {
            Debug.Log("call onLoadFail : " + url);
        }
    }
}
