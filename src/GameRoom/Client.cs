/*
 * Joining side of the friend room flow: on wake it asks RoomManager for a room. Photon room events
 * arrive as named callbacks. A successful join hides loading and puts the UI in player mode with
 * two players. Leaving, disconnects and failures open an OK dialog whose OnLostConnection handler
 * retries through RequestRoom.
 */
using GameCommon;
using LitJson;
using BelsaLix.Socket;
using ProtocolBuf;
using UnityEngine;

namespace GameRoom {
    public class Client : MonoBehaviour {
        private UIGameRoomController _mainControl;

        private void Awake() {
            _mainControl = GetComponent<UIGameRoomController>();
            // _mainControl must be fetched before this call because RequestRoom uses it, so a room
            // is requested as soon as the component wakes.
            RequestRoom(null);
        }

        /// <summary>
        /// Only OK joins room idx and shows loading; OnJoinedRoom or OnPhotonJoinRoomFailed later
        /// hides it.
        /// </summary>
        private void OnConfirm(DialogOption.OptionType option, int idx) {
            if (option != DialogOption.OptionType.OK) return;
            BelsaLix.Socket.RoomManager.instance.JoinRoom(idx);
            LoadingManager.instance.SetLoading(true);
        }

        #region UIEvent

        #region Button
        public void RequestRoom(GameObject go) {
            NGUITools.SetActiveSelf(_mainControl.btnRetry.gameObject, false);
            NGUITools.SetActiveSelf(_mainControl.goMain.gameObject, false);
            NGUITools.SetActiveSelf(_mainControl.goRoom.gameObject, false);

            // Within this call the controller passes through Master mode and ends in Room mode,
            // and the room request is sent between the two changes.
            UIGameRoomController.instance.ChangeMode(UIGameRoomController.Mode.Master);
            BelsaLix.Socket.RoomManager.instance.RequestRoom();
            _mainControl.ChangeMode(UIGameRoomController.Mode.Room);
        }
        #endregion

        public void OnJoinedRoom() {
            _mainControl.playerCount = 2;
            UIGameRoomController.instance.ChangeMode(UIGameRoomController.Mode.Player);
            LoadingManager.instance.SetLoading(false);
        }

        public void OnLeftRoom() {
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1512), "OnLostConnection", this);
        }

        public void OnPhotonJoinRoomFailed(object[] cause) {
            LoadingManager.instance.SetLoading(false);
        }

        public void OnDisconnectedFromPhoton() {
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1512), "OnLostConnection", this);
        }

        public void OnPhotonPlayerDisconnected(PhotonPlayer player) {
            // The master client ignores the other player leaving; only the non-master side treats
            // it as a lost connection.
            if (PhotonNetwork.isMasterClient == true) return;
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1512), "OnLostConnection", this);
        }

        public void OnFailedToConnectToPhoton(object parameters) {
            Debug.Log("Could not connect to server: " + parameters);
            UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, parameters, "OnLostConnection", this);
        }

        private void OnLostConnection(DialogOption.OptionType option) {
            if (option != DialogOption.OptionType.OK) return;
            RequestRoom(null);
        }


        #endregion
    }
}
