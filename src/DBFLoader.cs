/*
 * Holds one data table as a map from integer id to row object, with lookup by id, a copied list
 * and a resumable cursor over the rows. Each loader adds itself to DBFManager.allLoader when
 * built. Load fills the map from a JSON text asset in a bundle whose keys are the ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Model.DBF;

public class DBFLoader
{

    /// <summary>
    /// A shared cursor for MoveNext and Current, rebuilt by Reset whenever the map changes.
    /// </summary>
    IEnumerator itor;

    private Dictionary<int, object> _dataDic = new Dictionary<int, object>();
    public DBFLoader()
    {
        DBFManager.allLoader.Add(this);
    }

    public IEnumerator Load<T>(string fileName, AssetBundle assetBundle = null)
    {
        // Without a bundle the text stays an empty JSON object, which loads no rows.
        string strData = "{}";
        if (null != assetBundle)
        {
            AssetBundleRequest abr = assetBundle.LoadAssetAsync<TextAsset>(fileName);
            yield return abr;
            strData = (abr.asset as TextAsset).text;
        }


        // Each top-level JSON key is an id string such as "1001" and becomes the row's GUID. Rows
        // that are not DBFItemBase are skipped.
        Dictionary<string, T> dic = JsonMapper.ToObject<Dictionary<string, T>>(strData);
        foreach (var entry in dic)
        {
            DBFItemBase item = entry.Value as DBFItemBase;
            if (null != item)
            {
                item.GUID = int.Parse(entry.Key);
                // A repeated id makes Dictionary.Add throw, so the map must be cleared before the
                // same rows are loaded again.
                _dataDic.Add(item.GUID, item);
            }
        }
        Reset();
    }

    public object Data(int id)
    {
        if (!_dataDic.ContainsKey(id))
        {
            return null;
        }
        return _dataDic[id];
    }

    public void Reset()
    {
        itor = _dataDic.GetEnumerator();
        itor.Reset();
    }

    public bool MoveNext()
    {
        if (null == itor)
        {
            itor = _dataDic.GetEnumerator();
            itor.Reset();
        }
        return itor.MoveNext();
    }

    public object Current
    {
        get
        {
            // Valid only after MoveNext has returned true.
            return ((KeyValuePair<int, object>)itor.Current).Value;
        }
    }

    //获得DBField中最后一个obj
    public object Last
    {
        get
        {
            object[] dataArray = GetList();
            // Needs at least one row, and "last" follows the dictionary's enumeration order.
            return dataArray[dataArray.Length - 1];
        }
    }

    //获得DBField中obj的个数
    public int Count
    {
        get
        {
            return _dataDic.Count;
        }
    }

    //获得含有DBField全部obj的list
    public object[] GetList()
    {
        object[] dataArray = new object[_dataDic.Values.Count];
        _dataDic.Values.CopyTo(dataArray, 0);

        return dataArray;
    }

    public void Clear()
    {
        _dataDic.Clear();
        Reset();
    }
}
