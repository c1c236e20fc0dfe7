/*
 * Loads content bundles once, while GameBase.abInit is false: it unloads bundles kept from an
 * earlier run, shows the loading screen, reads the version JSON, then hands off to the target
 * scene load. The JSON is keyed by the index strings "0" to "8", and each key holds a map of file
 * names. The index is cast to PackType, which decides how CallLoadFile treats each file that
 * exists under the persistent data path. Bundles that stay open go into a static list so a later
 * init can unload them. The data-table bundle is read and unloaded at once. Files load one after
 * another, each awaited before the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.IO;
public class LoadAssetBundle : MonoBehaviour
{
	/// <summary>
	/// The GameBase.abInit flag makes bundle loading happen only once, and later entries skip
	/// straight to the target scene load.
	/// </summary>
	IEnumerator Start ()
	{
        if (!GameBase.abInit)
        {
            ClearAllAB();
            LoadingManager.instance.SetLoading(true);
            yield return StartCoroutine(LoadAssetsBundle(GameBase.versionFileText));
            GameBase.abInit = true;
        }
        SceneManager.ins.StartLoadTargetScene();
	}

    /// <summary>
    /// Static, so bundles opened by one instance can still be unloaded by ClearAllAB in a later
    /// one.
    /// </summary>
    private static List<AssetBundle> assetbundleList = new List<AssetBundle>();

    IEnumerator LoadAssetsBundle(string json)
    {
        JsonData js = JsonMapper.ToObject(new JsonReader(json) { AllowComments = false, AllowSingleQuotedStrings = false });
        Dictionary<string, string> dic = new Dictionary<string, string>();
        string result_json = string.Empty;
        string path = string.Empty;
        // Keys "0" to "8" are read in order, skipping "2", and each index becomes the PackType
        // passed on.
        for (int i = 0; i < 9; i++)
        {
            if (i == (int)PackType.Scene)
            {
                continue;
            }
            result_json = js[i.ToString()].ToString();
            dic = JsonMapper.ToObject<Dictionary<string, string>>(result_json);

            foreach (var k in dic)
            {
                path = Application.persistentDataPath + "/" + k.Key;
                // Files listed in the JSON but absent on the device are skipped rather than
                // treated as errors.
                if (!File.Exists(path))
                {
                    continue;
                }
                yield return StartCoroutine(CallLoadFile(path, (PackType)i, k.Key));
            }
        }
    }

    IEnumerator CallLoadFile(string path, PackType type, string key)
    {
        AssetBundle ab = null;
        // The asset name inside a bundle is the key with its extension swapped, so "npc_01.ab"
        // gives "npc_01.prefab".
        string assetsName = Path.ChangeExtension(key, "prefab");
        switch(type)
        {
            case PackType.StreamingAssets:
            case PackType.Atlas:
            case PackType.MyFont:
                path = "file:///" + path;
                using (WWW www = new WWW(path))
                {
                    yield return www;
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        // A read error throws here, which ends this coroutine with an exception.
                        throw new System.Exception(www.error);
                    }
                    ab = www.assetBundle;
                }
                // These bundles stay loaded until ClearAllAB runs on a later init.
                assetbundleList.Add(ab);
                break;
            case PackType.Sprite:
            case PackType.AttachBuilding:
            case PackType.Npc:
                path = "file:///" + path;
                using (WWW www = new WWW(path))
                {
                    yield return www;
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        throw new System.Exception(www.error);
                    }
                    ab = www.assetBundle;
                }
                assetbundleList.Add(ab);
                // Loads the one prefab named after the key and registers it with AssetsManager
                // under the original key, not under the .prefab name.
                AssetBundleRequest abr = ab.LoadAssetAsync(assetsName);
                yield return abr;
                AssetsManager.instance.AddAsset(key, abr.asset);
                break;
            case PackType.Sound:
                break;
            case PackType.DBF:
                path = "file:///" + path;
                using (WWW www = new WWW(path))
                {
                    yield return www;
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        throw new System.Exception(www.error);
                    }
                    ab = www.assetBundle;
                }
                yield return StartCoroutine(DBFManager.instance.LoadData(ab));
                // DBFManager parses the tables first. Unload(false) then frees the bundle but
                // keeps the objects already loaded, which is why it never enters the list.
                ab.Unload(false);

                break;
            default:
                break;
        }
    }

    void ClearAllAB()
    {
        // Unload(false) leaves assets already taken from each bundle alive.
        for (int i = 0; i < assetbundleList.Count; i++)
        {
            assetbundleList[i].Unload(false);
        }
        assetbundleList.Clear();
    }
}
