/*
 * Shows one position in a team room. A slot with no data offers add buttons to the master client.
 * A filled slot takes player stats from the local character when its Facebook ID is the local
 * user's, and from the matching Photon player's properties otherwise. The GameObject name is the
 * position index, parsed on clicks, and "0" marks the captain. SetData drives the display, and the
 * Facebook picture is fetched by a coroutine that Update starts on the next frame.
 */
namespace TeamPlay
{
	using System.Collections;
	using System.Collections.Generic;
	using BelsaLix.Socket.Team;
	using UnityEngine;

	public class TeamSlot : MonoBehaviour
	{
		/// <summary>
		/// Null means the position is empty, and UpdateUI then falls back to Init.
		/// </summary>
		private Character.ExpeditionPlayer _data;

		[SerializeField] private GameObject _goHasData;

		[SerializeField] private GameObject _goNoData;

		[SerializeField] private GameObject _goNoDataClient;

		[SerializeField] private UIButton _btnAdd;

		[SerializeField] private UIButton _btnAddFriend;

		[SerializeField] private UIButton _btnRemove;

		[SerializeField] private UILabel _lbPlayerName;

		[SerializeField] private UILabel _lbRank;

		[SerializeField] private UILabel _lbSchoolLv;

		[SerializeField] private UILabel _lbSchool;

		[SerializeField] private UILabel _lbWinRate;

		[SerializeField] private UITexture _t;

		[SerializeField] private UILabel _lbNpcName;

		[SerializeField] private UILabel _lbNpcLv;

		[SerializeField] private UISprite _uiNpc;

		[SerializeField] private GameObject _goIsFriend;

		[SerializeField] private GameObject _ready;

		[SerializeField] private GameObject _goCaptain;

		[SerializeField] private GameObject _goMember;

		private Room _main;

		public string FBID
		{
			// Empty when the slot holds no player.
			get { return _data != null ? _data.FBID : string.Empty; }
		}

		private void Awake()
		{
			// Takes the first Room among the parents; the slot must sit under a Room or this index
			// throws.
			_main = gameObject.GetComponentsInParent<Room>()[0];

			UIEventListener.Get(_btnAdd.gameObject).onClick = OnBtnClick;
			UIEventListener.Get(_btnRemove.gameObject).onClick = OnBtnClick;
			UIEventListener.Get(_btnAddFriend.gameObject).onClick = OnBtnClick;
		}

		private void OnDestroy()
		{
			UIEventListener.Get(_btnAdd.gameObject).onClick = null;
			UIEventListener.Get(_btnRemove.gameObject).onClick = null;
			UIEventListener.Get(_btnAddFriend.gameObject).onClick = null;
		}

		private void Init()
		{
			_lbNpcName.text = string.Empty;
			_lbPlayerName.text = string.Empty;
			_lbRank.text = string.Empty;
			_uiNpc.spriteName = string.Empty;
			_t.mainTexture = null;

			NGUITools.SetActiveSelf(_ready.gameObject, false);
			NGUITools.SetActiveSelf(_btnRemove.gameObject, false);

			NGUITools.SetActiveSelf(_goHasData.gameObject, false);
			NGUITools.SetActiveSelf(_goNoData.gameObject, PhotonNetwork.isMasterClient);
			NGUITools.SetActiveSelf(_goNoDataClient.gameObject, !PhotonNetwork.isMasterClient);
			NGUITools.SetActiveSelf(_goIsFriend, false);

			// Runs after UpdateUI has re-enabled both buttons, so these checks decide their final
			// state: each is disabled once its count reaches 2.
			if (Character.ins.GetOtherPlayersCount() >= 2)
				_btnAddFriend.isEnabled = false;
			if (Character.ins.GetCharCount() >= 2)
				_btnAdd.isEnabled = false;
		}

		public void SetData(Character.ExpeditionPlayer data)
		{
			_data = data;
			UpdateUI();
		}

		private void UpdateUI()
		{
			NGUITools.SetActiveSelf(_btnAdd.gameObject, PhotonNetwork.isMasterClient);
			NGUITools.SetActiveSelf(_btnAddFriend.gameObject, PhotonNetwork.isMasterClient);
			_btnAdd.isEnabled = true;
			_btnAddFriend.isEnabled = true;

			if (_data == null)
			{
				Init();
				return;
			}
			else
			{
				// Position "0" is the captain: it never gets a remove button, and only the master
				// sees remove buttons on other positions.
				NGUITools.SetActiveSelf(_btnRemove.gameObject, name != "0" && PhotonNetwork.isMasterClient);
				NGUITools.SetActiveSelf(_goMember, name != "0" && !PhotonNetwork.isMasterClient);
				NGUITools.SetActiveSelf(_goCaptain, name == "0");
			}

			bool isReady = false;
			Character.FriendData friendInfo = null;
			// The local user's own entry is built from the local character, since its Photon
			// properties may not reflect the latest values.
			if (_data.FBID == FB.UserId)
			{
				friendInfo = new Character.FriendData();
				friendInfo.lv = Character.ins.lv;
				friendInfo.schoolID = Character.ins.schoolID;
				friendInfo.schoolLv = Character.ins.schoolLv;
				friendInfo.totalRound = Character.ins.totalRound;
				friendInfo.winRound = Character.ins.winRound;
				friendInfo.charID = Character.ins.charID;
				friendInfo.charLv = Character.GetNpc(Character.ins.charID) != null ? Character.GetNpc(Character.ins.charID).lv : 1;
				friendInfo.score = Character.ins.schoolScore;
				isReady = TeamRoomManager.GetPlayerProp<bool>(PhotonNetwork.player, PlayerField.ISREADY);
			}
			else
			{
				PhotonPlayer player = TeamRoomManager.GetPlayerByFBID(_data.FBID);
				if (player != null)
				{
					friendInfo = new Character.FriendData();
					friendInfo.lv = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.LEVEL);
					friendInfo.schoolID = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.SCHOOLID);
					friendInfo.schoolLv = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.SCHOOLLV);
					friendInfo.totalRound = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.ROUND);
					friendInfo.winRound = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.ROUNDWIN);
					friendInfo.charID = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.CHARID);
					friendInfo.charLv = TeamRoomManager.GetPlayerProp<int>(player, PlayerField.CHARLV);
					friendInfo.score = TeamRoomManager.GetPlayerProp<long>(player, PlayerField.SCHOOLSCORE);
					isReady = TeamRoomManager.GetPlayerProp<bool>(player, PlayerField.ISREADY);
				}
			}

			// If no Photon player matches the Facebook ID, the slot keeps its earlier content
			// apart from the button states set above.
			if (friendInfo == null) return;

			NGUITools.SetActiveSelf(_goIsFriend, FBManager.instance.friendList.Exists(x => x.id == _data.FBID));

			string masterFBID = TeamRoomManager.GetPlayerProp<string>(PhotonNetwork.masterClient, PlayerField.FBID);
			// Non-master viewers always see the master as ready; ready slots are also dimmed to
			// half alpha.
			NGUITools.SetActiveSelf(_ready, isReady || (FB.UserId != masterFBID && masterFBID == _data.FBID));
			_goHasData.GetComponent<UIWidget>().alpha = isReady || (FB.UserId != masterFBID && masterFBID == _data.FBID) ? (0.5f) : (1f);

			NGUITools.SetActiveSelf(_goHasData.gameObject, true);
			NGUITools.SetActiveSelf(_goNoData.gameObject, false);
			NGUITools.SetActiveSelf(_goNoDataClient, false);

			Model.DBF.SnatchStageLib npcData = DBFManager.snatchStageLib.Data(_data.charID) as Model.DBF.SnatchStageLib;

			// Without an NPC row the name, school, win-rate and picture updates are all skipped.
			if (npcData == null) return;
			_lbNpcName.text = npcData.NAME;

			_lbRank.text = "Lv" + _data.charLv;

			_uiNpc.spriteName = npcData.GetNpcHeadAct(_data.charLv);
			_uiNpc.MakePixelPerfect();

			_lbPlayerName.text = _data.playerName;
			// Overwrites the "Lv" text set above, so the rank label ends up showing playerRank.
			_lbRank.text = _data.playerRank.ToString();
			_lbSchoolLv.text = friendInfo.schoolLv.ToString();
			Model.DBF.SchoolLib schoolLib = DBFManager.schoolLib.Data(friendInfo.schoolID) as Model.DBF.SchoolLib;
			_lbSchool.text = schoolLib != null ? schoolLib.Name : string.Empty;
			// With 3 wins in 8 rounds this gives 37.5%; zero total rounds shows 0.0% instead of
			// dividing by zero.
			float winRate = (friendInfo.totalRound != 0) ? (((float)friendInfo.winRound / (float)friendInfo.totalRound) * 100f) : 0f;
			_lbWinRate.text = string.Format("{0:0.0}%", winRate);

			Model.DBF.SnatchStageLib charInfo = DBFManager.snatchStageLib.Data(_data.charID) as Model.DBF.SnatchStageLib;
			if (charInfo != null)
			{
				_lbNpcName.text = charInfo.NAME;
				_uiNpc.spriteName = charInfo.GetNpcHeadAct(_data.charLv);
				_uiNpc.MakePixelPerfect();
				_uiNpc.transform.localScale = new Vector3(0.7f, 0.7f);
			}

			_lbNpcLv.text = "Lv " + _data.charLv.ToString();

			// The picture download is deferred to Update, which starts the coroutine once and
			// clears the flag.
			_loadingFBPic = true;
		}

		bool _loadingFBPic;

		private void Update()
		{
			if (_loadingFBPic)
			{
				StartCoroutine(DownloadPic());
				_loadingFBPic = false;
			}
		}

		public void UpdateReady(bool ready)
		{
			NGUITools.SetActiveSelf(_ready, ready);
			// Uses the same half-alpha dimming as UpdateUI.
			_goHasData.GetComponent<UIWidget>().alpha = ready ? (0.5f) : (1f);
		}

		IEnumerator DownloadPic()
		{
			IEnumerator itor = null;
			// Runs the Facebook download as a nested coroutine and keeps the iterator so its final
			// yielded value can be read.
			yield return StartCoroutine(itor = FBManager.instance.DownFBPic(_data.FBID, 128, 128));
			if (itor == null) yield break;
			// The last value yielded by the download is taken as the texture; anything that is not
			// a Texture2D leaves it null.
			_t.mainTexture = itor.Current as Texture2D;
		}

		private void OnBtnClick(GameObject go)
		{
			// The slot's GameObject name must be a number; it is the team position passed to Room
			// and LeaveTeam.
			int pos = int.Parse(name);

			if (go == _btnAdd.gameObject)
			{
				// Room remembers the position so the NPC or friend picker can fill it.
				_main.nowPos = pos;
				UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.NpcSelect);
			}
			else if (go == _btnRemove.gameObject)
			{
				Character.ins.LeaveTeam(pos);
				if (_data.FBID != FB.UserId)
				{
					// A remote player's entry is removed by kicking that player from the Photon
					// room.
					TeamRoomManager.instance.KickPlayer(TeamRoomManager.GetPlayerByFBID(_data.FBID));
				}
				else
				{
					// An entry under the local user's own ID has no Photon player to kick, so the
					// room's player limit goes up by one and the team is resynced to the others.
					PhotonNetwork.room.maxPlayers++;
					TeamRoomManager.instance.SyncTeamPlayerToOthers();
				}
				Init();
				_main.UpdateTeamInfo();
			}
			else if (go == _btnAddFriend.gameObject)
			{
				_main.nowPos = pos;
				UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.FriendSelect);
			}
		}

		private void UpdateAddBtn()
		{
			// Applies the same limit as Init: each button stays enabled only while its count is
			// below 2.
			_btnAddFriend.isEnabled = Character.ins.GetOtherPlayersCount() < 2;
			_btnAdd.isEnabled = Character.ins.GetCharCount() < 2;
		}
	}
}
