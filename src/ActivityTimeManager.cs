/*
 * Builds the daily event schedule from the activity table once, then moves events between an
 * unstarted list and a running list by comparing the server clock's hour and minute with each
 * event's start and end. Each table row becomes an Activity with its bonus flags unpacked from a
 * bit field, and every event starts out unstarted. GetNowActivity moves events forward as time
 * passes and drops finished ones. ResetActivity puts every event back into the unstarted list for
 * a new day. Every public call runs LoadData first, which does work only the first time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
//活动状态时间管理
public class ActivityTimeManager : MonoBehaviour
{
    /// <summary>
    /// Times are in HHMM form within one day. Preferential holds one flag per ActivityPreferential
    /// value, indexed by that value.
    /// </summary>
    public class Activity
    {
        public int ID;
        public int StartTime;
        public int EndTime;
        public bool[] Preferential = new bool[(int)ActivityPreferential.Max];
    }

    public enum ActivityPreferential
    {
        FreeCoin,
        FreeStamina,
        DoubleReward,
        /// <summary>
        /// Max is the count of bonus kinds and sizes the flag arrays; it is not a bonus itself.
        /// </summary>
        Max,
    }

    private bool _dataReady = false;
    private static ActivityTimeManager _instance = null;
    private List<Activity> _activetyList = new List<Activity>();   //当前全部活动列表
    private List<Activity> _unstartActivetyList = new List<Activity>();    //未开始活动列表
    private List<Activity> _nowActivetyList = new List<Activity>();    //已开始活动 
    /// <summary>
    /// The first instance becomes the singleton and survives scene loads, while any later copy
    /// destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }
    public static ActivityTimeManager instance { get { return _instance; } }

    private void LoadData()
    {
        // After the first successful read this returns at once, so the lists keep their current
        // state.
        if (_dataReady) return;

        _activetyList.Clear();
        _nowActivetyList.Clear();
        _unstartActivetyList.Clear();
        
        object[] AllActivity = DBFManager.activityLib.GetList();
        for(int i = 0; i < AllActivity.Length; i++)
        {
            var pActivity = AllActivity[i] as Model.DBF.AnabasisActivityLib;

            Flag flag = new Flag((int)ActivityPreferential.Max);
            // Unpacks the row's Flag value into one flag per bonus kind, and flag j is copied into
            // Preferential[j] below.
            flag.SetFlagValue((uint)pActivity.Flag, 0, (int)ActivityPreferential.Max);

            Activity activity = new Activity();
            activity.ID = pActivity.GUID;
            activity.StartTime = pActivity.StartTime; 
            activity.EndTime = pActivity.EndTime;
            for(int j = 0; j < activity.Preferential.Length; j++)
            {
                activity.Preferential[j] = flag.GetFlag(j);
            }
            _activetyList.Add(activity);
        }

        //默认均为未开始活动
        _unstartActivetyList.AddRange(_activetyList);
        _dataReady = true;
    }

    //0点活动重置
    public void ResetActivity()
    {
        // Finished events were dropped from both lists during the day, so the unstarted list is
        // refilled from the full list.
        LoadData();
        _nowActivetyList.Clear();
        _unstartActivetyList.Clear();
        _unstartActivetyList.AddRange(_activetyList);
    }

    //根据时间返回列表中正在进行的活动
    public List<Activity> GetNowActivity()
    {
        LoadData();
        DateTime now = new DateTime(NLServerTime.time);
        // Time of day as HHMM, so 14:05 gives 1405, matching the StartTime and EndTime encoding.
        // NLServerTime.time is taken as ticks.
        int nowTime = now.Hour * 100 + now.Minute;

        // Removals wait until each scan ends so a list is never changed while it is being
        // iterated.
        List<Activity> deleteActivityList = new List<Activity>();
        for (int i = 0; i < _nowActivetyList.Count; i++)
        {
            if (nowTime >= _nowActivetyList[i].EndTime)
            {
                deleteActivityList.Add(_nowActivetyList[i]);
            }
        }
        for (int i = 0; i < deleteActivityList.Count; i++)
        {
            _nowActivetyList.Remove(deleteActivityList[i]);
        }

        deleteActivityList = new List<Activity>();
        for (int i = 0; i < _unstartActivetyList.Count; i++)
        {
            // At 1405, an unstarted event running 0900 to 1200 is dropped without ever running,
            // while one running 1400 to 1500 moves to the running list.
            if (nowTime >= _unstartActivetyList[i].EndTime)
            {
                deleteActivityList.Add(_unstartActivetyList[i]);
            }
            else if (nowTime >= _unstartActivetyList[i].StartTime)
            {
                _nowActivetyList.Add(_unstartActivetyList[i]);
                deleteActivityList.Add(_unstartActivetyList[i]);
            }
        }
        for (int i = 0; i < deleteActivityList.Count; i++)
        {
            _unstartActivetyList.Remove(deleteActivityList[i]);
        }
        // Returns the internal list itself, so later calls change what the caller holds.
        return _nowActivetyList;
    }

    public Activity GetActivityByID(int id)
    {
        LoadData();
        // Searches the full list, so ended and unstarted events are found too. Returns null when
        // no ID matches.
        return _activetyList.Find(x => x.ID == id);
    }
}
