// Stands in for NGUI's layout and root objects: UIGrid, UITable, UIScrollView, UIWrapContent, UIRoot, UICamera.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public bool hideInactive = true;

	/// <summary>The children in transform order; only the active ones when hideInactive (a prefab may clear it).</summary>
	public List<Transform> GetChildList()
	{
		if (hideInactive)
			return NGUITools.ActiveChildren(transform);
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
			list.Add(transform.GetChild(i));
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	// Positions are not laid out here.
	public void Reposition()
	{
	}
}

public class UITable : UIWidgetContainer
{
	public Vector2 padding = new Vector2(0f, 0f);

	public List<Transform> GetChildList()
	{
		return NGUITools.ActiveChildren(transform);
	}

	public void Reposition()
	{
	}
}

/// <summary>ResetPosition scrolls back to where the view started.</summary>
public class UIScrollView : MonoBehaviour
{
	Vector3 mStart;

	void Awake()
	{
		mStart = transform.localPosition;
	}

	public void ResetPosition()
	{
		transform.localPosition = mStart;
	}
}

/// <summary>
/// Reuses its active children for the rows of a long list: each child is shown a row, reported through
/// onInitializeItem(child, wrapIndex, realIndex). Rows run from minIndex to maxIndex (no limit when equal).
/// </summary>
public class UIWrapContent : MonoBehaviour
{
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	public int minIndex = 0;
	public int maxIndex = 0;
	public OnInitializeItem onInitializeItem;

	protected List<Transform> mChildren = new List<Transform>();

	protected virtual void Start()
	{
		SortBasedOnScrollMovement();
		WrapContent();
	}

	/// <summary>Collects the active children, in transform order.</summary>
	public virtual void SortBasedOnScrollMovement()
	{
		mChildren = NGUITools.ActiveChildren(transform);
	}

	/// <summary>Shows the first rows, the way the list stands before any scrolling.</summary>
	public virtual void WrapContent()
	{
		for (int i = 0; i < mChildren.Count; i++)
		{
			if (mChildren[i] != null)
				UpdateItem(mChildren[i], i);
		}
	}

	protected virtual void UpdateItem(Transform item, int index)
	{
		int realIndex = minIndex + index;
		if (minIndex != maxIndex && (realIndex < minIndex || realIndex > maxIndex))
			return;
		if (onInitializeItem != null)
			onInitializeItem(item.gameObject, index, realIndex);
	}
}

/// <summary>Every enabled root is in list.</summary>
public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualHeight = 720;

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>UI units per screen pixel for a screen of that height.</summary>
	public float GetPixelSizeAdjustment(int height)
	{
		return height > 0 ? (float)manualHeight / height : 1f;
	}
}

public class UICamera : MonoBehaviour
{
	public static BetterList<UICamera> list = new BetterList<UICamera>();

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}
