/*
 * Shows the friend-battle stage picker, built from the challenge stage table. Stages are shown up
 * to the player's school level, and the stage at that level is visible but disabled. The wrap
 * content recycles rows through ItemChange. Selecting a stage stores its id and passes it to the
 * game room controller. Going back disconnects the room socket and closes the game room.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIFriendGateSelectController : UIFrameWork.UIController
{
    static UIFriendGateSelectController _instance = null;
    public static UIFriendGateSelectController instance
    {
        get
        {
            if(_instance == null)
                _instance = UIManager.instance.GetUI<UIFriendGateSelectController>();
            
            return _instance;
        }
    }

    [SerializeField]
    UIGrid _dataGrid;
    UIMyWrapContent _wrap;

    [SerializeField]
    UIScrollView _scrollView;
    
    object[] _data = new object[0];

    [SerializeField]
    UILabel _lbfriendBattleCount;

    void Awake()
    {
        _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
        _wrap.onInitializeItem += ItemChange;
    }

    void OnDestroy()
    {
        _wrap.onInitializeItem -= ItemChange;
    }
 
    public override void Open(params object[] values)
    {
        base.Open();
	UpdateUI();
    }

    public override void Close()
    {
        base.Close();
    }

    void UpdateUI()
    {
        _data = DBFManager.challengeStageLib.GetList();

        //UI 把答案丟給WrapContent，請他自動算出開啟幾個物件來貼合資料
        _wrap.maxIndex = Mathf.Max(4, Mathf.Min(Character.ins.schoolLv, _data.Length - 1));

        List<Transform> childList = _dataGrid.GetChildList();
        Transform childTs = null;
        FriendGateSelectSlot fgss = null;
        for(int i = 0; i < childList.Count; i++)
        {
            childTs = childList[i];
            fgss = childTs.GetComponent<FriendGateSelectSlot>();
            // Rows up to and including schoolLv are shown, and only those below schoolLv stay
            // clickable. With schoolLv 2, stages 0 and 1 are enabled and stage 2 is shown locked.
            if(i < _data.Length && i <= Character.ins.schoolLv)
            {
                NGUITools.SetActiveSelf(childTs.gameObject, true);
                childTs.GetComponent<UIButton>().isEnabled = i < Character.ins.schoolLv;
                fgss.SetData(_data[i] as Model.DBF.ChallengeStageLib);
            }
            else
                NGUITools.SetActiveSelf(childTs.gameObject, false);
        }

        Model.DBF.ConfigLib cfgLib = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
        // Free battles left, clamped to 0. For example, 3 free and 1 used shows 2, and 3 free and
        // 5 used shows 0.
        _lbfriendBattleCount.text = (cfgLib.FreeFriendBattle >= Character.ins.friendBattleCount ? cfgLib.FreeFriendBattle - Character.ins.friendBattleCount : 0).ToString();

        _dataGrid.Reposition();
        _scrollView.ResetPosition();
    }
    
    void ItemChange(GameObject go, int wrapIndex, int realIndex)
    {
        //如果沒開地圖就不做
        if(_data.Length <= 0)
            return;
        
        FriendGateSelectSlot slot = null;
        if(go.activeInHierarchy)
        {
            go.GetComponent<UIButton>().isEnabled = realIndex < Character.ins.schoolLv;
            slot = go.GetComponent<FriendGateSelectSlot>();
            slot.SetData(_data[realIndex] as Model.DBF.ChallengeStageLib);
            // The row is named after the stage GUID, and OnSelectGate parses this name back into
            // the gate id.
            go.name = (_data[realIndex] as Model.DBF.ChallengeStageLib).GUID.ToString();
        }
    }
    
    public void OnSelectGate()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        // Stays -1 when no button triggered the call. int.Parse throws if the button name is not
        // numeric.
        int gateID = -1;
        if(UIButton.current != null)
            gateID = int.Parse(UIButton.current.name);

        Character.ins.friendBattleGateID = gateID;

        instance.CloseTween();
        UIGameRoomController.instance.OnSelectGate(gateID);
    }
    
    public void Back()
    {
        //call DisConnect	
        BelsaLix.Socket.RoomManager.instance.Disconnect();
        UIGameRoomController.instance.Close();
    }
}
