/*
 * The server's clock on the client. The server sends its time as Unix seconds (system_time);
 * SetServerTime keeps it as local-time DateTime ticks together with the game clock's reading at
 * that moment, and time runs on from there with Time.realtimeSinceStartup. Until the first sync
 * the device's own clock stands in. Every sync raises onSyncTime.
 */
using System;
using UnityEngine;

public class NLServerTime
{
    private static NLServerTime _ins = null;
    public static NLServerTime ins
    {
        get
        {
            if (_ins == null)
            {
                _ins = new NLServerTime();
            }
            return _ins;
        }
    }

    //最後一次同步時的伺服器時間(ticks)與遊戲時鐘
    private static long _syncTick = DateTime.Now.Ticks;
    private static float _syncRealtime = Time.realtimeSinceStartup;

    /// <summary>
    /// Server time now, in DateTime ticks.
    /// </summary>
    public static long time
    {
        get
        {
            double elapsed = Time.realtimeSinceStartup - _syncRealtime;
            return _syncTick + (long)(elapsed * TimeSpan.TicksPerSecond);
        }
    }

    public System.Action onSyncTime;

    public void SetServerTime(int serverTime)
    {
        _syncTick = ServerTimeToTick(serverTime);
        _syncRealtime = Time.realtimeSinceStartup;

        if (onSyncTime != null)
        {
            onSyncTime();
        }
    }

    /// <summary>
    /// Unix seconds to local-time DateTime ticks.
    /// </summary>
    public long ServerTimeToTick(int serverTime)
    {
        return DateTimeOffset.FromUnixTimeSeconds(serverTime).LocalDateTime.Ticks;
    }
}
