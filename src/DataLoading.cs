/*
 * The download panel of the start screen. When shown with a content version to fetch, it downloads
 * every file that the version text lists (GameBase.rootUrl + "/" + key) into the persistent data
 * path, one after another, showing the count done. When all are stored it keeps the new version
 * (PlayerPrefManager) and raises onDownLoadComplete. A failed download stops it with the error
 * logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;

public class DataLoading : MonoBehaviour
{
    public Action onDownLoadComplete;

    [SerializeField]
    private UILabel _lbProgress;

    private bool _loading = false;

    void OnEnable()
    {
        // Shown only when the stored version differs from the config's, after the version text
        // has been read.
        if (_loading || GameBase.version == GameBase.newVersion || string.IsNullOrEmpty(GameBase.versionFileText))
        {
            return;
        }
        StartCoroutine(DownLoad());
    }

    IEnumerator DownLoad()
    {
        _loading = true;
        List<string> keys = ReadKeys(GameBase.versionFileText);

        for (int i = 0; i < keys.Count; i++)
        {
            _lbProgress.text = string.Format("{0}/{1}", i, keys.Count);
            string url = GameBase.rootUrl + "/" + keys[i];
            using (WWW www = new WWW(url))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("DataLoading: " + url + " " + www.error);
                    _loading = false;
                    yield break;
                }
                string path = Application.persistentDataPath + "/" + keys[i];
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, www.bytes);
            }
        }
        _lbProgress.text = string.Format("{0}/{1}", keys.Count, keys.Count);
        Debug.Log("DataLoading: " + keys.Count + " files stored, version " + GameBase.newVersion);

        PlayerPrefManager.instance.SetVersion(GameBase.newVersion);
        GameBase.version = GameBase.newVersion;
        _loading = false;

        if (onDownLoadComplete != null)
        {
            onDownLoadComplete();
        }
    }

    /// <summary>
    /// The version text is a JSON object keyed "0" to "8" by PackType; each value is the JSON text
    /// of a map from file key to hash.
    /// </summary>
    List<string> ReadKeys(string json)
    {
        List<string> keys = new List<string>();
        JsonData js = JsonMapper.ToObject(json);
        foreach (string index in js.Keys)
        {
            Dictionary<string, string> dic = JsonMapper.ToObject<Dictionary<string, string>>(js[index].ToString());
            foreach (var k in dic)
            {
                if (!keys.Contains(k.Key))
                {
                    keys.Add(k.Key);
                }
            }
        }
        return keys;
    }
}
