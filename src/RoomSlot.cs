/*
 * Draws one room-list entry from a Photon RoomInfo whose custom property json holds a string
 * dictionary with the keys Server.CreateRoom writes. SetData parses it once into _dicComm, and
 * UpdateUI reads every key by index, so a room missing any key throws. Stage and NPC rows come
 * from the DBF tables, and the host's Facebook picture is fetched and faded in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Model.DBF;
using BelsaLix.Socket;
using UnityEngine;

public class RoomSlot : MonoBehaviour {
    private RoomInfo _data;
    private Dictionary<string, string> _dicComm;
    [SerializeField]
    private UILabel _lbName;
    [SerializeField]
    private UILabel _lbSchool;
    [SerializeField]
    private UILabel _lbLv;
	[SerializeField]
	private UILabel _lbTotalRound;
	[SerializeField]
	private UILabel _lbWinRound;
	[SerializeField]
	private UILabel _lbWinProbability;
	[SerializeField]
    private UILabel _lbStageLv;
	[SerializeField]
	private UISprite _uiNpc;
	[SerializeField]
    private UILabel _lbScore;
    [SerializeField]
    private UITexture _t;
    [SerializeField]
    private UILabel _lbStage;
    [SerializeField]
    private UILabel _lbStageCount;
    [SerializeField]
    private UILabel _lbBet;
    [SerializeField]
    private UILabel _lbPeopleCount;

	public void SetData(RoomInfo data) {
		_data = data;
		_dicComm = JsonMapper.ToObject<Dictionary<string, string>>((string) data.customProperties["json"]);
		UpdateUI();
	}
    
    private void UpdateUI() {
        _lbName.text = _dicComm["name"];
        _lbSchool.text = _dicComm["schoolName"];
        _lbLv.text = _dicComm["lv"];
		_lbTotalRound.text = _dicComm["totalRound"];
		_lbWinRound.text = _dicComm["winRound"];
	    var winRate = Convert.ToSingle(_dicComm["winRate"]);
	    // winRate is a fraction here, so 0.625 prints as 62.5 %, unlike the thousandths used in
	    // RoomPlayerSlot.
	    _lbWinProbability.text = string.Format("{0} %", (winRate*100f).ToString("0.0"));
		_lbStageLv.text = _dicComm["schoolLv"];
		_lbScore.text = _dicComm["schoolScore"];
        int sId = Convert.ToInt32(_dicComm["stage"]);
        ChallengeStageLib stageData = DBFManager.challengeStageLib.Data(sId) as ChallengeStageLib;
        if (stageData != null)
        {
            _lbBet.text = stageData.RequireItem.Value.ToString();
        }
        // The school name is looked up one below the stage ID, so stage 3 asks for name 2, while
        // the raw ID is shown as the stage count.
        _lbStage.text = Character.ins.GetSchoolName(sId - 1);
        _lbStageCount.text = sId.ToString();
        // Shows current over maximum players, for example 1/2.
        _lbPeopleCount.text = string.Format("{0}/{1}", _data.playerCount, _data.maxPlayers);

	    int npcId = Convert.ToInt32(_dicComm["npcID"]);
		SnatchStageLib snatchData = DBFManager.snatchStageLib.Data(npcId) as SnatchStageLib;
        if (snatchData!=null)
        {
            // The head icon always uses level 1, while RoomPlayerSlot passes the player's NPC
            // level.
            _uiNpc.spriteName = snatchData.GetNpcHeadAct(1);
        }

		if (_dicComm["fbID"] != null)
			StartCoroutine(DownPic(_dicComm["fbID"]));
    }
    private IEnumerator DownPic(string fbID) {
        IEnumerator itor = null;
        yield return StartCoroutine(itor = FBManager.instance.DownFBPic(fbID, 128, 128));
        if (itor == null) yield break;

        _t.mainTexture = itor.Current as Texture2D;
        // After the texture is set, its alpha tweens to 1 over 0.2 seconds.
        TweenAlpha.Begin(_t.gameObject, 0.2f, 1f);
    }
}
