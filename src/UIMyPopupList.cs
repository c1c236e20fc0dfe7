/*
 * The room list's filter drop-down: a list of item texts and the chosen value. Choosing a value
 * (a new value set) runs onChange with current set to this list, as NGUI's pop-up list does.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMyPopupList : MonoBehaviour
{
    public static UIMyPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private string _value = string.Empty;
    public string value
    {
        get { return _value; }
        set
        {
            if (_value == value)
                return;
            _value = value;
            UIMyPopupList prev = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = prev;
            }
        }
    }

    public void Clear()
    {
        items.Clear();
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }
}
