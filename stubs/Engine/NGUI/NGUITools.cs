// Stands in for NGUI's helpers: NGUITools, RealTime and BetterList.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// <summary>A copy of the prefab (a new empty object when it is null) under the parent, at its origin and in its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = new Vector3(0f, 0f, 0f);
			t.localScale = new Vector3(1f, 1f, 1f);
			go.layer = parent.layer;
		}
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
			go.SetActive(state);
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go != null && go.activeSelf != state)
			go.SetActive(state);
	}

	/// <summary>A transform stands for its game object: destroying it destroys the object (at the end of the frame).</summary>
	public static void Destroy(Object obj)
	{
		if (obj is Transform)
			obj = ((Transform)obj).gameObject;
		if (obj != null)
			Object.Destroy(obj);
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj is Transform)
			obj = ((Transform)obj).gameObject;
		if (obj != null)
			Object.DestroyImmediate(obj);
	}

	public static void DestroyChildren(this Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; i--)
			Object.Destroy(t.GetChild(i).gameObject);
	}

	/// <summary>Puts the object and everything under it in the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	/// <summary>The active children of a transform, in transform order.</summary>
	internal static List<Transform> ActiveChildren(Transform t)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf)
				list.Add(child);
		}
		return list;
	}

	/// <summary>Sets current, runs the list, then puts current back.</summary>
	internal static void Raise<T>(ref T current, T sender, List<EventDelegate> list) where T : class
	{
		T prev = current;
		current = sender;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = prev;
		}
	}
}

/// <summary>NGUI's clock that ignores the time scale; here the engine's frame clock.</summary>
public static class RealTime
{
	public static float time
	{
		get { return Time.realtimeSinceStartup; }
	}
}

public class BetterList<T>
{
	readonly List<T> mList = new List<T>();

	public int size
	{
		get { return mList.Count; }
	}

	public T this[int i]
	{
		get { return mList[i]; }
		set { mList[i] = value; }
	}

	public void Add(T item)
	{
		mList.Add(item);
	}

	public bool Remove(T item)
	{
		return mList.Remove(item);
	}

	public void Clear()
	{
		mList.Clear();
	}
}
