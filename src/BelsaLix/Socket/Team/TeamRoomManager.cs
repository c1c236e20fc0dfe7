/*
 * Holds the team room state as a singleton that survives scene loads, the team twin of RoomManager.
 * Joining rooms goes through a TeamRoomClient component on its own GameObject; the room host is
 * the master client (isServer). Each player's profile, ready flag and battle signals are Photon
 * player properties keyed by PlayerField; the static helpers read and write them for any player.
 * A player entering a room publishes its profile and asks the host for a team slot; the host keeps
 * Character's team list and sends it to everyone, which raises OnUpdateTeamList. Ready, room type
 * and comment changes reach the other players' room screen through UIExpeditionController.
 * SendPrepareToStart makes every player send the stage entry. In the battle, InGame marks the
 * room in play, and the host's SyncViewID sends its two battle view ids once every player waits
 * for them, so RPCs on those views reach the same views everywhere. GameEnd leaves the room.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace BelsaLix.Socket.Team
{
    public class TeamRoomManager : MonoBehaviour
    {
        /// <summary>
        /// Player property keys that the room screen looks for by number.
        /// </summary>
        public enum PropertiesIndex
        {
            Ready = (int)PlayerField.ISREADY,
        }

        /// <summary>
        /// Set by the first Awake; later copies never replace it.
        /// </summary>
        public static TeamRoomManager instance;

        /// <summary>
        /// True for the room's host, the master client.
        /// </summary>
        public bool isServer;

        public bool isClient
        {
            get { return isActive && !isServer; }
        }

        /// <summary>
        /// True while a team battle is played in a room.
        /// </summary>
        public bool isActive;

        public RoomStatus status = RoomStatus.INIT;

        public TeamPlay.RoomFilterType filterType = TeamPlay.RoomFilterType.All;

        /// <summary>
        /// Raised when the team list or a player's ready flag changes; the empty default handler lets
        /// it be invoked without a null check.
        /// </summary>
        public System.Action OnUpdateTeamList = () => { };

        /// <summary>
        /// The TeamRoomClient while rooms are requested or joined.
        /// </summary>
        private MonoBehaviour _mono;

        #region Network
        private PhotonView _networkView;

        [HideInInspector]
        public static int viewID;

        [HideInInspector]
        public PhotonView networkViewBattleMode;
        [HideInInspector]
        public PhotonView networkViewQuestionPlay;

        [HideInInspector]
        public List<RoomInfo> roomList = new List<RoomInfo>();

        /// <summary>
        /// Becomes true once the battle views carry the host's ids.
        /// </summary>
        public bool syncViewID;
        #endregion

        #region Awake
        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
                Init();
            }
            else
            {
                // A duplicate removes the entry stored under viewID from PUN's view table.
                if (PhotonNetwork.networkingPeer.photonViewList.ContainsKey(viewID))
                {
                    PhotonNetwork.networkingPeer.photonViewList.Remove(viewID);
                }
            }
        }

        void Init()
        {
            _networkView = GetComponent<PhotonView>();
            viewID = _networkView.viewID;
        }
        #endregion

        #region PlayerProperties
        public static T GetPlayerProp<T>(PhotonPlayer player, PlayerField field)
        {
            if (player == null || player.customProperties == null)
            {
                return default(T);
            }

            object value = player.customProperties[(int)field];
            if (value == null)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            // Numbers may come back as another integer type, e.g. a long stored as int.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static T GetPlayerProp<T>(string fbID, PlayerField field)
        {
            return GetPlayerProp<T>(GetPlayerByFBID(fbID), field);
        }

        public static void SetPlayerProp(PhotonPlayer player, PlayerField field, object value)
        {
            if (player == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            props[(int)field] = value;
            player.SetCustomProperties(props);
        }

        public static PhotonPlayer GetPlayerByFBID(string fbID)
        {
            if (string.IsNullOrEmpty(fbID))
            {
                return null;
            }

            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0; i < players.Length; i++)
            {
                if (GetPlayerProp<string>(players[i], PlayerField.FBID) == fbID)
                {
                    return players[i];
                }
            }
            return null;
        }

        public static PhotonPlayer GetPlayerByID(int id)
        {
            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].ID == id)
                {
                    return players[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Publishes the local player's profile and clears its flags.
        /// </summary>
        void SyncPlayerInfo()
        {
            Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);
            Character.BuffInfo buff4 = Character.GetBuff(4);
            Character.BuffInfo buff7 = Character.GetBuff(7);

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            props[(int)PlayerField.FBID] = FB.UserId;
            props[(int)PlayerField.LEVEL] = Character.ins.lv;
            props[(int)PlayerField.SCHOOLID] = Character.ins.schoolID;
            props[(int)PlayerField.SCHOOLLV] = Character.ins.schoolLv;
            props[(int)PlayerField.SCHOOLSCORE] = Character.ins.schoolScore;
            props[(int)PlayerField.ROUND] = Character.ins.totalRound;
            props[(int)PlayerField.ROUNDWIN] = Character.ins.winRound;
            props[(int)PlayerField.CHARID] = Character.ins.charID;
            props[(int)PlayerField.CHARLV] = npc == null ? 1 : npc.lv;
            // As RoomManager's profile: a missing buff counts as level 0.
            props[(int)PlayerField.ATK] = buff4 == null ? 0 : buff4.lv;
            props[(int)PlayerField.HP] = buff7 == null ? 0 : buff7.lv;
            props[(int)PlayerField.Sentences] = Character.ins.sentences;
            props[(int)PlayerField.ISREADY] = false;
            props[(int)PlayerField.Signal] = false;
            props[(int)PlayerField.SyncViewID] = false;
            props[(int)PlayerField.Quit] = false;
            PhotonNetwork.player.SetCustomProperties(props);
        }
        #endregion

        #region BasicNetwork
        public void Connect()
        {
            // Connects only from a freshly created peer, so repeated calls do nothing.
            if (PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated)
            {
                PhotonNetwork.ConnectUsingSettings("5.1");
            }
        }

        public void Disconnect()
        {
            CloseRoom();
            if (PhotonNetwork.networkingPeer.PeerState != ExitGames.Client.Photon.PeerStateValue.Disconnected)
            {
                PhotonNetwork.Disconnect();
            }
        }

        /// <summary>
        /// Hosts a team room for three players with the given lobby properties; the room is marked
        /// "teamRoom", as TeamRoomClient lists it, and gets an empty comment when it has none.
        /// </summary>
        public void CreateRoom(string name, ExitGames.Client.Photon.Hashtable props)
        {
            if (!PhotonNetwork.connectedAndReady) return;

            if (string.IsNullOrEmpty(PhotonNetwork.playerName))
            {
                PhotonNetwork.playerName = Character.ins.shortPlayName;
            }

            RemoveClient();

            props["type"] = "teamRoom";
            if (props["customComment"] == null)
            {
                props["customComment"] = string.Empty;
            }
            if (props["public"] == null)
            {
                props["public"] = true;
            }

            List<string> lobbyKeys = new List<string>();
            foreach (object key in props.Keys)
            {
                lobbyKeys.Add(key.ToString());
            }

            RoomOptions roomOp = new RoomOptions();
            roomOp.maxPlayers = 3;
            roomOp.customRoomProperties = props;
            roomOp.customRoomPropertiesForLobby = lobbyKeys.ToArray();

            isServer = true;
            isActive = false;
            status = RoomStatus.INIT;
            SyncPlayerInfo();
            PhotonNetwork.CreateRoom(name, roomOp, TypedLobby.Default);
        }

        /// <summary>
        /// Leaves the room, as host or member.
        /// </summary>
        public void CloseRoom()
        {
            if (PhotonNetwork.room != null) PhotonNetwork.LeaveRoom();

            // Destroy, not DestroyImmediate: TeamRoomClient's own failure callbacks call this.
            if (null != _mono)
            {
                Destroy(_mono);
                _mono = null;
            }
            isServer = false;
            isActive = false;
            status = RoomStatus.INIT;
        }

        /// <summary>
        /// Rebuilds roomList from the lobby through a TeamRoomClient.
        /// </summary>
        public void RequestRoom()
        {
            if (!PhotonNetwork.connectedAndReady) return;

            if (string.IsNullOrEmpty(PhotonNetwork.playerName))
            {
                PhotonNetwork.playerName = Character.ins.shortPlayName;
            }

            if (!(_mono is TeamRoomClient))
            {
                RemoveClient();
                _mono = gameObject.AddComponent<TeamRoomClient>();
            }
            ((TeamRoomClient)_mono).Init();
            isServer = false;
        }

        /// <summary>
        /// roomList as the room list shows it: friends-only rooms only when the host is a Facebook
        /// friend, then by filterType.
        /// </summary>
        public List<RoomInfo> RetrieveRoomList()
        {
            List<RoomInfo> list = new List<RoomInfo>();
            for (int i = 0; i < roomList.Count; i++)
            {
                ExitGames.Client.Photon.Hashtable props = roomList[i].customProperties;
                string fbID = props["fbID"] == null ? string.Empty : props["fbID"].ToString();
                int stage = props["stage"] == null ? 0 : Convert.ToInt32(props["stage"]);
                bool friend = FBManager.instance.friendList.Exists(x => x.id == fbID);
                bool isPublic = props["public"] == null || Convert.ToBoolean(props["public"]);

                if (!isPublic && !friend) continue;

                switch (filterType)
                {
                    case TeamPlay.RoomFilterType.CanChallenge:
                        if (!Character.ins.CheckJoinStage(stage)) continue;
                        break;
                    case TeamPlay.RoomFilterType.Friend:
                        if (!friend) continue;
                        break;
                    case TeamPlay.RoomFilterType.TargetStage:
                        // The next team stage.
                        if (stage != 20000 + Character.ins.expeditionInfo.teamStage + 1) continue;
                        break;
                }
                list.Add(roomList[i]);
            }
            return list;
        }

        public void JoinRoom(RoomInfo room)
        {
            if (room == null) return;

            if (!(_mono is TeamRoomClient))
            {
                RemoveClient();
                _mono = gameObject.AddComponent<TeamRoomClient>();
            }

            isServer = false;
            isActive = false;
            status = RoomStatus.INIT;
            SyncPlayerInfo();
            ((TeamRoomClient)_mono).JoinRoom(room);
        }

        public void KickPlayer(PhotonPlayer player)
        {
            if (!PhotonNetwork.isMasterClient || player == null) return;

            PhotonNetwork.CloseConnection(player);
            SyncTeamPlayerToOthers();
        }

        void RemoveClient()
        {
            if (null != _mono)
            {
                DestroyImmediate(_mono);
                _mono = null;
            }
        }
        #endregion

        #region Room
        public void PlayerReady(bool ready)
        {
            SetPlayerProp(PhotonNetwork.player, PlayerField.ISREADY, ready);
            _networkView.RPC("RpcPlayerReady", PhotonTargets.Others, FB.UserId, ready);
        }

        [PunRPC]
        void RpcPlayerReady(string fbID, bool ready)
        {
            if (UIExpeditionController.instance != null)
            {
                UIExpeditionController.instance.UpdateReadyStatus(fbID, ready);
            }
        }

        /// <summary>
        /// Every member but the host has pressed ready; true outside a room.
        /// </summary>
        public bool CheckAllReady()
        {
            if (!PhotonNetwork.inRoom) return true;

            PhotonPlayer master = PhotonNetwork.masterClient;
            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0; i < players.Length; i++)
            {
                if (master != null && players[i].ID == master.ID) continue;
                if (!GetPlayerProp<bool>(players[i], PlayerField.ISREADY)) return false;
            }
            return true;
        }

        public void ChangeRoomType(bool isPublic)
        {
            if (!PhotonNetwork.isMasterClient || PhotonNetwork.room == null) return;

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            props["public"] = isPublic;
            PhotonNetwork.room.SetCustomProperties(props);
            _networkView.RPC("RpcChangeRoomType", PhotonTargets.Others, isPublic);
        }

        [PunRPC]
        void RpcChangeRoomType(bool isPublic)
        {
            if (UIExpeditionController.instance != null)
            {
                UIExpeditionController.instance.ChangeRoomType(isPublic);
            }
        }

        public void SynsRoomCustomComment(string comment)
        {
            _networkView.RPC("RpcSyncRoomComment", PhotonTargets.Others, comment);
        }

        [PunRPC]
        void RpcSyncRoomComment(string comment)
        {
            if (UIExpeditionController.instance != null)
            {
                UIExpeditionController.instance.SynsRoomCustomComment(comment);
            }
        }

        /// <summary>
        /// The host starts the game: every player's room screen stops taking changes and sends the
        /// stage entry, whose reply brings that player to the battle.
        /// </summary>
        public void SendPrepareToStart()
        {
            if (!PhotonNetwork.isMasterClient || status != RoomStatus.INIT) return;

            status = RoomStatus.PREPARE;
            _networkView.RPC("RpcPrepareToStart", PhotonTargets.All);
        }

        [PunRPC]
        void RpcPrepareToStart()
        {
            status = RoomStatus.PREPARE;
            if (UIExpeditionController.instance != null)
            {
                UIExpeditionController.instance.gameObject.BroadcastMessage("PrepareToStart", SendMessageOptions.DontRequireReceiver);
                UIExpeditionController.instance.gameObject.BroadcastMessage("SendEnterStage", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Sends the team list (Character's, kept by the host) to the other players.
        /// </summary>
        public void SyncTeamPlayerToOthers()
        {
            if (PhotonNetwork.inRoom)
            {
                _networkView.RPC("RpcSyncTeamPlayer", PhotonTargets.Others, JsonMapper.ToJson(Character.ins.expeditionInfo.teamList));
            }
            OnUpdateTeamList();
        }

        [PunRPC]
        void RpcSyncTeamPlayer(string json)
        {
            List<Character.ExpeditionPlayer> team = Character.ins.expeditionInfo.teamList;
            team.Clear();
            team.AddRange(JsonMapper.ToObject<List<Character.ExpeditionPlayer>>(json));
            OnUpdateTeamList();
        }

        /// <summary>
        /// A member entering the room asks the host for a slot for its companion.
        /// </summary>
        [PunRPC]
        void RpcJoinTeam(string fbID, string playerName, int playerRank, int charID, int charLv, int skillPower)
        {
            if (!PhotonNetwork.isMasterClient || !inTeamRoom) return;

            List<Character.ExpeditionPlayer> team = Character.ins.expeditionInfo.teamList;
            int pos = -1;
            for (int i = 0; i < team.Count; i++)
            {
                if (team[i] != null && team[i].FBID == fbID) return;
                if (team[i] == null && pos == -1) pos = i;
            }
            if (pos == -1) return;

            Character.ExpeditionPlayer p = new Character.ExpeditionPlayer();
            p.FBID = fbID;
            p.playerName = playerName;
            p.playerRank = playerRank;
            p.charID = charID;
            p.charLv = charLv;
            p.SkillPower = skillPower;
            team[pos] = p;
            SyncTeamPlayerToOthers();
        }
        #endregion

        #region Battle
        /// <summary>
        /// Called by the battle mode when the battle scene starts.
        /// </summary>
        public void InGame()
        {
            isActive = inTeamRoom;
            isServer = isActive && PhotonNetwork.isMasterClient;
            status = isActive ? RoomStatus.INGAME : RoomStatus.INIT;
            syncViewID = false;
            if (isActive)
            {
                SetPlayerProp(PhotonNetwork.player, PlayerField.SyncViewID, true);
            }
        }

        /// <summary>
        /// The host waits until every player's battle views exist, then sends its view ids.
        /// </summary>
        public IEnumerator SyncViewID()
        {
            if (!isServer) yield break;

            while (!AllWaitViewID())
            {
                yield return new WaitForSeconds(0.1f);
            }

            _networkView.RPC("SyncView_StoC", PhotonTargets.Others, networkViewBattleMode.viewID, networkViewQuestionPlay.viewID);
            SetPlayerProp(PhotonNetwork.player, PlayerField.SyncViewID, false);
            syncViewID = true;
        }

        bool AllWaitViewID()
        {
            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0; i < players.Length; i++)
            {
                if (!GetPlayerProp<bool>(players[i], PlayerField.SyncViewID)) return false;
            }
            return networkViewBattleMode != null && networkViewQuestionPlay != null;
        }

        [PunRPC]
        void SyncView_StoC(int battleMode, int questplay)
        {
            networkViewBattleMode.viewID = battleMode;
            networkViewQuestionPlay.viewID = questplay;
            SetPlayerProp(PhotonNetwork.player, PlayerField.SyncViewID, false);
            syncViewID = true;
        }

        public void GameEnd()
        {
            networkViewBattleMode = null;
            networkViewQuestionPlay = null;
            syncViewID = false;
            CloseRoom();
        }
        #endregion

        #region Photon
        /// <summary>
        /// The callbacks below act only in team rooms, not in the rooms of other modes.
        /// </summary>
        bool inTeamRoom
        {
            get
            {
                return PhotonNetwork.room != null && "teamRoom".Equals(PhotonNetwork.room.customProperties["type"]);
            }
        }

        void OnJoinedRoom()
        {
            if (!inTeamRoom) return;

            isServer = PhotonNetwork.isMasterClient;
            // Also for rooms joined at random, which do not pass through JoinRoom.
            SyncPlayerInfo();
            if (isServer) return;

            Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);
            _networkView.RPC("RpcJoinTeam", PhotonTargets.MasterClient,
                FB.UserId, Character.ins.shortPlayName, Character.ins.lv,
                Character.ins.charID, npc == null ? 1 : npc.lv, Character.GetSkillPower(Character.ins.charID));
        }

        void OnLeftRoom()
        {
            isServer = false;
            isActive = false;
            status = RoomStatus.INIT;
        }

        void OnMasterClientSwitched(PhotonPlayer player)
        {
            isServer = inTeamRoom && PhotonNetwork.isMasterClient;
        }

        void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            if (!inTeamRoom || !PhotonNetwork.isMasterClient || isActive) return;

            // The host frees the slots of the player who left.
            string fbID = GetPlayerProp<string>(player, PlayerField.FBID);
            List<Character.ExpeditionPlayer> team = Character.ins.expeditionInfo.teamList;
            for (int i = 0; i < team.Count; i++)
            {
                if (team[i] != null && team[i].FBID == fbID)
                {
                    Character.ins.LeaveTeam(i);
                }
            }
            SyncTeamPlayerToOthers();
        }

        void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            if (isActive || !inTeamRoom) return;

            ExitGames.Client.Photon.Hashtable props = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;
            if (props != null && props.ContainsKey((int)PlayerField.ISREADY))
            {
                OnUpdateTeamList();
            }
        }

        void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Debug.Log(cause);
        }

        void OnConnectionFail(DisconnectCause cause)
        {
            Debug.Log(cause);
        }
        #endregion
    }
}
