/*
 * Keeps the player's local settings and records in PlayerPrefs, each record as one JSON text:
 * login (UID, PWD, connectID), the last battle (mode, gateID, charID), news (needGotoFans, read),
 * push (activity), settings (Music, Sound, ...), the rewarded-ad count of the day, the invited
 * friends' names, the content version and the rate-the-app counter. Boolean values are stored as
 * JSON booleans, so ToString() gives "True" or "False" as the callers compare. Kept across scenes.
 */
using System;
using UnityEngine;
using LitJson;

public class PlayerPrefManager : MonoBehaviour
{
    const string KEY_LOGIN = "LoginInfo";
    const string KEY_BATTLE = "BattleInfo";
    const string KEY_NEWS = "NewsInfo";
    const string KEY_PUSH = "PushInfo";
    const string KEY_SETTING = "Setting";
    const string KEY_AD_REWARD = "ADRewardInfo";
    const string KEY_INVITE = "InviteFriendName";
    const string KEY_VERSION = "Version";
    const string KEY_USE_HP = "UseHpTimes";
    const string KEY_MUSIC_VOL = "MusicVolume";
    const string KEY_SOUND_VOL = "SoundVolume";

    static PlayerPrefManager _instance = null;
    public static PlayerPrefManager instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    #region login
    public JsonData GetLoginInfo()
    {
        return Load(KEY_LOGIN, "{}");
    }

    public void SetLoginInfo(string uid, string pwd, string connectID)
    {
        JsonData jd = new JsonData();
        jd["UID"] = uid;
        jd["PWD"] = pwd;
        jd["connectID"] = connectID;
        Save(KEY_LOGIN, jd);
    }
    #endregion

    #region battle
    public JsonData GetBattleInfo()
    {
        return Load(KEY_BATTLE, "{}");
    }

    public void SetBattleInfo(Enum_BattleMode mode, int gateID, int charID)
    {
        JsonData jd = new JsonData();
        jd["mode"] = (int)mode;
        jd["gateID"] = gateID;
        jd["charID"] = charID;
        Save(KEY_BATTLE, jd);
    }
    #endregion

    #region news
    /// <summary>
    /// needGotoFans is true until the player has visited the fan page; read, when present, is the
    /// JSON text of the read announcement ids.
    /// </summary>
    public JsonData GetNewsInfo()
    {
        return Load(KEY_NEWS, "{\"needGotoFans\":true}");
    }

    public void SetNewsInfo(bool gotoFans, int[] readNewsIDs)
    {
        JsonData jd = new JsonData();
        jd["needGotoFans"] = gotoFans;
        jd["read"] = JsonMapper.ToJson(readNewsIDs);
        Save(KEY_NEWS, jd);
    }
    #endregion

    #region push
    public JsonData GetPushInfo()
    {
        return Load(KEY_PUSH, "{\"activity\":true}");
    }

    public void SetPushInfo(bool on)
    {
        JsonData jd = GetPushInfo();
        jd["activity"] = on;
        Save(KEY_PUSH, jd);
    }
    #endregion

    #region setting
    public JsonData GetSetting()
    {
        return Load(KEY_SETTING, "{}");
    }

    /// <summary>
    /// Music and sound volume, each 0 to 1.
    /// </summary>
    public float[] GetVolume()
    {
        return new float[] { PlayerPrefs.GetFloat(KEY_MUSIC_VOL, 1f), PlayerPrefs.GetFloat(KEY_SOUND_VOL, 1f) };
    }
    #endregion

    #region ad reward
    /// <summary>
    /// openTimes counts the rewarded-ad offers opened today; a record of an earlier day reads as a
    /// new day with no offer opened.
    /// </summary>
    public JsonData GetADRewardInfo()
    {
        JsonData jd = Load(KEY_AD_REWARD, "{}");
        if (!jd.Keys.Contains("date") || jd["date"].ToString() != Today())
        {
            jd = new JsonData();
            jd["openTimes"] = 0;
            jd["value"] = 0;
            jd["date"] = Today();
        }
        return jd;
    }

    public void SetADRewardInfo(int openTimes, int value)
    {
        JsonData jd = new JsonData();
        jd["openTimes"] = openTimes;
        jd["value"] = value;
        jd["date"] = Today();
        Save(KEY_AD_REWARD, jd);
    }

    string Today()
    {
        return DateTime.Now.ToString("yyyyMMdd");
    }
    #endregion

    #region invite
    /// <summary>
    /// The friends already invited, as an array of { "name": ... }.
    /// </summary>
    public JsonData GetInviteFriendName()
    {
        return Load(KEY_INVITE, "[]");
    }

    public void AddInviteFriendName(string[] names)
    {
        JsonData jd = GetInviteFriendName();
        for (int i = 0; i < names.Length; i++)
        {
            if (HasName(jd, names[i]))
            {
                continue;
            }
            JsonData item = new JsonData();
            item["name"] = names[i];
            jd.Add(item);
        }
        Save(KEY_INVITE, jd);
    }

    bool HasName(JsonData list, string name)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i]["name"].ToString() == name)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region version
    /// <summary>
    /// The content version last downloaded; empty before the first download.
    /// </summary>
    public string GetVersion()
    {
        return PlayerPrefs.GetString(KEY_VERSION, string.Empty);
    }

    public void SetVersion(string version)
    {
        PlayerPrefs.SetString(KEY_VERSION, version);
        PlayerPrefs.Save();
    }
    #endregion

    /// <summary>
    /// The rate-the-app counter; -1 once the player has answered the dialog.
    /// </summary>
    public void SetUseHpTimes(int times)
    {
        PlayerPrefs.SetInt(KEY_USE_HP, times);
        PlayerPrefs.Save();
    }

    JsonData Load(string key, string empty)
    {
        return JsonMapper.ToObject(PlayerPrefs.GetString(key, empty));
    }

    void Save(string key, JsonData jd)
    {
        PlayerPrefs.SetString(key, jd.ToJson());
        PlayerPrefs.Save();
    }
}
