/*
 * Hosting side of a two-player room. RoomManager.CreateRoom adds it and calls Init, which creates
 * a PUN room limited to two players and advertises its "json" comment and "room" type to the
 * lobby, where RoomClient filters on them. When the guest arrives, the host sends its profile and
 * opens roomPlayer for the guest's reply. If the guest leaves before a match starts, roomPlayer is
 * cleared so the room can wait for another guest.
 */
using UnityEngine;
using System.Collections;

namespace BelsaLix.Socket
{
    public class RoomServer : MonoBehaviour
    {
        #region Exec
        public void Init(string gName, string gComment = "")
        {
            ExitGames.Client.Photon.Hashtable localprop = new ExitGames.Client.Photon.Hashtable();

            // RoomClient parses this string as a JSON object of string values and reads its "fbID"
            // entry to check friendship, so gComment needs that shape.
            localprop["json"] = gComment;
            localprop["type"] = "room";

            RoomOptions roomOp = new RoomOptions();
            roomOp.maxPlayers = 2;
            roomOp.customRoomProperties = localprop;

            // Without these lobby keys, the joining side's room list would lack the properties it
            // filters on.
            roomOp.customRoomPropertiesForLobby = new string[]{"json" ,"type"};
            PhotonNetwork.CreateRoom(gName, roomOp, TypedLobby.Default);
        }
        #endregion


        #region ServerNetwork
        /// <summary>
        /// Called when creating a room failed. Some (time of day) reason the room could not be made. Maybe the name was taken (ErrorCode: 32720).
        /// </summary>
        public void OnPhotonCreateRoomFailed()
        {
            Debug.Log("OnPhotonCreateRoomFailed got called. This can happen if the room exists (even if not visible). Try another room name.");
            // The component removes itself at once after a failed create.
            DestroyImmediate(this);
        }

        /// <summary>
        /// Called when creating a room the client got back a room in the room list. This means the room is created properly.
        /// </summary>
        public void OnCreatedRoom()
        {
            Debug.Log("OnCreatedRoom");
        }


        /// <summary>
        ///  Called when a new remote player entered the same room as the local one.
        ///  This isnt called when the local player is the first in the room, every other player already knows about him.
        ///  Can be used to spawn objects, create a player etc.
        /// </summary>
        public void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            Debug.Log("OnPhotonPlayerConnected: " + player);
            RoomManager.instance.SyncPlayerDataToOthers();
            // Set after sending, so the guest's profile, arriving through SyncPlayerData, is
            // accepted.
            RoomManager.instance.roomPlayer = new RoomPlayer();
        }


        /// <summary>
        /// Called when a remote player leaves the same PUN room as the local player.
        /// This is not called when the room is left locally. 
        /// Any player that is in the room should react to this to remove object etc. 
        /// of the player who left.
        /// </summary>
        public void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            Debug.Log("OnPlayerDisconneced: " + player);

            // During a match the opponent profile is kept.
            if (!RoomManager.instance.isActive)
            {
                RoomManager.instance.roomPlayer = null;
            }
        }
        #endregion
    }
}
