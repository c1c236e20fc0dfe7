/*
 * Shows one player of the current room (profile labels, the companion NPC's name, head icon and
 * level, and a Facebook picture loaded by a coroutine), and draws nothing until SetData is called.
 */
using System.Collections;
using GameRoom;
using Model.DBF;
using BelsaLix.Socket;
using UnityEngine;

public class RoomPlayerSlot : MonoBehaviour {
    private BelsaLix.Socket.RoomPlayer _data;

    [SerializeField]
    private UILabel _lbPlayerName;
    [SerializeField]
    private UILabel _lbRank;
    [SerializeField]
    private UILabel _lbSchoolLv;
    [SerializeField]
    private UILabel _lbSchool;
    [SerializeField]
    private UILabel _lbWinRate;
    [SerializeField]
    private UITexture _t;
    [SerializeField]
    private UILabel _lbNpcName;
    [SerializeField]
    private UILabel _lbNpaLv;
    [SerializeField]
    private UISprite _uiNpc;

    public void SetData(BelsaLix.Socket.RoomPlayer data) {
        _data = data;
        UpdateUI();
    }

    private void UpdateUI() {
        _lbPlayerName.text = _data.playerName;
        _lbRank.text = _data.playerLv.ToString();
        _lbSchoolLv.text = _data.schoolLv.ToString();
        _lbSchool.text = _data.schoolName;
        // The rate arrives in thousandths, so 625 becomes 62.5 and prints as 62.5%.
        _lbWinRate.text = string.Format("{0:0.0}%", _data.winRateThousandth / 10f);

        SnatchStageLib snatchData = DBFManager.snatchStageLib.Data(_data.charID) as SnatchStageLib;
        if (snatchData != null) {
            _lbNpcName.text = snatchData.NAME;
            _uiNpc.spriteName = snatchData.GetNpcHeadAct(_data.charLv);
            _uiNpc.MakePixelPerfect();
            // The scale is set after MakePixelPerfect so it is the last size change applied to the
            // icon.
            _uiNpc.transform.localScale = new Vector3(0.7f,0.7f);
        }
        _lbNpaLv.text = "Lv " + _data.charLv;

        StartCoroutine(DownPic(_data.fbID));
    }

    public IEnumerator DownPic(string fbID) {
        if (string.IsNullOrEmpty(fbID)) yield break;

        IEnumerator itor = null;
        // itor keeps the download enumerator so its last yielded value can be read as the texture
        // once the nested coroutine ends; a value that is not a Texture2D gives null.
        yield return StartCoroutine(itor = FBManager.instance.DownFBPic(fbID, 128, 128));
        if (itor == null) yield break;

        _t.mainTexture = itor.Current as Texture2D;
    }
}
