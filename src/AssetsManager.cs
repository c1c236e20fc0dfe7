/*
 * Keeps the assets taken from the content bundles (LoadAssetBundle.AddAsset) by their key, so that
 * "NpcPrefabs/Npc001_Ani" finds the asset stored under "NpcPrefabs/Npc001_Ani.ab". An asset no
 * bundle brought is looked up among the built-in resources instead. Kept across scenes until the
 * start screen clears it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AssetsManager : MonoBehaviour
{
    static AssetsManager _instance = null;
    public static AssetsManager instance
    {
        get { return _instance; }
    }

    private Dictionary<string, Object> _assets = new Dictionary<string, Object>();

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

    public void AddAsset(string key, Object asset)
    {
        _assets[AssetPath(key)] = asset;
    }

    /// <summary>
    /// Only prefabs are asked for without a type, so the built-in fallback looks for a GameObject.
    /// </summary>
    public Object GetAsset(string path)
    {
        Object asset = null;
        if (_assets.TryGetValue(AssetPath(path), out asset) && asset != null)
        {
            return asset;
        }
        return Resources.Load<GameObject>(path);
    }

    public T GetAsset<T>(string path) where T : Object
    {
        Object asset = null;
        if (_assets.TryGetValue(AssetPath(path), out asset) && asset is T)
        {
            return (T)asset;
        }
        return Resources.Load<T>(path);
    }

    /// <summary>
    /// The key without its extension, with '/' separators.
    /// </summary>
    static string AssetPath(string key)
    {
        string dir = Path.GetDirectoryName(key).Replace('\\', '/');
        string name = Path.GetFileNameWithoutExtension(key);
        return string.IsNullOrEmpty(dir) ? name : dir + "/" + name;
    }
}
