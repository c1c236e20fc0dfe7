/*
 * Lists team rooms from TeamRoomManager in a recycled NGUI grid and runs the flow for joining one.
 * Open resets the filter to All, requests rooms and redraws. It also sets _firstUpdate, so the
 * first OnReceivedRoomListUpdate requests and redraws once more. _active keeps ItemChange from
 * filling rows while the panel is closed. Joining a listed room passes level, stamina, coin and
 * capacity checks, then either joins at once or waits for OnConfirmKeepPlay. OnJoinedRoom or
 * OnPhotonJoinRoomFailed ends the loading state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using BelsaLix.Socket.Team;

namespace TeamPlay
{
    public class RoomList : MonoBehaviour
    {
        [SerializeField]
        UIPlayAnimation _openPA;
        [SerializeField]
        UIPlayAnimation _closePA;
        [SerializeField]
        UIGrid _dataGrid;
        /// <summary>
        /// Taken from _dataGrid in Awake. Its onInitializeItem event drives ItemChange as rows
        /// scroll and is unhooked in OnDestroy.
        /// </summary>
        UIMyWrapContent _wrap;
        [SerializeField]
        UIScrollView _scrollView;
        [SerializeField]
        GameObject _goNoneRoom;
        [SerializeField]
        private UIButton _btnReset;
        [SerializeField]
        private UIMyPopupList _popupList;

        /// <summary>
        /// Replaced on every UpdateUI, and both row indexes and OnClickRoom indexes refer to this
        /// list.
        /// </summary>
        List<RoomInfo> _roomList = new List<RoomInfo>();

        /// <summary>
        /// True between Open and Close; ItemChange ignores wrap events otherwise.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Set by Open and cleared by the first room list update that follows it.
        /// </summary>
        private bool _firstUpdate;

        private void Awake()
        {
            _wrap = _dataGrid.GetComponent<UIMyWrapContent>();
            _wrap.onInitializeItem += ItemChange;
        }

        private void OnDestroy()
        {
            _wrap.onInitializeItem -= ItemChange;
            _wrap = null;
        }

        public void Open()
        {
            UpdatePopupList();
            _openPA.Play(true);
            // The same children that ResetBtnTimer toggles are put back to the idle look, and the
            // button is enabled.
            NGUITools.SetActiveSelf(_btnReset.transform.FindChild("lbTime").gameObject, false);
            NGUITools.SetActiveSelf(_btnReset.transform.FindChild("uiReset").gameObject, true);
            _btnReset.isEnabled = true;
            TeamRoomManager.instance.filterType = RoomFilterType.All;
            TeamRoomManager.instance.RequestRoom();
            UpdateUI();
            // The popup shows the All label from GetTypeString so it matches the filter set above.
            _popupList.value = GetTypeString(RoomFilterType.All);
            _firstUpdate = true;
            _active = true;
        }

        public void Close()
        {
            _closePA.Play(true);
            _active = false;
        }

        public void UpdateUI()
        {
            _roomList = TeamRoomManager.instance.RetrieveRoomList();
            // Keeps the wrap range at five rows or more. For example, 2 rooms give maxIndex 4 and
            // 10 rooms give 9.
            _wrap.maxIndex = Mathf.Max(4, _roomList.Count - 1);
            List<Transform> allChild = _dataGrid.GetChildList();
            Transform t = null;
            // Rows beyond the room count are hidden. Each shown row gets its room and is renamed
            // to its index through UpdateButton.
            for (int i = 0; i < allChild.Count; i++)
            {
                t = allChild[i];
                if (i < _roomList.Count)
                {
                    NGUITools.SetActiveSelf(t.gameObject, true);
                    UpdateButton(t, i);
                }
                else
                {
                    NGUITools.SetActiveSelf(t.gameObject, false);
                }
            }
            // The empty-list marker shows only when no room is listed.
            NGUITools.SetActiveSelf(_goNoneRoom, _roomList.Count == 0);
            _dataGrid.Reposition();
            _scrollView.ResetPosition();
        }

        /// <summary>
        /// realIndex is the list position the wrap content assigns to this row. Nothing happens
        /// while the panel is closed, the list is empty or the row is inactive.
        /// </summary>
        private void ItemChange(GameObject go, int wrapIndex, int realIndex)
        {
            if (!_active)
            {
                return;
            }
            if (_roomList.Count <= 0)
            {
                return;
            }
            if (go.activeInHierarchy)
            {
                go.GetComponent<RoomSlot>().SetData(_roomList[realIndex]);
                UpdateButton(go.transform, realIndex);
            }
        }

        private void UpdateButton(Transform t,int idx)
        {
            // An out-of-range index leaves the row unchanged.
            if(idx < 0 || idx >= _roomList.Count)
            {
                return;
            }
            t.GetComponent<RoomSlot>().SetData(_roomList[idx]);
            t.gameObject.name = idx.ToString();
        }

        public void OnBtnClick()
        {
            // Buttons are told apart by the name of the GameObject that raised the click.
            switch (UIButton.current.name)
            {
                case "btnBack":
                    // A back press during a panel tween is ignored.
                    if (UIExpeditionController.instance.tweening)
                    {
                        return;
                    }
                    SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK);
                    UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Menu);
                    break;
                case "btnReset":
                    ResetRoom();
                    break;
                case "btnRandNowJoinRoom":
                    ExitGames.Client.Photon.Hashtable nextStageProps = new ExitGames.Client.Photon.Hashtable();//取得Room的相關設定
                    // Matches only public team rooms on the stage after the player's current team
                    // stage. For example, teamStage 4 gives 20005. The 3 asks Photon for rooms
                    // whose max player count is three.
                    nextStageProps["stage"] = 20000 + Character.ins.expeditionInfo.teamStage + 1;
                    nextStageProps["public"] = true;
                    nextStageProps["type"] = "teamRoom";
                    PhotonNetwork.JoinRandomRoom(nextStageProps, 3);
                    break;
                case "btnRandJoinRoom":
                    ExitGames.Client.Photon.Hashtable anyRoomProps = new ExitGames.Client.Photon.Hashtable();//取得Room的相關設定
                    // Unlike the previous case, any team room with three max players is accepted,
                    // whatever its stage or visibility.
                    anyRoomProps["type"] = "teamRoom";
                    PhotonNetwork.JoinRandomRoom(anyRoomProps, 3);
                    break;
            }
        }

        public void ResetRoom()
        {
            // UIButton.current is only set during the click callback, so it is captured before the
            // coroutine outlives that callback.
            UIButton resetButton = UIButton.current;
            SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK);
            TeamRoomManager.instance.RequestRoom();
            StartCoroutine(ResetBtnTimer(resetButton));
        }

        /// <summary>
        /// Shows loading for half a second and redraws with the refreshed list. It then disables
        /// the button and counts down 5 to 1 in one-second steps before restoring the reset icon
        /// and enabling it again.
        /// </summary>
        IEnumerator<WaitForSeconds> ResetBtnTimer(UIButton btn)
        {
            LoadingManager.instance.SetLoading(true);
            yield return new WaitForSeconds(0.5f);
            LoadingManager.instance.SetLoading(false);
            UpdateUI();
            UILabel lbTime = btn.transform.FindChild("lbTime").GetComponent<UILabel>();
            NGUITools.SetActiveSelf(lbTime.gameObject, true);
            NGUITools.SetActiveSelf(btn.transform.FindChild("uiReset").gameObject, false);
            btn.isEnabled = false;
            for (int i = 5; i > 0; i--)
            {
                lbTime.text = i.ToString();
                yield return new WaitForSeconds(1);
            }
            NGUITools.SetActiveSelf(btn.transform.FindChild("uiReset").gameObject, true);
            NGUITools.SetActiveSelf(lbTime.gameObject, false);
            btn.isEnabled = true;
        }

        private void OnReceivedRoomListUpdate()
        {
            // Only the first update after Open triggers another request and redraw. Later updates
            // leave the list as drawn until the player resets or changes the filter.
            if(_firstUpdate)
            {
                _firstUpdate = false;
                TeamRoomManager.instance.RequestRoom();
                UpdateUI();
            }
        }

        public void OnTypeChange()
        {
            if(null == UIMyPopupList.current)
            {
                return;
            }
            // The chosen label is mapped back to a filter and stored on TeamRoomManager before the
            // redraw.
            string val = UIMyPopupList.current.value;
            TeamRoomManager.instance.filterType = FindTypeID(val);
            UpdateUI();
        }

        private RoomFilterType FindTypeID(string val)
        {
            // All is matched exactly, while the other filters match by substring. A label that
            // fits none of them falls back to All.
            RoomFilterType type = RoomFilterType.All;

            if(val.Equals(StrUtil.instance.Get(1726)))
            {
                type = RoomFilterType.All;
            }
            else if(val.Contains(StrUtil.instance.Get(1727)))
            {
                type = RoomFilterType.Friend;
            }
            else if(val.Contains(StrUtil.instance.Get(1728)))
            {
                type = RoomFilterType.TargetStage;
            }
            else if (val.Contains(StrUtil.instance.Get(1729)))
            {
                type = RoomFilterType.CanChallenge;
            }
            return type;
        }

        private void UpdatePopupList()
        {
            _popupList.Clear();
            // Adds one entry per RoomFilterType value, in the order Enum.GetValues returns them,
            // each labelled through GetTypeString.
            foreach(RoomFilterType type in Enum.GetValues(typeof(RoomFilterType)))
            {
                _popupList.AddItem(GetTypeString(type));
            }
        }

        private string GetTypeString(RoomFilterType type)
        {
            // A value with no case yields an empty label.
            string typeString = string.Empty;
            switch(type)
            {
                case RoomFilterType.All:
                    typeString = StrUtil.instance.Get(1726);
                break;
                case RoomFilterType.Friend:
                    typeString = StrUtil.instance.Get(1727);
                break;
                case RoomFilterType.TargetStage:
                    typeString = StrUtil.instance.Get(1728);
                break;
                case RoomFilterType.CanChallenge:
                    typeString = StrUtil.instance.Get(1729);
                break;
            }
            return typeString;
        }

        public void OnClickRoom(int idx)
        {
            if (idx < 0 || idx >= _roomList.Count)
            {
                return;
            }
            RoomInfo roomData = _roomList[idx];
            ExitGames.Client.Photon.Hashtable roomProperties = roomData.customProperties;
            // The room's "stage" custom property must hold a boxed int for this cast.
            int stageID = (int)roomProperties["stage"];
            
            bool freeHp = false;
            bool freeCoin = false;
            List<ActivityTimeManager.Activity> nowActivity = ActivityTimeManager.instance.GetNowActivity();
            // Any current activity can waive a cost: Preferential[1] waives stamina and
            // Preferential[0] waives coin. The flags are combined with OR across all activities.
            for (int i = 0; i < nowActivity.Count; i++)
            {
                freeHp |= nowActivity[i].Preferential[1];
                freeCoin |= nowActivity[i].Preferential[0];
            }
            
            //等级需求检查
            if (!Character.ins.CheckJoinStage(stageID))
            {
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, StrUtil.instance.Get(1724) });
                return;
            }
            //體力檢查
            if (!freeHp && !Character.CheckIntoStage_Stamina(stageID))
            {
                // On OK, the dialog calls OnConfirmToShop on this object, which opens the stamina
                // shop.
                string enterInfo = StrUtil.instance.Get(668);
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OKCancel, enterInfo, "OnConfirmToShop", this });
                return;
            }
            //牛奶检查
            if (!freeCoin && !Character.CheckIntoStage_Cost(stageID))
            {
                Model.DBF.AnabasisStageLib stage_info = DBFManager.teamPlayStageLib.Data(stageID) as Model.DBF.AnabasisStageLib;
                Model.DBF.ItemBaseData itemInfo = DBFManager.itemObjLib.Data(GameBase.ITEM_COIN) as Model.DBF.ItemBaseData;
                // The cash-flow dialog receives the coin item's name and the stage's RequireCoin.
                UICashFlowDialogController.instance.OpenTween(new object[] { string.Format(StrUtil.instance.Get(100001),itemInfo.Name), stage_info.RequireCoin, 0 });
                return;
            }
            // A room whose playerCount equals maxPlayers is refused only after the cost checks
            // pass.
            if (roomData.playerCount == roomData.maxPlayers)
            {
                UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, "人數已滿" });
                return;
            }
            Model.DBF.AnabasisStageLib stage = DBFManager.teamPlayStageLib.Data(stageID) as Model.DBF.AnabasisStageLib;
            string title = StrUtil.instance.Get(1732);
            string btnText = freeHp ? StrUtil.instance.Get(100007) : StrUtil.instance.Get(1733);
            // With both costs waived, the join starts directly. Otherwise the pay dialog charges
            // only what is not waived. For example, free stamina alone charges RequireCoin and 0
            // stamina, with the 100007 button text.
            if (freeCoin && freeHp)
            {
                Character.ins.expeditionInfo.targetStageID = stageID;
                TeamRoomManager.instance.JoinRoom(roomData);
                LoadingManager.instance.SetLoading(true);
            }
            else
            {
                // The nested array of stageID and roomData comes back to OnConfirmKeepPlay as
                // param, in the same order.
                UIPayItemDialogController.instance.OpenTween(new object[] {
                    title,
                    btnText,
                    freeCoin ? 0 : stage.RequireCoin,
                    0,
                    freeHp ? 0 : stage.RequireHp,
                    0,
                    "OnConfirmKeepPlay",
                    this,
                    new object[]
                    {
                        stageID,
                        roomData
                    }
                });

            }
        }

        public void OnConfirmToShop(DialogOption.OptionType option)
        {
            if (option != DialogOption.OptionType.OK) { return; }
            UIShopController.instance.OpenTween(UIShopController.Type.Hp);
        }

        public void OnConfirmKeepPlay(DialogOption.OptionType option, params object[] param)
        {
            if (option != DialogOption.OptionType.OK) { return; }
            int stageID = (int)param[0];
            RoomInfo roomData = param[1] as RoomInfo;

            // targetStageID is set before JoinRoom, as in the free path of OnClickRoom. Loading
            // stays on until OnJoinedRoom or OnPhotonJoinRoomFailed.
            Character.ins.expeditionInfo.targetStageID = stageID;
            TeamRoomManager.instance.JoinRoom(roomData);
            LoadingManager.instance.SetLoading(true);
        }

        /// <summary>
        /// 成功加入房间
        /// </summary>
        public void OnJoinedRoom()
        {
            // Switches the expedition UI to room mode and clears the loading started by the join.
            UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
            LoadingManager.instance.SetLoading(false);
        }

        public void OnPhotonJoinRoomFailed(object[] cause)
        {
            // After a failed join, the list is requested and redrawn so the player sees current
            // rooms.
            LoadingManager.instance.SetLoading(false);
            UIDialogController.instance.OpenTween(new object[] { UIDialogController.DialogType.OK, StrUtil.instance.Get(1716) });
            TeamRoomManager.instance.RequestRoom();
            UpdateUI();
        }
    }
}
