/*
 * Shows one upcoming opponent in the queue, and the slot is hidden whenever its data is null. The
 * head sprite comes from the stage table by character ID and level. In a team expedition, the
 * label shows the 1-based position in the team list of the player matching the opponent's FBID, or
 * of the master client if no player in the room matches. Only positions 1–3 change the background
 * sprites, and a position of 0 means no team-list entry matched.
 */
using System.Collections.Generic;
using UnityEngine;

public class NextNpcSlot : MonoBehaviour {
    private BattlePlayer _data;

    [SerializeField]
    private UISprite _uiNpc;
    [SerializeField]
    private UILabel _lbPlayer;
    [SerializeField]
    private UISprite _uiBG;
    [SerializeField]
    private UISprite _uiLabelBG;

    public void SetData(BattlePlayer data) {
        _data = data;
        UpdateUI();
    }

    void UpdateUI() {
        NGUITools.SetActiveSelf(gameObject, _data != null);
        if(_data != null) {
            Model.DBF.SnatchStageLib npcDB = DBFManager.snatchStageLib.Data(_data.charID) as Model.DBF.SnatchStageLib;
            _uiNpc.spriteName = npcDB.GetNpcHeadAct(_data.charLv);
            _uiNpc.MakePixelPerfect();
            _uiNpc.transform.localScale = new Vector3(0.23f, 0.23f);
            if(_data.team != null && Character.ins.expeditionInfo.type == Character.ExpeditionType.Team) {
                PhotonPlayer teammate = BelsaLix.Socket.Team.TeamRoomManager.GetPlayerByFBID(_data.FBID);
                // Falls back to the master client when no player in the room has this FBID.
                if(teammate == null) {
                    teammate = PhotonNetwork.masterClient;
                }
                int player = 0;
                string teammateFBID = BelsaLix.Socket.Team.TeamRoomManager.GetPlayerProp<string>(teammate, BelsaLix.Socket.Team.PlayerField.FBID);
                List<Character.ExpeditionPlayer> teamList = Character.ins.expeditionInfo.teamList;
                // The first matching entry wins. Player stays 0 when none match.
                for(int i=0; i<teamList.Count; i++) {
                    if(teamList[i].FBID == teammateFBID) {
                        player = i+1;
                        break;
                    }
                }
                _lbPlayer.text = "" + player;
                // Any value other than 1–3 leaves the background sprites as they were.
                switch(player) {
                    case 1:
                        _uiBG.spriteName = "QA115";
                        _uiLabelBG.spriteName = "QA112";
                    break;
                    case 2:
                        _uiBG.spriteName = "QA116";
                        _uiLabelBG.spriteName = "QA113";
                    break;
                    case 3:
                        _uiBG.spriteName = "QA117";
                        _uiLabelBG.spriteName = "QA114";
                    break;
                }
            } else {
                _uiBG.spriteName = "QA115";
                _uiLabelBG.spriteName = "QA112";
                _lbPlayer.text = string.Empty;
            }
        }
    }
}
