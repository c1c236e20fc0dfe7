/*
 * Holds the shared room state as a singleton and switches the local player between hosting and
 * joining by swapping a RoomServer or RoomClient component on its own GameObject. RoomPlayer is
 * the profile both sides exchange as JSON through this object's PhotonView RPCs: each side sends
 * its own profile and fills roomPlayer with the other's. Before a match, each side calls IamReady.
 * The host runs SyncViewID as a coroutine, which waits for the guest's Ready, for GameStart and
 * for its own host role, then sends its two mode view ids so the guest's views adopt them. GameEnd
 * resets all of this.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace BelsaLix.Socket
{
    /// <summary>
    /// Profile of the other player in the room; the sender builds it from Character data and
    /// LitJson carries it between the two sides.
    /// </summary>
    public class RoomPlayer
    {
        public int playerLv = 1;
        public string playerName = string.Empty;
        public int charID = -1;
        public int charLv = 1;        
        public int skillPower = 0;
        /// <summary>
        /// Win rate times 1000 as an integer; for example, 0.4567 becomes 457.
        /// </summary>
        public int winRateThousandth = 0;
        public int buff4Lv = 1;
        public int buff7Lv = 1;
        public int schoolLv = 1;
        public string schoolName = string.Empty;
        public string fbID = string.Empty;
        public string[] sentences = new string[12];
        
        public int gateID = -1; // 내가 선택한 게이트
    }

    public class RoomManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; later copies never replace it.
        /// </summary>
        public static RoomManager instance;
        public bool isServer;
        /// <summary>
        /// Raised after the other player's profile has been stored in roomPlayer; the empty default
        /// handler lets it be invoked without a null check.
        /// </summary>
        public event System.Action OnSyncPlayerData = () => { };
        /// <summary>
        /// The current role component, RoomServer or RoomClient; each role switch destroys the
        /// previous one first.
        /// </summary>
        private MonoBehaviour _mono;

        /// <summary>
        /// Null means no opponent profile is accepted; an empty instance lets SyncPlayerData
        /// replace it with the parsed profile.
        /// </summary>
        public RoomPlayer roomPlayer;
        
        public bool isClient
        {
            get { return isActive && !isServer; }
        }
        
        #region Network
        public bool isActive;

        private PhotonView _networkView;

        [HideInInspector]
        public static int viewID;
        
        [HideInInspector]
        public PhotonView networkViewBattleModeB;
        [HideInInspector]
        public PhotonView networkViewQuestionPlay;
        #endregion

        #region VSMODE
        [HideInInspector]
        public List<RoomInfo> roomList = new List<RoomInfo>();
        #endregion

        /// <summary>
        /// Set by the other side's Ready RPC; SyncViewID waits on it.
        /// </summary>
        bool _otherReady;
        /// <summary>
        /// Becomes true on the guest once the host's view ids have been applied.
        /// </summary>
        public bool syncViewID;
        
        #region Awake
        void Awake() // 이 게임오브젝트가 여러게 생성됐을때 처리 방법
        {
            if (instance == null)
            {
                instance = this;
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

        void Start()
        {
            // Objects that players instantiated are not removed automatically when a player
            // leaves.
            PhotonNetwork.autoCleanUpPlayerObjects = false;
        }
        #endregion

        #region BasicNetwork
        public void Connect()
        {
            // Connects only from a freshly created peer, so repeated calls while connecting or
            // connected do nothing.
            if (PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated)
            {
                PhotonNetwork.ConnectUsingSettings("5.1");
            }
        }

        public void Disconnect()
        {
            if (PhotonNetwork.networkingPeer.PeerState != ExitGames.Client.Photon.PeerStateValue.Disconnected)
            {
                PhotonNetwork.Disconnect();
            }
        }

        public void CreateRoom(string gName, string gComment = "")
        {
            if (!PhotonNetwork.connectedAndReady) return;

            if (string.IsNullOrEmpty(PhotonNetwork.playerName))
            {
                PhotonNetwork.playerName = Character.ins.shortPlayName;
            }

            // The previous role component is destroyed immediately, so only one role component
            // exists on the object.
            if (null != _mono)
            {
                DestroyImmediate(_mono);
            }
			// No opponent profile is accepted until RoomServer sees a guest connect.
			instance.roomPlayer = null;
            _mono = gameObject.AddComponent<RoomServer>();
            ((RoomServer)_mono).Init(gName, gComment);
			isServer = true;
        }

        public void CloseRoom()
        {
            // Only a host closes here; a guest goes through ClearRoom.
            if (!isServer) return;
            
			if(PhotonNetwork.room != null ) PhotonNetwork.LeaveRoom();
			isServer = false;

            if (null != _mono)
            {
                Destroy(_mono);
                _mono = null;
            }
            
        }

        public void RequestRoom()
        {
            if (!PhotonNetwork.connectedAndReady) return;

            if (string.IsNullOrEmpty(PhotonNetwork.playerName))
            {
                PhotonNetwork.playerName = Character.ins.shortPlayName;
            }


            if (null != _mono)
            {
                DestroyImmediate(_mono);
            }

            _mono = gameObject.AddComponent<RoomClient>();
            ((RoomClient)_mono).Init();
            isServer = false;
        }

        public void ClearRoom()
        {
            // Only the guest's state is cleared here.
            if (isServer) return;

            roomList.Clear();

            if (PhotonNetwork.room != null)
                PhotonNetwork.LeaveRoom();

            if (null != _mono)
            {
                Destroy(_mono);
                _mono = null;
            }
        }

        public void JoinRoom(int idx)
        {
            // A host can't join; any other component is treated as RoomClient.
            if (_mono is RoomServer) return;

            ((RoomClient)_mono).JoinRoom(idx);
        }




        public void SyncPlayerDataToOthers()
        {
			RoomPlayer rp = new RoomPlayer();
			rp.playerLv = Character.ins.lv;
            rp.charID = Character.ins.charID;
            rp.playerName = Character.ins.shortPlayName;
            rp.fbID = FB.UserId;
            rp.schoolLv = Character.ins.schoolLv;
            rp.schoolName = Character.ins.schoolName;
            // For example, a winRate of 0.4567 becomes RoundToInt(456.7), which is 457.
            rp.winRateThousandth = Mathf.RoundToInt( Character.ins.winRate* 1000f );
            Character.NpcInfo cinfo = Character.GetNpc(Character.ins.charID);
            rp.charLv = cinfo == null ? 1 : cinfo.lv;
            rp.skillPower = Character.GetSkillPower(Character.ins.charID);
            Character.BuffInfo binfo = Character.GetBuff(4);
            // A missing buff is sent as level 0, although RoomPlayer's own default is 1.
            rp.buff4Lv = binfo == null ? 0 : binfo.lv;
            binfo = Character.GetBuff(7);
            rp.buff7Lv = binfo == null ? 0 : binfo.lv;
            rp.sentences = Character.ins.sentences;
            
			// The gate id goes as a separate RPC argument, because the JSON's gateID stays at -1.
			_networkView.RPC("SyncPlayerData", PhotonTargets.Others, LitJson.JsonMapper.ToJson(rp), Character.ins.friendBattleGateID);
        }

        public void KickPlayer()
        {
            if (PhotonNetwork.isMasterClient)
            {
                // A room holds at most two players, so the first other player is the guest.
                PhotonNetwork.CloseConnection(PhotonNetwork.otherPlayers[0]);
            }

            roomPlayer = null;
        }

        public void GameStart()
        {
            isActive = true;
            syncViewID = false;
            _otherReady = false;
        }
        

        public void GameEnd()
        {
            networkViewBattleModeB = null;
            networkViewQuestionPlay = null;
            // ClearRoom acts only for a guest and CloseRoom only for a host, so exactly one of
            // them runs, chosen by isServer before it is reset below.
            ClearRoom();
            CloseRoom();

            isActive = false;
            isServer = false;
            _otherReady = false;
        }

        [PunRPC]
        void SyncPlayerData(string data, int gateID) // 룸접속 후 서버->클라이언트
        {
            // Data that arrives before the local side has created roomPlayer is dropped.
            if (roomPlayer == null) return;

            roomPlayer = LitJson.JsonMapper.ToObject<RoomPlayer>(data);
            
            // The host keeps its own friendBattleGateID and ignores the guest's argument, while
            // the guest takes the gate id the host sent; for example, host gate 3 arrives as
            // gateID 3 on the guest.
            roomPlayer.gateID = isServer ? Character.ins.friendBattleGateID : gateID;

            OnSyncPlayerData();
        }
        
        public IEnumerator SyncViewID()
        {
            // Polls every 0.1 s; only a host in an active match whose opponent has called IamReady
            // leaves the loop, and both mode views must be set by then.
            while (!_otherReady || !isActive || !isServer)
            {
                yield return new WaitForSeconds(0.1f);
            }

            _networkView.RPC("SyncView_StoC", PhotonTargets.Others, networkViewBattleModeB.viewID, networkViewQuestionPlay.viewID);
        }

        [PunRPC]
        void SyncView_StoC(int battleMode, int questplay)// 세부모드 클라이언트들 viewID 교환처리
        {
            // The guest's views take the host's ids, so RPCs on those views address the same views
            // on both sides.
            networkViewBattleModeB.viewID = battleMode;
            networkViewQuestionPlay.viewID = questplay;
            syncViewID = true;
        }

        public void IamReady()
        {
            // The receiver's Ready sets its _otherReady, which the host's SyncViewID waits for.
            _networkView.RPC("Ready", PhotonTargets.Others);
        }

        [PunRPC]
        void Ready()
        {
            _otherReady = true;
        }
        #endregion

        void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Debug.Log(cause);
        }
        void OnConnectionFail(DisconnectCause cause)
        {
            Debug.Log(cause);
        }
        void OnConnectedToPhoton()
        {
            Debug.Log("ConnectedToPhoton");
        }
    }
    
}
