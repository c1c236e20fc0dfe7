/*
 * Runs the expedition room screen, either for a personal run or for a networked Photon team room.
 * Open picks the personal or team grid, lets only the master client edit the room, resets the
 * ready state and redraws the slots from Character.ins.expeditionInfo.teamList. TeamRoomManager's
 * OnUpdateTeamList repeats that redraw while the screen is enabled. Starting passes CheckGameStart
 * and then either goes straight to GoStart in the tutorial, sends a team prepare message, or asks
 * the server to enter the stage. Back, a master switch or leaving the room all go through
 * EndService, which runs once per Open.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using BelsaLix.Socket.Team;
using Model.DBF;

namespace TeamPlay
{
    public class Room : MonoBehaviour
    {
        [SerializeField]private UIPlayAnimation _openPA = null;
        [SerializeField]private UIPlayAnimation _closePA = null;
        [SerializeField]private UIGrid _personalGrid = null;
        [SerializeField]private UIGrid _teamGrid = null;
        /// <summary>
        /// Picked in Open from the two grids; every slot lookup uses it, so Open must run before
        /// slots update.
        /// </summary>
        private UIGrid _dataGrid = null;
        [SerializeField] private UIButton _btnGameStart = null;
        [SerializeField] private UILabel _lbHP = null;
        [SerializeField] private UILabel _lbATK = null;
        [SerializeField] private UIToggle _toggleSwitch = null;
        [SerializeField] private UIInput _input = null;
        [SerializeField] private UIButton _btnReady = null;
        [SerializeField] private UISprite _uiReady = null;
        [SerializeField] private UIButton _btnBack = null;
        /// <summary>
        /// Team position that OnSelectNpc fills with the chosen NPC.
        /// </summary>
        [HideInInspector]public int nowPos = 0;

        /// <summary>
        /// Last known room type; OnValueChange compares against it to ignore toggle callbacks that
        /// change nothing.
        /// </summary>
        private bool _publicRoom = true;
        private bool _editNow = false;
        private bool _ready = false;
        /// <summary>
        /// Keeps EndService to a single run; Open resets it.
        /// </summary>
        private bool _endService = false;

        void OnEnable()
        {
            if (null != TeamRoomManager.instance)
            {
                TeamRoomManager.instance.OnUpdateTeamList += UpdateAllSlot;
            }
        }

        void OnDisable()
        {
            if (null != TeamRoomManager.instance)
            {
                TeamRoomManager.instance.OnUpdateTeamList -= UpdateAllSlot;
            }
        }

        public void Open(params object[] values)
        {
            _dataGrid = Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal ? _personalGrid : _teamGrid;
            NGUITools.SetActiveSelf(_personalGrid.gameObject, _dataGrid == _personalGrid);
            NGUITools.SetActiveSelf(_teamGrid.gameObject, _dataGrid == _teamGrid);

            NGUITools.SetActiveSelf(_toggleSwitch.gameObject, Character.ins.expeditionInfo.type == Character.ExpeditionType.Team);
            NGUITools.SetActiveSelf(_input.gameObject, Character.ins.expeditionInfo.type == Character.ExpeditionType.Team);
            // Only non-master team members get Ready; the master uses Start instead.
            NGUITools.SetActiveSelf(_btnReady.gameObject, Character.ins.expeditionInfo.type == Character.ExpeditionType.Team && !PhotonNetwork.isMasterClient);

            if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
            {
                // Non-masters see dimmed backgrounds and lose the colliders, so only the master
                // can change the room type or the comment.
                _toggleSwitch.transform.FindChild("lbPublic/uiBG").GetComponent<UISprite>().alpha = PhotonNetwork.isMasterClient ? 1 : 0.7f;
                _toggleSwitch.transform.FindChild("lbFriend/uiBG").GetComponent<UISprite>().alpha = PhotonNetwork.isMasterClient ? 1 : 0.7f;
                _input.transform.FindChild("uiBG").GetComponent<UISprite>().alpha = PhotonNetwork.isMasterClient ? 1 : 0.4f;
                _toggleSwitch.GetComponent<BoxCollider>().enabled = PhotonNetwork.isMasterClient;
                _input.GetComponent<BoxCollider>().enabled = PhotonNetwork.isMasterClient;
            }

            _ready = false;
            _btnGameStart.isEnabled = true;
            _btnReady.isEnabled = true;
            _editNow = false;
            _btnBack.isEnabled = true;
            if (values.Length > 0)
            {
                // _publicRoom is assigned before the toggle, so any OnValueChange fired by the
                // assignment finds them equal and returns.
                _toggleSwitch.value = _publicRoom = (bool)values[0];
            }
            else
            {
                _toggleSwitch.value = _publicRoom;
            }
            _endService = false;

            _openPA.Play(true, false);
            // Resets the ready sprite to the image UpdateSlotReadyStatus uses for not ready.
            _uiReady.spriteName = "Adv_043";
            UpdateAllSlot();
        }

        public void Close()
        {
            _closePA.Play(true, false);
        }

        public void OnBtnClick()
        {
            switch (UIButton.current.name)
            {
                case "btnBack":
                    if (UIExpeditionController.instance.tweening)
                    {
                        return;
                    }
                    SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK, true);

                    EndService();

                    break;
                case "btnStartGame":

                    GameStart();

                    break;
                case "btnReady":
                    // This player's slot is updated locally before the state is sent to
                    // TeamRoomManager.
                    _ready = !_ready;
                    UpdateSlotReadyStatus(FB.UserId, _ready);
                    TeamRoomManager.instance.PlayerReady(_ready);
                    break;
            }
        }

        void Update()
        {
            // Submits the comment once the input has lost focus; UIInput.current is set
            // temporarily because OnCommentSubmit reads the current input.
            if (_editNow && !_input.isSelected)
            {
                UIInput.current = _input;
                OnCommentSubmit();
                UIInput.current = null;
                _editNow = false;
            }
        }

        private void EndService()
        {
            if (_endService) { return; }
            _endService = true;
            // Every run returns to the menu; only team runs also close the room and clear the
            // team.
            UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Menu);

            if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal) { return; }
            TeamRoomManager.instance.CloseRoom();
            Character.ins.ClearTeam();
        }

        public bool CheckGameStart()
        {
            if (!Character.ins.CheckGameStart())
            {
                return false;
            }

            if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
            {
                // Team runs also need all players ready and the room status still at INIT.
                if (!TeamRoomManager.instance.CheckAllReady() || TeamRoomManager.instance.status != RoomStatus.INIT)
                {
                    return false;
                }
            }

            return true;
        }

        public void GameStart()
        {
            if (!CheckGameStart())
            {
                return;
            }

            if (PhotonNetwork.isMasterClient)
            {   
                // The master hides the room from listing once a start begins.
                PhotonNetwork.room.visible = false;
            }

            // Disabled before branching, so a second click cannot start twice.
            _btnGameStart.isEnabled = false;

            if (TutorialManager.instance.isActive)
            {
                GoStart();
            }
            else if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
            {
                TeamRoomManager.instance.SendPrepareToStart();
            }
            else
            {
                SendEnterStage();
            }
        }

        public void SendEnterStage()
        {
            List<Character.ExpeditionPlayer> teamList = Character.ins.expeditionInfo.teamList;
            List<int> charIDList = new List<int>();
            // Only this FB user's own non-null team entries contribute character IDs.
            for (int i = 0; i < teamList.Count; i++)
            {
                if (teamList[i] != null && teamList[i].FBID == FB.UserId)
                {
                    charIDList.Add(teamList[i].charID);
                }
            }

            BelsaLix.NetworkLib.instance.SendEnterExpeditionStage(Character.ins.uid, Character.ins.expeditionInfo.targetStageID, charIDList.ToArray(), Character.ins.uid);
        }

        public void OnSelectNpc()
        {
            // The clicked button's name must be the NPC id as an integer; int.Parse throws
            // otherwise.
            int npcId =int .Parse (UIButton.current.name);
            Character.NpcInfo npc = Character.GetNpc(npcId);
            // Without one stamina for that role, a shop dialog is offered, and the role ID travels
            // through the dialog to OnConfirmToShop.
            if (!Character.CheckDelStamina(npc.roleID, 1))
            {
				string title = StrUtil.instance.Get(668);
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OKCancel, title , "OnConfirmToShop" , this , new object[] { npc.roleID } });
                return;
            }

            if (Character.ins.JoinTeam(npc.roleID, npc.lv, nowPos))
            {
                // A successful join takes a seat, so the room's player limit drops by one before
                // the team is synced.
                if (PhotonNetwork.inRoom)
                {
                    PhotonNetwork.room.maxPlayers--;
                }
                TeamRoomManager.instance.SyncTeamPlayerToOthers();
            }

            UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
        }

        public void OnConfirmToShop(DialogOption.OptionType option, params object[] param)
        {
            if (option != DialogOption.OptionType.OK)
            {
                return;
            }

            // param[0] is the role ID passed by OnSelectNpc.
            UIShopController.instance.OpenTween(new object[] { UIShopController.Type.Hp , (int)param[0] });
        }

        public void OnSelectFriend(string fbID, string playerName)
        {
            //首先要在好友名單中
            Character.FriendData data = null;
            // Ids not in Character.ins.friendList send nothing and leave the mode unchanged.
            if (!Character.ins.friendList.TryGetValue(fbID, out data))
            {
                return;
            }
            Parse.ParsePush push = new Parse.ParsePush();
            // The push goes to installations whose fbid equals the friend's id; room name, sender
            // name and stage id travel as JSON text in param.
            push.Query = Parse.ParseInstallation.Query.WhereEqualTo("fbid", fbID);
            Dictionary<string, object> toPush = new Dictionary<string, object>();
            toPush["alert"] = string.Format(StrUtil.instance.Get(1717), Character.ins.playName);
            JsonData jd = new JsonData();
            jd["type"] = 0;
            jd["roomName"] = PhotonNetwork.room.name;
            jd["playName"] = Character.ins.playName;
            jd["stageId"] = Character.ins.expeditionInfo.targetStageID;
            toPush["param"] = jd.ToJson();
            push.Data = toPush;
            push.SendAsync();

            UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
        }

        private void UpdateSlot(int pos)
        {
            // Invalid positions and missing children are skipped; the slot component used depends
            // on the expedition type.
            if (!Character.ins.IsValidTeamPos(pos)) { return; }
            Transform t = _dataGrid.GetChild(pos);

            if (t != null)
            {
                if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal)
                {
                    PersonalSlot ps = t.GetComponent<PersonalSlot>();
                    ps.SetData(Character.ins.expeditionInfo.teamList[pos]);
                }
                else if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
                {
                    TeamSlot ts = t.GetComponent<TeamSlot>();
                    ts.SetData(Character.ins.expeditionInfo.teamList[pos]);
                }
            }
        }
        
        private void UpdateAllSlot()
        {
            SoundManager.instance.PlayEventSound(SoundEvent.BUZZ, true);
			
            var list = _dataGrid.GetChildList();
            // Stops at the shorter of grid and team list, e.g. 4 slots and 3 team entries update
            // slots 0 to 2.
            for (int i = 0; i < list.Count && i < Character.ins.expeditionInfo.teamList.Count; i++)
            {
                UpdateSlot(i);
            }

            UpdateTeamInfo();
        }

        public void UpdateTeamInfo()
        {
            _lbHP.text = Character.ins.expeditionInfo.ability.hp.ToString();
            _lbATK.text = Character.ins.expeditionInfo.ability.atk.ToString();
            _btnGameStart.isEnabled = CheckGameStart();

            // Start is visible for personal runs, or to the team master only.
            NGUITools.SetActiveSelf(_btnGameStart.gameObject, Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal || PhotonNetwork.isMasterClient);

            if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
            {
                ExitGames.Client.Photon.Hashtable pro = PhotonNetwork.room.customProperties;
                if (pro != null)
                {
                    // Comment and room type come from Photon room properties; _publicRoom is
                    // assigned first so the toggle assignment is ignored by OnValueChange.
                    _input.value = pro["customComment"].ToString();
                    _toggleSwitch.value = _publicRoom = (bool)pro["public"];
                }
            }

            // Children with UpdateAddBtn refresh themselves; a missing receiver is not an error.
            BroadcastMessage("UpdateAddBtn", SendMessageOptions.DontRequireReceiver);
        }

        public void OnMasterClientSwitched(PhotonPlayer player)
        {
            EndService();
            UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, StrUtil.instance.Get(1716) });
        }

        public void OnLeftRoom()
        {
            // Skipped after EndService has already run, e.g. after Back, so the notice appears
            // only for a leave the player did not start.
            if (_endService) { return; }
            EndService();
            UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, StrUtil.instance.Get(1716) });
        }

        public void OnValueChange()
        {
            // Ignores callbacks that change nothing and any from non-masters.
            if (_publicRoom == UIToggle.current.value || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            _publicRoom = UIToggle.current.value;
            TeamRoomManager.instance.ChangeRoomType(_publicRoom);

            UIButton btnSwitch = UIToggle.current.GetComponent<UIButton>();
            // The switch is blocked for one second after each change; EnabledSwitch re-enables it.
            btnSwitch.isEnabled = false;
            StartCoroutine(EnabledSwitch());
        }

        private IEnumerator EnabledSwitch()
        {
            yield return new WaitForSeconds(1);
            UIButton btnSwitch = _toggleSwitch.GetComponent<UIButton>();
            btnSwitch.isEnabled = true;
        }

        public void OnCommentChange()
        {
            string value = UIInput.current.value;

            // Drops trailing characters until the UTF-8 size is at most 60 bytes, e.g. 25
            // three-byte characters (75 bytes) become 20 (60 bytes).
            while (value.Length > 0 && System.Text.Encoding.UTF8.GetBytes(value).Length > 60)
            {
                value = value.Remove(value.Length - 1);
            }

            UIInput.current.value = value;
        }

        public void OnCommentSubmit()
        {
            // Only the team master submits; others return without changing anything.
            if (Character.ins.expeditionInfo.type != Character.ExpeditionType.Team || !PhotonNetwork.isMasterClient) { return; }

            string value = UIInput.current.value;

            value = StringManager.instance.FillterString ( value );

            UIInput.current.value = value;

            // An empty comment after filtering is replaced by a default string before it is stored
            // and synced.
            if (string.IsNullOrEmpty(_input.value))
            {
                _input.value = StrUtil.instance.Get(1710);
            }

            ExitGames.Client.Photon.Hashtable hsh;
            hsh = new ExitGames.Client.Photon.Hashtable() { { "customComment", _input.value } };
            PhotonNetwork.room.SetCustomProperties(hsh);
            TeamRoomManager.instance.SynsRoomCustomComment(_input.value);
        }

        public void SynsRoomCustomComment(string comment)
        {
            _input.value = comment;
        }

        public void UpdateSlotReadyStatus(string fbID, bool ready)
        {
            if (Character.ins.expeditionInfo.type != Character.ExpeditionType.Team)
            {
                return;
            }

            TeamSlot slot = null;
            var list = _dataGrid.GetChildList();
            // The matching slot shows the new state; for this player as non-master, _ready and the
            // sprite are mirrored and Back is disabled while ready.
            for (int i = 0; i < list.Count && i < Character.ins.expeditionInfo.teamList.Count; i++)
            {
                slot = list[i].GetComponent<TeamSlot>();

                if (slot.FBID == fbID)
                {
                    slot.UpdateReady(ready);
                }

                if (fbID == FB.UserId && !PhotonNetwork.isMasterClient)
                {
                    _ready = ready;

                    _uiReady.spriteName = _ready ? "Adv_044" : "Adv_043";
                    _uiReady.MakePixelPerfect();
                    _btnBack.isEnabled = !_ready;
                }
            }

            // The master's Start button follows readiness after every change.
            _btnGameStart.isEnabled = CheckGameStart();
        }

        public void ChangeRoomType(bool forAll)
        {
            _toggleSwitch.value = forAll;
        }

        private void PrepareToStart()
        {
            _btnReady.isEnabled = false;
        }
        
        public void GoStart()
        {
            if (TutorialManager.instance.isActive)
            {
                // The tutorial forces a fixed target stage and advances a tutorial step before
                // costs are read.
                Character.ins.expeditionInfo.targetStageID = 30001;
                TutorialManager.instance.NextFrame();
            }

            AnabasisStageLib anaLib = DBFManager.teamPlayStageLib.Data(Character.ins.expeditionInfo.targetStageID) as AnabasisStageLib;
			bool freeHp = false;
            bool freeCoin = false;

            // Activity discounts apply only to team runs with a nonzero activity id;
            // Preferential[1] waives stamina and Preferential[0] waives coins.
            if (Character.ins.expeditionInfo.activeID != 0 && Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
            {
                ActivityTimeManager.Activity active = ActivityTimeManager.instance.GetActivityByID(Character.ins.expeditionInfo.activeID);
                freeHp = active.Preferential[1];
                freeCoin = active.Preferential[0];
            }

            for (int i = 0; i < Character.ins.expeditionInfo.teamList.Count; i++)
            {
                Character.ExpeditionPlayer ep = Character.ins.expeditionInfo.teamList[i];
                int needHp = freeHp ? 0 : anaLib.RequireHp;
                // Stamina is charged only to this player's own characters, e.g. RequireHp 5 with
                // two own characters charges 5 each.
                if (ep != null && ep.FBID == FB.UserId)
                {
                    Character.DelStamina(ep.charID, needHp);
                }
            }

            int needCoin = freeCoin ? 0 : anaLib.RequireCoin;
            Character.DelItem(GameBase.ITEM_COIN, needCoin);

            SceneLoader.ins.LoadLevel(Scenes.ExpeditionBattle);
        }
        
        void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            // Index 1 holds the changed properties; keys are parsed as integers and compared with
            // the Ready index.
            ExitGames.Client.Photon.Hashtable propsThatChanged = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;
			
            foreach (System.Collections.DictionaryEntry value in propsThatChanged)
            {
                if (int.Parse(value.Key.ToString()) == (int)TeamRoomManager.PropertiesIndex.Ready)
                {
                    // A ready change re-enables Ready and refreshes its sprite for non-masters,
                    // while the master rechecks Start.
                    if(false == PhotonNetwork.isMasterClient)
                    {
                        _btnReady.isEnabled = true;
                        _uiReady.spriteName = _ready ? "Adv_044" : "Adv_043";
                        _uiReady.MakePixelPerfect();
                    }else{
                        _btnGameStart.isEnabled = CheckGameStart();
                    }
                }
            }
        }
    }
}
