/*
 * Hosting side of the friend room flow: on wake it creates a Photon room named after the player,
 * with the player's profile attached as a JSON string of keys. It keeps the player count on
 * UIGameRoomController and sets playerDirty when a second player joins or leaves, so the
 * controller can redraw. A failed create opens a dialog whose handler is CreateRoom itself, which
 * gives a retry.
 */
using System.Collections.Generic;
using GameCommon;
using GameRoom;
using LitJson;
using Model.DBF;
using BelsaLix.Socket;
using UnityEngine;

namespace GameRoom {
    public class Server : MonoBehaviour {
        private UIGameRoomController _mainControl;

        private void Awake() {
            _mainControl = GetComponent<UIGameRoomController>();
            CreateRoom(null);
        }

        #region UIEvent

        #region Button


        public void CreateRoom(GameObject go) {
            // Nothing is hidden or sent until Photon is connected and ready, so an early call,
            // including the one from Awake, does nothing.
            if (!PhotonNetwork.connectedAndReady) return;

            NGUITools.SetActiveSelf(_mainControl.btnRetry.gameObject, false);
            NGUITools.SetActiveSelf(_mainControl.goMain.gameObject, false);
            NGUITools.SetActiveSelf(_mainControl.goRoom.gameObject, false);
            NGUITools.SetActiveSelf(_mainControl.goConnecting.gameObject, false);
           
            var roomName = string.Format("{0}的房間", Character.ins.shortPlayName);
            // Every value is stored as a string; RoomSlot reads these same keys back and converts
            // stage, npcID and winRate itself.
            Dictionary<string, string> dicRoomComm = new Dictionary<string, string>();
            dicRoomComm["stage"] = Character.ins.friendBattleGateID.ToString();
            dicRoomComm["fbID"] = FB.UserId;
            dicRoomComm["name"] =Character.ins.shortPlayName;
            dicRoomComm["lv"] = Character.ins.lv.ToString();
            dicRoomComm["schoolLv"] = Character.ins.schoolLv.ToString();
            dicRoomComm["schoolName"] = Character.ins.schoolName;
            dicRoomComm["schoolScore"] = Character.ins.schoolScore.ToString();
            dicRoomComm["winRound"] = Character.ins.winRound.ToString();
            dicRoomComm["totalRound"] = Character.ins.totalRound.ToString();
            dicRoomComm["winRate"] = Character.ins.winRate.ToString();
            dicRoomComm["npcID"] = Character.ins.charID.ToString();
            var customComm = JsonMapper.ToJson(dicRoomComm);
            BelsaLix.Socket.RoomManager.instance.CreateRoom(roomName, customComm);

            // Only the host is in the room at this point, and loading stays on until OnCreatedRoom
            // or OnPhotonCreateRoomFailed.
            _mainControl.playerCount = 1;
            LoadingManager.instance.SetLoading(true);
        }

        public void OnPhotonCreateRoomFailed() {
            UIDialogController.instance.OpenTween(
                UIDialogController.DialogType.OK,
                StrUtil.instance.Get(1513),
                "CreateRoom", this);
            LoadingManager.instance.SetLoading(false);
        }
        #endregion

        public void OnCreatedRoom() {
            UIGameRoomController.instance.ChangeMode(UIGameRoomController.Mode.Player);
            LoadingManager.instance.SetLoading(false);
        }

        public void OnPhotonPlayerConnected(PhotonPlayer player) {
            _mainControl.playerCount = 2;
            _mainControl.playerDirty = true;
        }

        public void OnPhotonPlayerDisconnected(PhotonPlayer player) {
            _mainControl.playerCount = 1;
            _mainControl.playerDirty = true;
        }
        
        #endregion
    }
}
