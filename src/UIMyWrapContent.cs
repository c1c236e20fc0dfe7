/*
 * The lists' wrap content: it reuses the grid's active children for the rows of a long list. As
 * NGUI's does, it reports the first rows at Start; ScrollTo shows the rows from a given one, each
 * child reported through onInitializeItem(child, wrapIndex, realIndex) as scrolling would.
 * maxIndex is the last row.
 */
using UnityEngine;

public class UIMyWrapContent : UIWrapContent
{
    private int _firstIndex = 0;

    /// <summary>
    /// Scrolls so that realIndex is the first row shown, kept within minIndex and maxIndex.
    /// </summary>
    public void ScrollTo(int realIndex)
    {
        SortBasedOnScrollMovement();
        int last = Mathf.Max(minIndex, maxIndex - mChildren.Count + 1);
        _firstIndex = Mathf.Max(minIndex, Mathf.Min(realIndex, last)) - minIndex;
        WrapContent();
    }

    protected override void UpdateItem(Transform item, int index)
    {
        int realIndex = minIndex + _firstIndex + index;
        if (minIndex != maxIndex && (realIndex < minIndex || realIndex > maxIndex))
            return;
        if (onInitializeItem != null)
            onInitializeItem(item.gameObject, index, realIndex);
    }
}
