/*
 * Drives the startup screen. Start shows the stored student number, starts the music, destroys
 * leftover singleton managers, resets the GameBase flags, hides every panel and launches
 * DownloadVerFile. That coroutine reads the remote XML config and shows the store panel if the
 * app's major.minor version is behind. Otherwise it fetches the version asset bundle and either
 * shows DataLoading or calls ReadyToStart. DataLoading's completion event also leads to
 * ReadyToStart, which sets _ready and arms Update. The next mouse release swaps the spinner for
 * the tap prompt, and ClickToStart waits on _ready before loading the main scene.
 */
using GamePlay;
using LitJson;
using BelsaLix;
using BelsaLix.Socket.Team;
using UnityEngine;
using System;
using System.Collections;
using System.Xml;
using System.IO;
using BelsaLix.Socket;

public class GameMain_Start : MonoBehaviour
{
    /// <summary>
    /// Keeps DownloadVerFile from running twice at once; it is reset only when the config download
    /// fails.
    /// </summary>
    private bool _checking = false;

    private bool _ready;

    /// <summary>
    /// Starts true so Update ignores input; ReadyToStart sets it false so that one mouse release is
    /// awaited.
    /// </summary>
    private bool _clickToStart = true;

    [SerializeField]
    private UIPlayAnimation _pa;

    [SerializeField]
    private DataLoading _dataLoading;

    [SerializeField]
    private GameObject _cycle;

    [SerializeField]
    private GameObject _click;

    [SerializeField]
    private GameObject _goStore;

    [SerializeField]
    private UILabel _lbUID;

    private int lastAppVer;

    void Awake()
    {
        // Subscribed in Awake so the handler is already attached when Start runs and DataLoading
        // may later be shown.
        _dataLoading.onDownLoadComplete += OnDownLoadComplete;
    }
    
    void OnDestroy()
    {
        _dataLoading.onDownLoadComplete -= OnDownLoadComplete;
    }

	// Use this for initialization
	void Start ()
    {
        var loginInfo = PlayerPrefManager.instance.GetLoginInfo();
        if (loginInfo.Keys.Contains("UID"))
        {
            _lbUID.text = ("學籍編號：" + loginInfo["UID"].ToString());
        }
        else
        {
            _lbUID.text = string.Empty;
        }

        SoundManager.instance.PlayBGM(6, loop: true, time: 1f);

        ClearManager();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Both start equal to the stored version; DownloadVerFile overwrites newVersion from the
        // config, and a difference then selects the content download.
        GameBase.version = GameBase.newVersion = PlayerPrefManager.instance.GetVersion();
        GameBase.abInit = false;
        GameBase.login = false;

        NGUITools.SetActiveSelf(_cycle, false);
        NGUITools.SetActiveSelf(_dataLoading.gameObject, false);
        NGUITools.SetActiveSelf(_click, false);
        NGUITools.SetActiveSelf(_goStore, false);
        _pa.enabled = false;

        StartCoroutine(DownloadVerFile());
    }

    public void ClickToStart()
    {
        _pa.enabled = false;
        StartCoroutine(GoStart());
    }

    IEnumerator GoStart()
    {
        // Polls every 0.1 s, so a tap that arrives before ReadyToStart loads the scene only once
        // content is ready.
        while (!_ready)
            yield return new WaitForSeconds(0.1f);

        SceneLoader.ins.LoadLevel(Scenes.Main);
    }

    // Update is called once per frame
    void Update ()
    {
        if (!_clickToStart)
        {
            if (Input.GetMouseButtonUp(0))
            {
                _clickToStart = true;
                NGUITools.SetActiveSelf(_cycle, false);
                NGUITools.SetActiveSelf(_click, true);
            }
        }
	}

    IEnumerator DownloadVerFile()
    {
        if (_checking)
            yield break;

        _checking = true;
        string platform = "Android";

        GameBase.versionFileUrl = string.Format(GameBase.versionFileUrl, platform);
        WWW www = new WWW(GameBase.configUrl);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            _checking = false;
            yield break;
        }

        XmlDocument xd = new XmlDocument();
        StringReader reader = new StringReader(www.text);
        reader.Read();
        xd.Load(reader);
        string version = GameBase.newVersion = xd.SelectSingleNode("data/" + platform + "/version").InnerText;
        // Weighs the first two dot-separated parts as major * 1000 + minor, e.g. "1.3.0" gives 1003
        // and a bundle version "1.2" gives 1002, so 1003 > 1002 shows the store panel; a version
        // with fewer than two parts throws here.
        lastAppVer = int.Parse(version.Split('.')[0]) * 1000 + int.Parse(version.Split('.')[1]);
        int nowAppVer = int.Parse(GameBase.bundleVersion.Split('.')[0]) * 1000 + int.Parse(GameBase.bundleVersion.Split('.')[1]);
        
        if (lastAppVer > nowAppVer)
        {                        
            NGUITools.SetActiveSelf(_goStore, true);
            // Stops without calling ReadyToStart, so the screen stays on the store panel and
            // _checking stays true.
            yield break;
        }

        GameBase.php = xd.SelectSingleNode("data/connect/user/php").InnerText;
        GameBase.rootUrl = xd.SelectSingleNode("data/connect/user/url").InnerText;
        GameBase.versionFileUrl = xd.SelectSingleNode("data/connect/user/versionUrl").InnerText;
        GameBase.versionFileUrl = string.Format(GameBase.versionFileUrl, platform);
        WWW www1 = new WWW(GameBase.versionFileUrl);
        yield return www1;

        if (www1.error != null)
        {
            Debug.LogError(www1.error);
            yield break;
        }

        string fileName = Path.GetFileName(GameBase.versionFileUrl);
        // The bundle must contain a text asset named like the URL's final path segment.
        TextAsset tAsset = www1.assetBundle.LoadAsset<TextAsset>(fileName);
        GameBase.versionFileText = tAsset.text;
        // Unload(false) releases the bundle but keeps the already loaded TextAsset.
        www1.assetBundle.Unload(false);

        if (GameBase.version != GameBase.newVersion)
        {
            NGUITools.SetActiveSelf(_dataLoading.gameObject, true);
        }
        else
        {
            ReadyToStart();
        }
    }

    /// <summary>
    /// Destroys singleton managers left from an earlier session; each is null-checked because none
    /// may exist on first launch.
    /// </summary>
    void ClearManager()
    {
        if (DBFManager.instance != null)
            Destroy(DBFManager.instance.gameObject);

        if (FBManager.instance != null)
            Destroy(FBManager.instance.gameObject);

        if (Character.ins != null)
            Destroy(Character.ins.gameObject);      
        
        if (NetworkManager.instance != null)
            Destroy(NetworkManager.instance.gameObject);

        if (ShopManager.instance != null)
            Destroy(ShopManager.instance.gameObject);        
        
        if (AssetsManager.instance != null)
            Destroy(AssetsManager.instance.gameObject);
        
        if(TeamRoomManager.instance != null)
            Destroy(TeamRoomManager.instance.gameObject);
    }

    void OnDownLoadComplete()
    {
        ReadyToStart();
    }

    /// <summary>
    /// Reached directly when versions match or after DataLoading finishes; it shows the spinner and
    /// enables the animation until Update sees a release.
    /// </summary>
    void ReadyToStart()
    {
        _ready = true;
        _clickToStart = false;
        NGUITools.SetActiveSelf(_dataLoading.gameObject, false);
        NGUITools.SetActiveSelf(_cycle, true);
        _pa.enabled = true;
    }

    public void GoStore()
    {
        // If opening the market scheme throws, it falls back to the web store page; the app quits
        // in both cases.
        try
        {
            Application.OpenURL("market://details?id=YOUR_APP_PACKAGE_ID&ver=" + GameBase.newVersion);
        }
        catch (Exception ex)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE_ID&ver=" + GameBase.newVersion);
            Debug.Log(ex);
        }
        Application.Quit();
    }

    IEnumerator OpenUrliOS()
    {
        string url = "http://itunes.apple.com/lookup?id=YOUR_APP_STORE_ID";
        WWW www = new WWW(url);
        yield return www;
        // A network error throws inside the coroutine, ending it before Application.Quit runs.
        if (!string.IsNullOrEmpty(www.error))
        {
            throw new Exception(www.error);
        }

        JsonData jd = JsonMapper.ToObject(www.text);
        // Opens the first result's page only when the lookup returned at least one match, then
        // quits either way.
        if (int.Parse(jd["resultCount"].ToString()) > 0)
        {
            url = jd["results"][0]["trackViewUrl"].ToString();
            Application.OpenURL(url);
        }
        Application.Quit();
    }
}
