/*
 * The battle log: each line goes to the debug output with the frame time in front.
 */
using UnityEngine;

public class LogUtil
{
    static LogUtil _instance = null;
    public static LogUtil instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LogUtil();
            }
            return _instance;
        }
    }

    public void Log(string msg)
    {
        Debug.Log(string.Format("[{0:0.00}] {1}", Time.time, msg));
    }
}
