/*
 * Drives the team-play connecting screen. Open goes straight to the room view when Photon is
 * already connected and ready; otherwise it shows loading and starts a connection. PUN callbacks
 * then route the player by the controller's selectMode once the lobby is joined, show a retry
 * button when connecting fails, and return to the menu when joining a room fails. Open must run
 * before those callbacks because it sets _main, which OnJoinedLobby reads.
 */
using Expedition.Battle;
using BelsaLix.Socket.Team;
using Util.ObserverPattern;
using UnityEngine;

using Util.MessagePattern;
using Util.MessagePattern.Broadcast;
using Util.MessagePattern.Parameter;

namespace TeamPlay
{
    public class Connecting : MonoBehaviour
    {
        [SerializeField]
        UIPlayAnimation _openPA;
        [SerializeField]
        UIPlayAnimation _closePA;
        [SerializeField]
        UIButton _btnRetry;
        [SerializeField]
        UIButton _btnBack;
        UIExpeditionController _main;

        public string directJoinRoomName = string.Empty;

        /// <summary>
        /// Both buttons share OnBtnClick, and OnDestroy clears the handlers again.
        /// </summary>
        void Awake ()
        {
            UIEventListener.Get( _btnRetry.gameObject ).onClick = OnBtnClick;
            UIEventListener.Get( _btnBack.gameObject ).onClick = OnBtnClick;
        }

        void OnDestroy()
        {
            UIEventListener.Get( _btnRetry.gameObject ).onClick = null;
            UIEventListener.Get( _btnBack.gameObject ).onClick = null;
        }

        public void Open ()
        {
            _main = UIExpeditionController.instance;
            _openPA.Play( true );
            NGUITools.SetActiveSelf( _btnRetry.gameObject, false );
            if( PhotonNetwork.connectedAndReady )
            {
                UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Room );
            }
            else
            {
                LoadingManager.instance.SetLoading( true );
                TeamRoomManager.instance.Connect();
            }
        }

        public void Close ()
        {
            _closePA.Play( true );
        }

        void OnBtnClick ( GameObject go )
        {
            if( go == _btnRetry.gameObject )
            {
                NGUITools.SetActiveSelf( _btnRetry.gameObject, false );
                LoadingManager.instance.SetLoading( true );
                TeamRoomManager.instance.Connect();
            }
            else if( go == _btnBack.gameObject )
            {
                // Back is ignored while the controller is tweening; otherwise it disconnects and
                // returns to the menu.
                if( UIExpeditionController.instance.tweening ) return;
                SoundManager.instance.PlayEventSound( SoundEvent.BTN_CLICK, true );

                TeamRoomManager.instance.Disconnect();
                UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Menu );
            }
        }

        void OnFailedToConnectToPhoton ( DisconnectCause cause )
        {
            LoadingManager.instance.SetLoading( false );
            NGUITools.SetActiveSelf( _btnRetry.gameObject, true );
        }

        void OnJoinedLobby()
        {
            LoadingManager.instance.SetLoading( false );
            NGUITools.SetActiveSelf( _btnRetry.gameObject, false );
            switch( _main.selectMode )
            {
            case UIExpeditionController.SelectMode.Create:
                UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Stage );
                break;
            case UIExpeditionController.SelectMode.Join:
                UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.RoomList );
                break;
            // Direct join uses the stored room name once and clears it. Loading stays on until
            // OnJoinedRoom or OnPhotonJoinRoomFailed turns it off.
            case UIExpeditionController.SelectMode.DirectJoin:
                PhotonNetwork.JoinRoom( directJoinRoomName );
                LoadingManager.instance.SetLoading( true );
                directJoinRoomName = string.Empty;
        	    break;
            }
        }

        public void OnJoinedRoom ()
        {
            UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Room );
            LoadingManager.instance.SetLoading( false );
        }

        public void OnPhotonJoinRoomFailed (object[] cause )
        {
            // Only the second cause entry is logged before the player is sent back to the menu.
            Debug.Log( cause[1] );
            LoadingManager.instance.SetLoading( false );
            UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Menu );
        }
    }
}
