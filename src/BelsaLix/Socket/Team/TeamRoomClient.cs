/*
 * Joining side for team rooms, working like RoomClient but against TeamRoomManager. Init rebuilds
 * TeamRoomManager.instance.roomList, keeping visible rooms of type "teamRoom" whose top-level
 * "fbID" property is set and differs from the local Facebook user, so any other player's team room
 * is listed but never one's own. Joins go by list index or directly by RoomInfo. Connection
 * failures close the room through TeamRoomManager.CloseRoom, and a leaving player is only logged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelsaLix.Socket.Team
{
    public class TeamRoomClient : MonoBehaviour
    {
        #region Exec
        public void Init()
        {
            RequestRoom();
        }
        #endregion


        #region NetLogic
        void RequestRoom()
        {
            List<RoomInfo> infoList = new List<RoomInfo>(PhotonNetwork.GetRoomList());

            TeamRoomManager.instance.roomList.Clear();

            RoomInfo rInfo = null;
            ExitGames.Client.Photon.Hashtable roomProperties = null; // all room properties
            string data = string.Empty;
            string roomType = string.Empty;
            string fbID = string.Empty;

            for (int i = 0; i < infoList.Count; i++)
            {
                rInfo = infoList[i];
                roomProperties = rInfo.customProperties;
                roomType = fbID = string.Empty;

                if (roomProperties.ContainsKey("type"))
                {
                    roomType = roomProperties["type"].ToString();
                }

                // Here the host id is a plain room property, not an entry inside a "json" string.
                if (roomProperties.ContainsKey("fbID"))
                {
                    fbID = roomProperties["fbID"].ToString();
                }

                

                // For example, with FB.UserId "42", a visible teamRoom with fbID "42" is skipped
                // and one with "57" is listed.
                if (roomType == "teamRoom" &&  rInfo.visible &&
                    !string.IsNullOrEmpty(fbID) &&
                    fbID != FB.UserId
                )
                {
                    TeamRoomManager.instance.roomList.Add(rInfo);
                }
            }
        }

        public void JoinRoom(int idx)
        {
            // Out-of-range indexes are ignored instead of throwing.
            if (idx < 0 || idx >= TeamRoomManager.instance.roomList.Count) return;

            RoomInfo rInfo = TeamRoomManager.instance.roomList[idx];
            PhotonNetwork.JoinRoom(rInfo.name);
        }

        /// <summary>
        /// Joins without using the index list, so the room doesn't have to be in roomList.
        /// </summary>
        public void JoinRoom(RoomInfo rInfo)
        {
            if (rInfo == null) return;

            PhotonNetwork.JoinRoom(rInfo.name);
        }

        public void OnJoinedRoom()
        {
            Debug.Log("OnJoinedRoom");
        }

        /// <summary>
        /// Called when someone tries to enter a room with client.JoinRoom(roomName), but this failed.
        /// This is not called when the client tries to join via JoinRandomRoom, which is executed internal in the client but never calls a specific way of failing. 
        /// The reason is that joining random rooms can fail over multiple servers and you should see the if the PUN room was really full. 
        /// Room properties that you did not define to be checked in the matchmaking phase, will not be checked at this point.
        /// </summary>
        public void OnPhotonJoinRoomFailed(object[] cause)
        {
            Debug.Log("OnPhotonJoinRoomFailed got called. This can happen if the room is not existing or full or closed.");
        }

        public void OnDisconnectedFromPhoton()
        {
            Debug.Log("Disconnected from Photon.");
        }

        public void OnFailedToConnectToPhoton(object parameters)
        {
            Debug.Log("OnFailedToConnectToPhoton. StatusCode: " + parameters + " ServerAddress: " + PhotonNetwork.networkingPeer.ServerAddress);
            TeamRoomManager.instance.CloseRoom();
        }

        void OnFailedToConnect(NetworkConnectionError error)
        {
            Debug.Log("Could not connect to server: " + error);
            TeamRoomManager.instance.CloseRoom();
        }

        public void OnLeftRoom()
        {
            Debug.Log("OnLeftRoom (local)");
        }


        public void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            // Unlike RoomClient, nothing is cleared when the other player leaves.
            Debug.Log("Player Disconnected!");
        }
        #endregion
    }
}
