/*
 * Acts as the joining side of a two-player room. RoomManager adds it as a component and calls
 * Init, which rebuilds RoomManager.instance.roomList from PUN's lobby list, keeping only visible
 * rooms of type "room" whose host Facebook id is in FBManager's friend list. The UI then picks an
 * index that JoinRoom resolves against that same list, so the list must not change between the two
 * calls. Once joined, it sends the local profile through RoomManager and opens roomPlayer for the
 * host's profile. Connection failures and the other player leaving tear the guest state down
 * through RoomManager.ClearRoom.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelsaLix.Socket
{
    public class RoomClient : MonoBehaviour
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
            // Copies the lobby list; a room carries "type" and "json" here only because
            // RoomServer.Init lists them as lobby properties.
            List<RoomInfo> infoList = new List<RoomInfo>(PhotonNetwork.GetRoomList());

            RoomManager.instance.roomList.Clear();

            RoomInfo rInfo = null;
            ExitGames.Client.Photon.Hashtable roomProperties = null; // all room properties
            string data = string.Empty;
            string roomType = string.Empty;

            Dictionary<string, string> pDatas = null;
            string fbID = "-1";

            for (int i = 0; i < infoList.Count; i++)
            {
                rInfo = infoList[i];
                roomProperties = rInfo.customProperties;

                if ( roomProperties.ContainsKey("type") )
                {
                    roomType = roomProperties["type"].ToString();
                }

                if( roomProperties.ContainsKey("json") )
                {
                    data = roomProperties["json"].ToString();
                    // The "json" property is parsed as a flat object of string values, and its
                    // "fbID" entry identifies the host; TryGetValue sets fbID to null when that
                    // key is absent.
                    pDatas = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(data);                    
                    pDatas.TryGetValue("fbID", out fbID);
                }


				// All three checks must pass: for example, a visible "room" whose host fbID is
				// "123" is listed only when the friend list holds an entry with id "123".
				if( roomType == "room" &&  rInfo.visible &&
                    FBManager.instance.friendList.Exists(x => x.id == fbID)
                  )
                {
                    RoomManager.instance.roomList.Add(rInfo);
                }
            }
        }

        public void JoinRoom(int idx)
        {
            // Out-of-range indexes are ignored instead of throwing.
            if (idx < 0 || idx >= RoomManager.instance.roomList.Count) return;

            RoomInfo rInfo = RoomManager.instance.roomList[idx];
            PhotonNetwork.JoinRoom(rInfo.name);
        }

        

        public void OnJoinedRoom()
        {
            Debug.Log("OnJoinedRoom");
            // The profile is sent first, and then roomPlayer is created;
            // RoomManager.SyncPlayerData drops incoming data while roomPlayer is null, so this
            // empty instance lets the host's profile be stored.
            RoomManager.instance.SyncPlayerDataToOthers();
            RoomManager.instance.roomPlayer = new RoomPlayer();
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
            // ClearRoom empties the list and removes this component, but it does nothing while the
            // local side is hosting.
            RoomManager.instance.ClearRoom();
        }

        void OnFailedToConnect(NetworkConnectionError error)
        {
            Debug.Log("Could not connect to server: " + error);
            RoomManager.instance.ClearRoom();
        }

        public void OnLeftRoom()
        {
            Debug.Log("OnLeftRoom (local)");
        }


        public void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            Debug.Log("Player Disconnected!");
            // Any departure of the other player ends the guest's room state.
            RoomManager.instance.ClearRoom();
        }
        #endregion
    }
}
