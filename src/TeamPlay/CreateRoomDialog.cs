/*
 * Lets the player choose a room visibility, then creates a Photon room for the expedition. The
 * button handler stores the choice, plays the close animation, and creates the room from a
 * one-shot callback once that animation ends. The PUN created and failed callbacks then clear
 * loading and switch to the room view or back to the menu.
 */
using System.Collections;
using System.Collections.Generic;

using Expedition.Battle;
using BelsaLix.Socket.Team;
using Util.ObserverPattern;
using UnityEngine;

using Model.DBF;

namespace TeamPlay
{
    public class CreateRoomDialog : MonoBehaviour
    {
        [SerializeField]
        UIPlayAnimation _openPA;
        [SerializeField]
        UIPlayAnimation _closePA;
        static Dictionary<string, int> na;

        public void Open ()
        {
            _openPA.Play( true );
        }

        public void Close ()
        {
            _closePA.Play( true );
        }

        public void OnBtnClick ()
        {
            // Only btnFriend and btnPublic change the visibility; any other button keeps the
            // earlier setting but still closes the dialog and creates the room.
            switch( UIButton.current.name )
            {
            case "btnFriend":
                Character.ins.expeditionInfo.roomVisible = Character.RoomVisible.Friend;
                break;
            case "btnPublic":
                Character.ins.expeditionInfo.roomVisible = Character.RoomVisible.Public;
                break;
            }

            EventDelegate.Callback callback = OnCallBack;
            EventDelegate ev = new EventDelegate( callback );
            // oneShot removes the delegate after it fires, so a later close does not create a room
            // again.
            ev.oneShot = true;
            _closePA.onFinished.Add( ev );
            _closePA.Play( true );
        }

        void OnCallBack ()
        {
            CreateRoom();
        }

        public void CreateRoom ()
        {
            // Returns without showing loading unless Photon is connected and ready.
            if( !PhotonNetwork.connectedAndReady ) return;
            string roomName = string.Format( "{0}", Character.ins.shortPlayName );
            // Room properties describe the host's stage, identity, level, school and win record as
            // strings, and "public" is set to false.
            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            props["stage"] = Character.ins.expeditionInfo.targetStageID.ToString();
            props["fbID"] = FB.UserId;
            props["name"] = Character.ins.shortPlayName;
            props["lv"] = Character.ins.lv.ToString();
            props["schoolLv"] = Character.ins.schoolLv.ToString();
            props["schoolName"] = Character.ins.schoolName;
            props["schoolScore"] = Character.ins.schoolScore.ToString();
            props["winRound"] = Character.ins.winRound.ToString();
            props["totalRound"] = Character.ins.totalRound.ToString();
            props["winRate"] = Character.ins.winRate.ToString();
            props["npcID"] = Character.ins.charID.ToString();
            props["public"] = false;
            TeamRoomManager.instance.CreateRoom( roomName, props );

            LoadingManager.instance.SetLoading( true );

            // After the room is requested, the host's own character is added to the team when
            // GetNpc finds it.
            var npc = Character.GetNpc( Character.ins.charID );
            if( npc != null )
            {
                Character.ins.JoinTeam( Character.ins.charID, npc.lv, 0 );
            }
        }

        public void OnPhotonCreateRoomFailed ()
        {
            // On failure, a dialog with string 1513 opens, the connection is dropped and the view
            // returns to the menu.
            UIDialogController.instance.OpenTween( new object[] { UIDialogController.DialogType.OK, 
                                                                                            StrUtil.instance.Get( 1513 ), 
                                                                                            "CreateRoom" , this } );
            LoadingManager.instance.SetLoading( false );
            TeamRoomManager.instance.Disconnect();
            UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Menu );
        }

        public void OnCreatedRoom ()
        {
            LoadingManager.instance.SetLoading( false );
            UIExpeditionController.instance.ChangeMode( UIExpeditionController.Mode.Room );
        }
    }
}
