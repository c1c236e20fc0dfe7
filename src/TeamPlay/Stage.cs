/*
 * Drives the expedition stage-selection panel. It splits the stage table into personal and team
 * lists by GUID range and fills a wrapping grid of StageSlot items with the list for the current
 * expedition type. It also shows a weekly reset countdown. A reset goes through confirmation
 * dialogs, then either resets locally under the tutorial or sends a network request whose success
 * calls ResetAnabasisSuccess. Selecting a stage enters the room directly for personal play, or
 * creates a Photon room for team play; OnCreatedRoom or OnPhotonCreateRoomFailed then clears the
 * loading state.
 */
namespace TeamPlay
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using LitJson;
	using Model.DBF;
	using BelsaLix.Socket.Team;
	using UnityEngine;

	public class Stage : MonoBehaviour
	{
		[SerializeField]
		private UIPlayAnimation _openPA;

		[SerializeField]
		private UIPlayAnimation _closePA;

		[SerializeField]
		private UIGrid _dataGrid;

		/// <summary>
		/// Taken from the grid in Awake rather than serialized; its onInitializeItem callback feeds
		/// ItemChange.
		/// </summary>
		private UIMyWrapContent _wrap;

		[SerializeField]
		private UIScrollView _scrollView;

		[SerializeField]
		private UIInput _input;

		[SerializeField]
		private GameObject _title;

		/// <summary>
		/// Both lists are only appended to by FilterStage, so every caller clears them before
		/// UpdateUI rebuilds them.
		/// </summary>
		private List<AnabasisStageLib> _personalStageList = new List<AnabasisStageLib>();

		private List<AnabasisStageLib> _teamStageList = new List<AnabasisStageLib>();

		[HideInInspector]
		public int selectStageID = 1;

		/// <summary>
		/// Set only after Open has filled the lists, so ItemChange ignores wrap callbacks fired
		/// while the panel is closed or still being built.
		/// </summary>
		private bool _active;

		[SerializeField]
		private UIToggle _toggleReset;

		[SerializeField]
		private UILabel _lbResetTimeDay;

		[SerializeField]
		private UILabel _lbResetTimeHour;

		[SerializeField]
		private UILabel _lbResetTimeMinute;

		/// <summary>
		/// Midnight at the end of the current week, computed by DueDate and read by Update for the
		/// countdown.
		/// </summary>
		private DateTime _dueDate = new DateTime();

		/// <summary>
		/// RealTime timestamp of the last countdown refresh, used to throttle Update to once per
		/// second.
		/// </summary>
		private float _lastUpdate;

		private void Awake()
		{
			_wrap = _dataGrid.GetComponent<UIMyWrapContent>();
			// Unsubscribed in OnDestroy so the wrap content holds no callback into a destroyed
			// panel.
			_wrap.onInitializeItem += ItemChange;
		}

		private void OnDestroy()
		{
			_wrap.onInitializeItem -= ItemChange;
			_wrap = null;
		}

		public void Open()
		{
			// The title shows only for personal play and the comment input only for team play.
			NGUITools.SetActiveSelf( _title , Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal );
			NGUITools.SetActiveSelf( _input.gameObject , Character.ins.expeditionInfo.type == Character.ExpeditionType.Team );

			_personalStageList.Clear();
			_teamStageList.Clear();

			_openPA.Play(true , false);
			_input.value = StrUtil.instance.Get(1710);

			UpdateUI();

			_active = true;
		}

		public void Close()
		{
			_closePA.Play(  true , false );
			_active = false;
		}

		public void UpdateUI()
		{
			UpdateReset();

			FilterStage();

			// The same expedition-type test picks the list in UpdateSlotUI and ItemChange, so all
			// three must stay in step.
			List<AnabasisStageLib> list = Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal ? _personalStageList : _teamStageList ;
			

			// Keeps the wrap range at least 3 even with few stages: 2 stages give 3, 10 stages
			// give 9.
			_wrap.maxIndex = Mathf.Max(3 , list.Count - 1 );

			List<Transform> childs = _dataGrid.GetChildList();

			Transform child = null;
			StageSlot slot = null;
			// Only the existing grid children are filled; children past the list length are
			// hidden, and ItemChange fills recycled children while scrolling.
			for ( int i = 0; i < childs.Count; i++ )
			{
				child = childs[i];
				if ( i < list.Count )
				{
					slot = child.GetComponent<StageSlot>();
					slot.SetData(list[i]);
					slot.name = list[i].GUID.ToString();
					NGUITools.SetActiveSelf(child.gameObject , true);
				}
				else
				{
					NGUITools.SetActiveSelf(child.gameObject , false);
				}
			}

			_dataGrid.Reposition();
			_scrollView.ResetPosition();
		}

		/// <summary>
		/// Refreshes the slots already bound without refiltering, repositioning or rebinding data.
		/// </summary>
		public void UpdateSlotUI()
		{
			List<AnabasisStageLib> list = Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal ? _personalStageList : _teamStageList;

			List<Transform> childs = _dataGrid.GetChildList();

			Transform child = null;
			StageSlot slot = null;
			for ( int i = 0; i < childs.Count; i++ )
			{
				child = childs[i];
				if ( i < list.Count )
				{
					slot = child.GetComponent<StageSlot>();
					slot.UpdateUI();
				}
			}
		}

		private void FilterStage()
		{
			AnabasisStageLib lib = null;
			DBFManager.teamPlayStageLib.Reset();
			while ( DBFManager.teamPlayStageLib.MoveNext() )
			{
				lib = DBFManager.teamPlayStageLib.Current as AnabasisStageLib;
				// Integer division buckets by GUID range: 10000–19999 go to the personal list,
				// 20000–29999 to the team list, and anything else is dropped.
				if ( lib.GUID / 10000 == 1 )
				{
					_personalStageList.Add(lib);
				}
				else if ( lib.GUID / 10000 == 2 )
				{
					_teamStageList.Add(lib);
				}
			}
		}

		private void ItemChange(GameObject go , int wrapIndex , int realIndex)
		{
			if ( _active == false ) return;

			List<AnabasisStageLib> list = Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal ? _personalStageList : _teamStageList;

			// The wrap can ask for indices beyond the list, since maxIndex is at least 3; those
			// are skipped.
			if ( realIndex < 0 || realIndex >= list.Count ) return;

			if ( go.activeInHierarchy )
			{
				StageSlot slot = go.GetComponent<StageSlot>();
				slot.SetData(list[realIndex]);
				slot.name = list[realIndex].GUID.ToString();
			}
		}

		public void OnBtnClick()
		{
			// Dispatches on the clicked button's GameObject name, so the names in the scene must
			// match these cases.
			switch ( UIButton.current.name )
			{
				case "btnBack":
					// Ignores Back while the expedition controller is still tweening between
					// modes.
					if ( UIExpeditionController.instance.tweening ) return;
					SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK, true);
					UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Menu);
					break;

				case "btnReset":
				case "btnFreeReset":
					DoReset();
					break;
			}
		}

		private void DueDate()
		{
			// NLServerTime.time is used as DateTime ticks. The result is midnight on the coming
			// Sunday: from Wednesday (3) it adds 4 days; on Sunday (0) it adds 7, giving the next
			// Sunday rather than today.
			DateTime today = new DateTime(NLServerTime.time);
			int day = 7 - (int)today.DayOfWeek;
			today = today.AddDays(day);
			_dueDate = new DateTime(today.Year, today.Month, today.Day);
		}

		private void UpdateReset()
		{
			int count = Character.ins.expeditionInfo.resetTimes;

			if ( count > 0 )
				DueDate();

			// The toggle is on only when resets have been used and no tutorial is running.
			_toggleReset.value = count > 0 && !TutorialManager.instance.isActive;
		}

		private void DoReset()
		{
			string str = string.Empty;

			// 튜토리얼일 경우 리셋을 한다.
			if ( TutorialManager.instance.isActive )
			{
				TutorialManager.instance.NextFrame();

				// The tutorial dialog passes no parameters, which works because OnConfirm handles
				// the tutorial case before reading param[0].
				str = string.Format(StrUtil.instance.Get(1707));
				UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, str, "OnConfirm", this);
				return;
			}

			int count = Character.ins.expeditionInfo.resetTimes;
			// The cost row is keyed by the next reset number (count + 1); past the end of the
			// table the last row is reused.
			ResetAnabasisLib lib = DBFManager.teamPlayResetLib.Data(count + 1) as ResetAnabasisLib;

			if ( lib == null ) lib = DBFManager.teamPlayResetLib.Last as ResetAnabasisLib;

			if ( lib == null ) return;

			int itemID = Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal ? lib.Personal.ItemID : lib.Multiple.ItemID;
			int itemValue = Character.ins.expeditionInfo.type == Character.ExpeditionType.Personal ? lib.Personal.Value : lib.Multiple.Value;

			string itemName = GameBase.GetItemName(itemID);

			if ( Character.ins.CheckResetExpedition(Character.ins.expeditionInfo.type) == false )
			{
				str = string.Format(StrUtil.instance.Get(100001) , itemName);
				UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK , str);
				return;
			}

			// The first reset (count 0) gets a plain confirm dialog; later ones show a pay dialog
			// with the item cost.
			str = count == 0 ? string.Format(StrUtil.instance.Get(1707)) : string.Format(StrUtil.instance.Get(1708) , itemName , itemValue );

			if ( count == 0 )
			{
				UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel , str , "OnConfirm" , this , new object[] { Character.ins.expeditionInfo.type });
			}
			else
			{
				// The cost goes into whichever of the coin, gold or stamina slots matches itemID,
				// with zero in the others; for any other item every slot is zero.
				UIPayItemDialogController.instance.OpenTween(str , StrUtil.instance.Get(1709) , itemID == GameBase.ITEM_COIN ? itemValue : 0 , itemID == GameBase.ITEM_GOLD ? itemValue : 0 , itemID == GameBase.ITEM_STAMINA ? itemValue : 0 , 0 , "OnConfirm" , this , new object[] { Character.ins.expeditionInfo.type } );
			}
		}

		private void OnConfirm(DialogOption.OptionType option , params object[] param)
		{
			// Every option except OK is ignored.
			if ( option != DialogOption.OptionType.OK ) return;

			if ( TutorialManager.instance.isActive )
			{
				TutorialManager.instance.NextFrame();
				Character.ins.expeditionInfo.personalStage = 0;
				Character.ins.expeditionInfo.personalTreasure = new Flag(30);
				_personalStageList.Clear();
				_teamStageList.Clear();
				UpdateUI();
				return;
			}
			// param[0] is the expedition type packed by DoReset; the reply arrives through
			// ResetAnabasisSuccess.
			BelsaLix.NetworkLib.instance.SendResetAnabasis(Character.ins.uid, (int)param[0]);
		}

		public void ResetAnabasisSuccess()
		{
			Character.ins.expeditionInfo.Reset(Character.ins.expeditionInfo.type);
			_personalStageList.Clear();
			_teamStageList.Clear();
			UpdateUI();
		}

		private void OnWeekChange()
		{
			UpdateReset();
		}

		private void Update()
		{
			if ( Character.ins.expeditionInfo.resetTimes > 0 && RealTime.time - _lastUpdate >= 1 )
			{
				// Remaining time to the week's end, clamped at zero: 1 day 3 h 5 min shows as "1",
				// "03", "05".
				long delta = _dueDate.Ticks - NLServerTime.time;
				delta = Math.Max(0 , delta);
				TimeSpan span = new TimeSpan(delta);

				_lbResetTimeDay.text = span.Days.ToString();
				_lbResetTimeHour.text = string.Format("{0:00}" , span.Hours );
				_lbResetTimeMinute.text = string.Format("{0:00}", span.Minutes);

				_lastUpdate = RealTime.time;
			}
		}

		public void OnCommentChange()
		{
			string txt = UIInput.current.value;

			// Trims characters from the end until the UTF-8 encoding fits in 60 bytes; with 3-byte
			// characters such as Hangul that leaves 20 characters.
			while ( Encoding.UTF8.GetBytes(txt).Length > 60 )
			{
				txt = txt.Remove(txt.Length - 1);
			}
			UIInput.current.value = txt;
		}

		public void OnCommentSubmit()
		{
			string txt = UIInput.current.value;
			txt = StringManager.instance.FillterString(txt);
			UIInput.current.value = txt;

			// An emptied comment falls back to the default text so the room never carries a blank
			// comment.
			if ( string.IsNullOrEmpty(_input.value) )
			{
				_input.value = StrUtil.instance.Get(1710);
			}
		}

		/// <summary>
		/// 팀맺기창으로 갈때 선언해주세요
		/// </summary>
		public void OnSelectStage()
		{
			// Clicks are ignored while the comment input still has focus.
			if ( _input.isSelected ) return;
			if ( string.IsNullOrEmpty(_input.value) )
			{
				_input.value = StrUtil.instance.Get(1710);
			}

			// Read by CreateRoom for the room's stage property.
			Character.ins.expeditionInfo.targetStageID = selectStageID;

			if ( Character.ins.expeditionInfo.type == Character.ExpeditionType.Team )
			{
				CreateRoom();
			}
			else
			{
				Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);
				if ( npc != null )
				{
					Character.ins.JoinTeam(Character.ins.charID , npc.lv , 0 );
				}
				UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
			}
		}
		public void CreateRoom()
		{
			// Without a ready Photon connection nothing happens, and no loading indicator is
			// shown.
			if ( !PhotonNetwork.connectedAndReady ) return;

			JsonData nameData = new JsonData();
			nameData["roomName"] = Character.ins.shortPlayName;
			nameData["fbID"] = FB.UserId;
			nameData["time"] = System.DateTime.Now.Ticks;
			// A JSON string of name, Facebook ID and local tick time, handed to
			// TeamRoomManager.CreateRoom.
			string custom = nameData.ToJson();

			Debug.Log(custom);

			ExitGames.Client.Photon.Hashtable room = new ExitGames.Client.Photon.Hashtable();
			// Stage stays an int and public a bool; the other numeric fields are stored as
			// strings.
			room["stage"] = Character.ins.expeditionInfo.targetStageID;
			room["fbID"] = FB.UserId;
			room["name"] = Character.ins.shortPlayName;
			room["lv"] = Character.ins.lv.ToString();
			room["schoolLv"] = Character.ins.schoolLv.ToString();
			room["schoolName"] = Character.ins.schoolName;
			room["winRound"] = Character.ins.winRound.ToString();
			room["totalRound"] = Character.ins.totalRound.ToString();
			room["winRate"] = Character.ins.winRate.ToString();
			room["npcID"] = Character.ins.charID.ToString();
			room["public"] = true;
			room["customComment"] = _input.value;

			TeamRoomManager.instance.CreateRoom(custom , room);
			// The loading indicator stays up until OnCreatedRoom or OnPhotonCreateRoomFailed turns
			// it off.
			LoadingManager.instance.SetLoading(true);

			Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);

			if ( npc != null ) Character.ins.JoinTeam(Character.ins.charID , npc.lv , 0 );
		}

		public void OnPhotonCreateRoomFailed()
		{
			// The dialog names CreateRoom as its callback, then the panel disconnects and returns
			// to the menu.
			UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(1711), "CreateRoom" , this);
			LoadingManager.instance.SetLoading(false);

			TeamRoomManager.instance.Disconnect();
			UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Menu);
		}

		public void OnCreatedRoom()
		{
			LoadingManager.instance.SetLoading(false);
			UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
		}
	}
}
