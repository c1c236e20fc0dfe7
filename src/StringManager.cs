/*
 * Masks banned words in text and shortens display names to a byte limit. The single instance is
 * created through the guarded getter and loads every banned word from the filtering table once, in
 * its constructor. FillterString then uses that list on each call.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Model.DBF;

public class StringManager
{
    const int NAME_LENGHT = 18;

    #region singletone
    /// 싱글턴으로 할 것이냐.
    static bool _allowInstance = false;
    public StringManager()
    {
        if (_allowInstance == false)
        {
            throw new System.Exception("not allow instance.");
        }
        InputfFilterString();
    }

    static StringManager _instance = null;
    public static StringManager instance
    {
        get
        {
            _allowInstance = true;
            if (_instance == null)
            {
                _instance = new StringManager();
            }
            _allowInstance = false;
            return _instance;
        }
    }
    #endregion

    private string[] _filterString = new string[0];

    private void InputfFilterString()
    {
        _filterString = new string[DBFManager.filteringLib.Count];

        FilteringLib filtering = null;
        int countI = 1;
        // Table ids start at 1 and may have gaps; a missing id moves on to the next id while i--
        // keeps the same slot, so the array fills with the first Count entries found.
        for (int i = 0; i < _filterString.Length; i++)
        {
            filtering = DBFManager.filteringLib.Data(countI) as FilteringLib;

            if (filtering == null)
            { i--; countI++; continue; }

            countI++;
            _filterString[i] = filtering.String;
        }
    }

    public string FillterString(string str)
    {
        for (int i = 0; i < _filterString.Length; i++ )
        {
            if (_filterString[i] == string.Empty) 
                continue;
            if (str.Contains(_filterString[i]))
            {
                Debug.Log(i);
                string wordChanger = string.Empty;
                for(int j=0; j<_filterString[i].Length;j++)
                {
                    wordChanger += "*";
                }
                // Every occurrence is replaced by the same number of asterisks, so bad becomes ***
                // and the text keeps its length.
                str = str.Replace(_filterString[i], wordChanger);
            }
        }
        return str;
    }


    public string NameChange(string name)
    {
        string modifyName = name;

        // Drops one character at a time until the bytes under Encoding.Default fit in 18; the
        // ellipsis is added afterwards, so a shortened name can exceed the limit.
        while (System.Text.Encoding.Default.GetBytes(modifyName).Length > NAME_LENGHT)
        {
            modifyName = modifyName.Remove(modifyName.Length - 1);
        }

        if (name != modifyName)
        {
            modifyName += "...";
        }

        return modifyName;
    }
}
