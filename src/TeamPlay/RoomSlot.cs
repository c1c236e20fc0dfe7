/*
 * Fills one entry of a room list from a Photon RoomInfo. The room name is parsed as JSON, and
 * every other label comes from the room's custom properties, with the stage table giving the entry
 * cost and stage name. A profile picture is downloaded in a coroutine when an fbID property is
 * present. Clicking the entry passes its index, parsed from the GameObject name, back to RoomList.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;
using Model;
using ExitGames.Client.Photon;

namespace TeamPlay
{
    public class RoomSlot : MonoBehaviour
    {
        RoomInfo _data;

        [SerializeField]
        RoomList _main;


        [SerializeField]
        UILabel _lbName;

        [SerializeField]
        UILabel _lbComment;

        [SerializeField]
        UILabel _lbLv;

        [SerializeField]
        UILabel _lbTotalRound;

        [SerializeField]
        UILabel _lbWinRound;

        [SerializeField]
        UILabel _lbWinProbability;

        [SerializeField]
        UILabel _lbStageLv;

        [SerializeField]
        UISprite _uiNpc;

        [SerializeField]
        UITexture _t;

        [SerializeField]
        UILabel _lbStage;

        [SerializeField]
        UILabel _lbStageCount;

        [SerializeField]
        UILabel _lbBet;

        [SerializeField]
        UILabel _lbPeopleCount;

        public void SetData(RoomInfo data)
        {
            _data = data;
            UpdateUI();
        }

        void UpdateUI()
        {
            if (_data == null)
                return;

            ExitGames.Client.Photon.Hashtable props = _data.customProperties;
            // The room name is a JSON object, and the shown title is its roomName field.
            JsonData nameData = JsonMapper.ToObject(_data.name);

            _lbName.text = nameData["roomName"].ToString();

            _lbComment.text = props["customComment"].ToString();
            _lbLv.text = props["lv"].ToString();
            _lbTotalRound.text = props["totalRound"].ToString();
            _lbWinRound.text = props["winRound"].ToString();
           
            float rate = Convert.ToSingle(props["winRate"]);
            // winRate is a fraction, so 0.456 becomes "45.6 %".
            _lbWinProbability.text = string.Format("{0} %", (rate*100).ToString("0.0"));
            _lbStageLv.text = props["schoolLv"].ToString();


            // The stage property has to hold a boxed int, because this is an unboxing cast and not
            // a conversion.
            int stageNo = (int)props["stage"];
            Model.DBF.AnabasisStageLib dbf = DBFManager.teamPlayStageLib.Data(stageNo) as Model.DBF.AnabasisStageLib;
                
            _lbBet.text = (dbf==null) ? "0" : dbf.RequireCoin.ToString();
            _lbStage.text = (dbf == null) ? string.Empty : dbf.NAME;
            // Only the last four digits are shown, so stage 30012 becomes "12".
            _lbStageCount.text = (stageNo % 10000).ToString();

            // Places that maxPlayers leaves out of 3 are counted as occupied, clamped at zero. For
            // example, maxPlayers 2 with 1 player gives "2/3".
            int npcCount = 3 - _data.maxPlayers;
            npcCount = Math.Max(0, npcCount);
            _lbPeopleCount.text = _data.playerCount + npcCount + "/" + 3;

            int npcID = Convert.ToInt32(props["npcID"]);

            Model.DBF.SnatchStageLib npc = DBFManager.snatchStageLib.Data(npcID) as Model.DBF.SnatchStageLib;
            if (npc != null)
            {
                _uiNpc.spriteName = npc.GetNpcHeadAct(1);
            }

            if (props["fbID"] != null)
                StartCoroutine(DownPic(props["fbID"].ToString()));

        }

        IEnumerator DownPic(string fbID)
        {
            System.Collections.IEnumerator itor = null;
            // The iterator is kept so that its last yielded value, the downloaded texture, can be
            // read from Current after the nested coroutine ends.
            yield return StartCoroutine(itor = FBManager.instance.DownFBPic(fbID, 128, 128));
            if (itor == null)
                yield break;

            _t.mainTexture = itor.Current as Texture2D;
            // Fades the picture to full alpha over 0.2 seconds once the texture is set.
            TweenAlpha.Begin(_t.gameObject, 0.2f, 1);
        }

        void OnClick()
        {
            _main.OnClickRoom(Int32.Parse(name));
        }

    }
}
