/*
 * Shows one player's stats row. The row is for either the local player or a friend already held in
 * Character.ins.friendList. For the local player, the figures are copied out of Character.ins into
 * a fresh FriendData. SetData accepts only those two kinds of ID and then calls UpdateUI. UpdateUI
 * fills the labels from the DBF school data and the friend record, and sets the portrait from the
 * snatch-stage table by character and level.
 */
using UnityEngine;
using NLCommand;
using Model.DBF;


public class FriendSlot : MonoBehaviour
{
    public string fbID;

    [SerializeField]
    private UILabel _lbSchool;
    
    [SerializeField]
    private UILabel _lbLv;

    [SerializeField]
    private UILabel _lbStageTotal;

    [SerializeField]
    private UILabel _lbWin;

    [SerializeField]
    private UILabel _lbWinProbability;

    [SerializeField]
    private UILabel _lbStageCount;

    [SerializeField]
    private UISprite _uiNpc;

    [SerializeField]
    private UILabel _lbScore;

    public void SetData(string _fbID)
    {
        // An ID that is neither the local Facebook user nor a listed friend is ignored, so fbID
        // and the labels keep their previous values.
        if (_fbID != FB.UserId 
            && !Character.ins.friendList.ContainsKey (_fbID)) 
        {
            return;
        }

        fbID = _fbID;
        UpdateUI ();
    }

    private void UpdateUI()
    {
        Character.FriendData _friendData = null;
        // The local player has no friendList entry, so a record is built on the fly; charLv falls
        // back to 1 when the player owns no Npc for charID.
        if (fbID == FB.UserId) {
            _friendData = new Character.FriendData ();
            _friendData.lv = Character.ins.lv;
            _friendData.schoolID = Character.ins.schoolID;
            _friendData.schoolLv = Character.ins.schoolLv;
            _friendData.totalRound = Character.ins.totalRound;
            _friendData.winRound = Character.ins.winRound;
            _friendData.charID = Character.ins.charID;
            _friendData.charLv = Character.GetNpc (Character.ins.charID) != null ? Character.GetNpc (Character.ins.charID).lv : 1;
            _friendData.score = Character.ins.schoolScore;
        } else if (Character.ins.friendList.ContainsKey (fbID)) {
            _friendData = Character.ins.friendList [fbID];
        } else {
            return;
        }

        // 戰鬥學派
        SchoolLib _schoolData = DBFManager.schoolLib.Data (_friendData.schoolID) as SchoolLib;
        _lbSchool.text = (_schoolData != null) ? _schoolData.Name : string.Empty;
        _lbLv.text = _friendData.lv.ToString ();
        _lbStageTotal.text = _friendData.totalRound.ToString ();
        _lbWin.text = _friendData.winRound.ToString ();
        // 勝率計算
        float _ratio = _friendData.totalRound != 0 ? (float)_friendData.winRound / (float)_friendData.totalRound * 100f : 0f;
        _lbWinProbability.text = _ratio.ToString ("0.0") + "%";
        _lbStageCount.text = _friendData.schoolLv.ToString ();
        _lbScore.text = _friendData.score.ToString ();
        // 學派主角
        SnatchStageLib snatch = DBFManager.snatchStageLib.Data (_friendData.charID) as SnatchStageLib;
        _uiNpc.spriteName = snatch.GetNpcHeadAct (_friendData.charLv);
        _uiNpc.MakePixelPerfect ();
        _uiNpc.transform.localScale = new Vector3 (0.65f, 0.65f);
    }
}
