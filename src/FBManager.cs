/*
 * Wraps the Facebook SDK for a single persistent scene object: it starts init and login, runs
 * graph GET queries, and fetches the friend and invitable-friend lists. Each list is cached in a
 * public field and announced through its own listener delegate. Profile pictures are downloaded by
 * a coroutine and kept in a dictionary by ID. Listeners should be attached before calling the list
 * methods, because the cached path notifies them straight away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook;
using LitJson;

public class FBManager : MonoBehaviour 
{
    public class FriendFBData
    {
        public string name      = string.Empty;
        public string id        = string.Empty;
        public int    lv        = 1;
    }

    public class InviteData
    {
        public Texture2D  texture;
        public string lastName      = string.Empty;
        public string firstName     = string.Empty;
        public string name          = string.Empty;
        public string pictureUrl    = string.Empty;
        public string ID            = string.Empty;
    }

    private static FBManager _instance = null;
    public static FBManager instance
    {
        get { return _instance; }
        set { _instance = value; }
    }

    public List<FriendFBData>               friendList  = new List<FriendFBData>();
    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check; it fires on both the
    /// cached path and the network path.
    /// </summary>
    public System.Action                    onGetFriendList = () => { };
    public List<InviteData>                 inviteList  = new List<InviteData>();
    public System.Action                    onGetInviteList = () => { };
    /// <summary>
    /// Keyed by user ID; a null value means a download has started but has not stored a texture.
    /// </summary>
    public Dictionary<string, Texture2D>    picDic      = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The first instance survives scene loads and later copies destroy themselves, so the lists
    /// and picture cache have only one owner.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void CallFBInit(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
    {
        FB.Init(onInitComplete, onHideUnity, null);
    }

    public void CallFBLogin(string scope = "", FacebookDelegate loginCallback = null)
    {
        FB.Login(scope, loginCallback);
    }

    /// <summary>
    /// When not logged in, it returns without calling apiCallBack, so the caller gets no reply at
    /// all.
    /// </summary>
    public void CallFBAPI(string scope = "", FacebookDelegate apiCallBack = null, Dictionary<string, string> formData = null)
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }

        FB.API(scope, HttpMethod.GET, apiCallBack, formData);
    }

    public void CallGetFBList()
    {
        // A non-empty list counts as cached; after an empty reply the list stays empty, so the
        // next call queries again.
        if (friendList.Count > 0)
        {
            onGetFriendList();
            return;
        }

        var uri = "/me/friends?limit=5000&offset=0";
        FB.API(uri, HttpMethod.GET, FBFriendsCallBack);
    }

    void FBFriendsCallBack(FBResult result)
    {
        // On error the list is cleared and listeners are notified as after an empty reply; the
        // next call queries again.
        if (string.IsNullOrEmpty(result.Error) == false)
        {
            friendList.Clear();
            onGetFriendList();
            return;
        }

        JsonData dic = JsonMapper.ToObject(result.Text);
        // With no entries, the previous list is kept and listeners are still notified.
        if (dic["data"].Count > 0)
        {
            friendList = JsonMapper.ToObject<List<FriendFBData>>(dic["data"].ToJson());
        }

        onGetFriendList();
    }

    public void CallGetInviteList()
    {
        if (inviteList.Count > 0)
        {
            onGetInviteList();
            return;
        }

        var uri = "me/invitable_friends?fields=first_name,last_name,name,picture.width(128).height(128)&limit=5000&offset=0";
        FB.API(uri, HttpMethod.GET, FBInviteCallBack);
    }

    void FBInviteCallBack(FBResult result)
    {
        if (result.Error != null)
        {
            onGetInviteList();
            return;
        }
        
        JsonData dic = JsonMapper.ToObject(result.Text);
        // Entries are appended, never replaced, so each reply adds to whatever the list already
        // holds.
        for (int i = 0; i < dic["data"].Count; i++)
        {
            JsonData data = JsonMapper.ToObject(dic["data"][i].ToJson());
            InviteData iData = new InviteData();
            iData.lastName = data["last_name"].ToString();
            iData.firstName = data["first_name"].ToString();
            iData.name = data["name"].ToString();
            iData.ID = data["id"].ToString();
            iData.pictureUrl = data["picture"]["data"]["url"].ToString();

            this.inviteList.Add(iData);
        }
        onGetInviteList();
    }

    /// <summary>
    /// The texture is the coroutine's last yielded value. Setting null first means a second call
    /// for the same ID yields null and does not start another download.
    /// </summary>
    public IEnumerator DownFBPic(string fbID, int width, int height)
    {
        if (picDic.ContainsKey(fbID) == false)
        {
            picDic[fbID] = null;
            string url = string.Format("http://graph.facebook.com/{0}/picture?width={1}&height={2}", fbID, width, height);
            WWW www = new WWW(url);
            yield return www;
            // On failure the entry stays null and the coroutine ends without yielding a texture.
            if (string.IsNullOrEmpty(www.error) == false)
            {
                Debug.Log(www.error);
                yield break;
            }

            picDic[fbID] = www.texture;
            yield return www.texture;
        }
        else
        {
            yield return picDic[fbID];
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance resets the static reference and listeners, so a destroyed
        // duplicate leaves the live one untouched.
        if (this == _instance)
        {
            _instance = null;

            onGetFriendList = () => { };
            onGetInviteList = () => { };

            friendList.Clear();
        }
    }
}
