/*
 * Looks up localized text by id in the language pack table, through a lazily created single
 * instance.
 */
using UnityEngine;
using Model.DBF;

public class StrUtil 
{

    #region singletone
    /// 싱글턴으로 할 것이냐.
    static bool _allowInstance = false;
    /// <summary>
    /// The constructor throws unless it is called from the instance getter, which sets the flag
    /// only around its own construction.
    /// </summary>
    public StrUtil()
    {
        if (_allowInstance == false)
        {
            throw new System.Exception("not allow instance.");
        }
    }

    static StrUtil _instance = null;
    public static StrUtil instance
    {
        get
        {
            _allowInstance = true;
            if (_instance == null)
            {
                _instance = new StrUtil();
            }
            _allowInstance = false;
            return _instance;
        }
    }
    #endregion

    public string Get(int id)
    {
        string content = string.Empty;
        Model.DBF.LanguagePackLib word = DBFManager.languagePackLib.Data(id) as Model.DBF.LanguagePackLib;

        // Unknown ids yield an empty string rather than null.
        if (word != null)
        {
            content = word.Content;
        }

        return content;
    }
}
