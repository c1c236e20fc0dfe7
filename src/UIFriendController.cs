/*
 * Runs a three-panel social screen (friends ranking, invite rewards, Facebook friend invites)
 * where only one panel is shown at a time and the choice is applied when a button's tween ends.
 * Opening subscribes to FBManager's friend and invite list events, and Close unsubscribes. The
 * friend panel loads the Facebook friend list, asks the server for their levels once per session
 * flag, and ranks them by level. The invite panel filters out names already invited (stored
 * through PlayerPrefManager) and sends app requests in batches of 50. All three panels use
 * UIMyWrapContent grids, which recycle row objects and call back into the matching ItemChange
 * method.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook;
using UnityEngine;
using LitJson;
using BelsaLix;
using Model.DBM;
using Model.DBF;

public class UIFriendController : UIFrameWork.UIController
{
    /// <summary>
    /// Cap on how many Facebook friends are copied into _fbList and sent to the server in one
    /// friend-info request.
    /// </summary>
    const int maxCommCount = 200;

    /// <summary>
    /// Resolved lazily from UIManager on first access and cached afterwards.
    /// </summary>
    static UIFriendController _instance = null;
    public static UIFriendController instance
    {
        get
        {
            if(_instance == null)
                _instance = UIManager.instance.GetUI<UIFriendController>();

            return _instance;
        }
    }
	
	#region FriendUI
	
    [SerializeField]
    UIGrid _dataGridFriend;
    UIMyWrapContent _wrapFriend;

    [SerializeField]
    UIScrollView _scrollViewFriend;
	
	[SerializeField]
	GameObject _goFriend;
	[SerializeField]
	GameObject _goGift;
	[SerializeField]
	GameObject _goInvite;
	
	/// <summary>
	/// Working copy of the ranked friends. It is filled once in GetFriendInfo, then pruned and
	/// sorted in UpdateFriendInfo, and it is indexed by the wrap content's realIndex.
	/// </summary>
	List<FBManager.FriendFBData> _fbList = new List<FBManager.FriendFBData>();
    
    public string lastResponse = string.Empty;
    /// <summary>
    /// Name of the last clicked button, recorded in OnBtnClick and consumed by OnTweenEnd.
    /// </summary>
    string _btnName = string.Empty;

    /// <summary>
    /// Static, so downloaded profile pictures survive across instances and reopenings. A null value
    /// marks a download that has started but not finished.
    /// </summary>
    static Dictionary<string, Texture2D> picDic = new Dictionary<string, Texture2D>();
	
	public class FriendFBData
	{
		public string name = string.Empty;
		public string id = string.Empty;
	}

    /// <summary>
    /// The subscriptions made here are removed in OnDestroy, so the two methods must stay paired.
    /// </summary>
    void Awake()
    {
        _wrapFriend = _dataGridFriend.GetComponent<UIMyWrapContent>();
        _wrapFriend.onInitializeItem += ItemChangeFriend;

        GiftAwake();
        InviteAwake();
    }

    void OnDestroy()
    {
        _wrapFriend.onInitializeItem -= ItemChangeFriend;

        GiftOnDestroy();
        InviteOnDestroy();
    }
    
    /// <summary>
    /// The friend list is requested only after the open tween finishes and only while logged in.
    /// The answer arrives through onGetFriendList, which Open subscribed.
    /// </summary>
    public void OnOpenTweenEnd()
    {
		if(FB.IsLoggedIn){
			NGUITools.SetActiveSelf(_goFriend, true);
			FBManager.instance.CallGetFBList();
		}
    }

    /// <summary>
    /// Every panel and the friend scroll view start hidden. If Facebook is not logged in, the
    /// screen closes right away and shows a dialog whose answer is routed to OnConfirm by method
    /// name.
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();
		
		NGUITools.SetActiveSelf(_goFriend, false);
		
        if (FBManager.instance != null)
        {
            FBManager.instance.onGetFriendList += OnGetFriendList;
            FBManager.instance.onGetInviteList += OnGetInviteList;
        }

        NGUITools.SetActiveSelf(_scrollViewFriend.gameObject, false);
		
		NGUITools.SetActiveSelf(_goGift, false);
		NGUITools.SetActiveSelf(_goInvite, false);
		
		if(!FB.IsLoggedIn){
			Close();
			UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, 
			StrUtil.instance.Get(963),
			"OnConfirm", this);
		}
    }
    
    public override void Close()
    {
        if (FBManager.instance != null)
        {
            FBManager.instance.onGetFriendList -= OnGetFriendList;
            FBManager.instance.onGetInviteList -= OnGetInviteList;
        }

        // Renames each row to its index so that no row name equals a Facebook id. UpdateFriends
        // then sees a mismatch on the next open and refreshes the name label and picture.
        List<Transform> childList = _dataGridFriend.GetChildList();
        for(int i = 0; i < childList.Count; i++)
            childList[i].name = i.ToString();
		
		NGUITools.SetActiveSelf(_goFriend, false);

        base.Close();
    }

	void OnGetFriendList()
	{
		GetFriendInfo();
	}
	
	/// <summary>
	/// The main screen is reopened either way. The settings screen is opened only when the answer
	/// is not Cancel.
	/// </summary>
	public void OnConfirm(DialogOption.OptionType option)
	{
		UIMainController.instance.OpenTween();
		if(option == DialogOption.OptionType.Cancel)
			return;
		
		UISettingController.instance.OpenTween();
	}

    /// <summary>
    /// Builds _fbList only when it is empty. It takes at most 200 friends, then adds the player's
    /// own entry so the player appears in the ranking. For example, with 350 friends, ids holds 200
    /// entries and _fbList holds 201.
    /// </summary>
    void GetFriendInfo()
    {
		string[] ids = new string[0];
		if(_fbList.Count == 0)
		{
			int onlineFBListMaxIdx = Mathf.Min(maxCommCount, FBManager.instance.friendList.Count);
			List<FBManager.FriendFBData> newOnlineFBList = FBManager.instance.friendList.GetRange(0, onlineFBListMaxIdx);
			_fbList.AddRange(newOnlineFBList);

			ids = new string[newOnlineFBList.Count];
			for(int i = 0; i < newOnlineFBList.Count; i++)
				ids[i] = newOnlineFBList[i].id;

			//自己的FB資訊
			FBManager.FriendFBData ffd = new FBManager.FriendFBData
			{
				id = FB.UserId,
				name = Character.ins.playName,
				lv = Character.ins.lv
			};
			_fbList.Add( ffd );
		}
		
        // requestFriendData works as a session flag. After the first server request, later calls
        // rank from Character.ins.friendList directly. When _fbList was already filled, ids stays
        // the empty array.
        if(Character.ins.requestFriendData)
			UpdateFriendInfo();
        else
        {
            NetworkLib.instance.SendFriendInfo(ids);
			Character.ins.requestFriendData = true;
        }
    }

    /// <summary>
    /// Ignores the server reply if the screen was closed in the meantime.
    /// </summary>
    public void FriendInfoCallBack()
    {
        if (!isActiveAndEnabled)
            return;

        UpdateFriendInfo();
    }
    
    /// <summary>
    /// The index advances only when an entry is kept, because RemoveAt shifts the next entry into
    /// slot i. Friends missing from Character.ins.friendList are dropped, and the player's own
    /// entry is kept with the current level.
    /// </summary>
    void UpdateFriendInfo()
    {
        for(int i = 0; i < _fbList.Count; )
        {
			if(_fbList[i].id == FB.UserId){
				_fbList[i].lv = Character.ins.lv;
				++i;
				continue;
			}
			
            string id = _fbList[i].id;
			
			if(Character.ins.friendList.ContainsKey(id)){
				_fbList[i].lv = Character.ins.friendList[_fbList[i].id].lv;
				++i;
			}
			else{
				_fbList.RemoveAt(i);
			}
        }
        // The negated comparison sorts by level in descending order.
        _fbList.Sort((x, y) => { return -x.lv.CompareTo(y.lv) ; });
        
        // The wrap content always gets at least 5 logical rows. For example, 12 friends give
        // maxIndex 11, and 3 friends give 4.
        _wrapFriend.maxIndex = Mathf.Max(4, _fbList.Count - 1);

        List<Transform> childList = _dataGridFriend.GetChildList();
        Transform childTs = null;
        for(int i = 0; i < childList.Count; i++)
        {
            childTs = childList[i];
			FriendSlot slot = childTs.GetComponent<FriendSlot>();
			if(i < _fbList.Count && slot != null){
				
				slot.SetData(_fbList[i].id);
			
                UpdateFriends(childTs, i);
            }
            else
                NGUITools.SetActiveSelf(childTs.gameObject, false);
        }
        NGUITools.SetActiveSelf(_scrollViewFriend.gameObject, true);
        _dataGridFriend.Reposition();
        _scrollViewFriend.ResetPosition();
    }

    /// <summary>
    /// The row's GameObject name doubles as a cache key. The label and picture are reloaded only
    /// when the row now shows a different Facebook id.
    /// </summary>
    void UpdateFriends(Transform t, int i)
    {
        if(i >= _fbList.Count)
            return;
		
		string fb_id = _fbList[i].id;

        if(t.gameObject.name != fb_id)
        {
            t.gameObject.name = fb_id;
			t.FindChild("lbName").GetComponent<UILabel>().text = StringManager.instance.NameChange(_fbList[i].name);
            StartCoroutine(DownPic(t, fb_id));
        }
    }
    
    /// <summary>
    /// Called by the wrap content when it recycles a row. Indexes outside _fbList are ignored.
    /// Alpha is reset to 0 so the picture stays hidden until DownPic plays the row's tween.
    /// </summary>
    void ItemChangeFriend(GameObject go, int wrapIndex, int realIndex)
    {
        if(realIndex < 0 || realIndex >= _fbList.Count)
            return;

        UITexture texture = null;
        if(go.activeInHierarchy)
        {
            FriendSlot fs = go.GetComponent<FriendSlot>();
            
            texture = go.transform.FindChild("t").GetComponent<UITexture>();
            texture.alpha = 0f;
			
            fs.SetData(_fbList[realIndex].id);
            UpdateFriends(go.transform, realIndex);
        }
    }

    /// <summary>
    /// A null placeholder is stored before the download starts. A second request for the same id
    /// while the download is running therefore reads null instead of starting another download.
    /// </summary>
    IEnumerator DownPic(Transform parent, string fbID)
	{
        Texture2D newTexture = null;
        if(!picDic.ContainsKey(fbID))
        {
            picDic.Add(fbID, null);
            IEnumerator itor = null;
            // itor is assigned before the nested coroutine runs. Its Current value after
            // completion is read as the downloaded texture.
            yield return StartCoroutine(itor = FBManager.instance.DownFBPic(fbID, 128, 128));
            if(itor == null)
                yield break;

            newTexture = itor.Current as Texture2D;
            picDic[fbID] = newTexture;
        }
        else
            newTexture = picDic[fbID];

        FriendSlot slot = parent.GetComponent<FriendSlot>();
        Transform child = parent.FindChild("t");
        
        // Rows are recycled while downloads are in progress, so the picture is applied only if the
        // slot still shows this id.
        if(null != child && slot.fbID == fbID)
        {
            UITexture t = child.GetComponent<UITexture>();
            t.mainTexture = newTexture;

            child.GetComponent<UIPlayTween>().Play(true);
        } 
    }
    
    void appRequestCallback(FBResult result)
    {
        LoadingManager.instance.SetLoading(false);
    }
    
    
    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        _btnName = UIButton.current.name;
    }

    /// <summary>
    /// Runs after the button's tween, using the name saved in OnBtnClick. The name is then cleared
    /// so a stray tween end does nothing.
    /// </summary>
    public void OnTweenEnd()
    {
        switch(_btnName)
        {
            case "btnInvites":
                OpenInvite();
                break;
            case "btnGift":
                OpenGift();
                break;
			case "btnFriend":
				NGUITools.SetActiveSelf(_goFriend, true);
				NGUITools.SetActiveSelf(_goGift, false);
				NGUITools.SetActiveSelf(_goInvite, false);
                break;
            case "btnClear":
                NetworkLib.instance.SendCleanInvite(Character.ins.uid, Character.ins.inviteTotal);
                break;
            case "btnSendInvite":
                SendInvite();
                break;

        }
        _btnName = string.Empty;
    }
    #endregion


    #region GiftUI
    [SerializeField]
    UIGrid _dataGridGift;
    UIMyWrapContent _wrapGift;

    /// <summary>
    /// Rows of the invite reward table, as returned by DBFManager.invietLib.GetList and cast to
    /// InvietLib per slot.
    /// </summary>
    object[] _dataGift = new object[0];

    /// <summary>
    /// 1-based id of the gift being claimed. RewardSuccess uses GiftId - 1 as the index into the
    /// reward flag arrays.
    /// </summary>
    public int GiftId;

    void GiftAwake()
    {
        _wrapGift = _dataGridGift.GetComponent<UIMyWrapContent>();
        _wrapGift.onInitializeItem += ItemChangeGift;
    }

    void GiftOnDestroy()
    {
        _wrapGift.onInitializeItem -= ItemChangeGift;
    }

    /// <summary>
    /// Uses cached gift data when present. Otherwise it asks the server for invite info.
    /// </summary>
    void OpenGift()
    {
        if (Character.ins.haveGiftData)
            InviteInfoCallback();
        else
            NetworkLib.instance.SendInviteInfo(Character.ins.uid);
    }
    
    /// <summary>
    /// Public, so it can be called from outside as well as from OpenGift. It rebuilds the gift grid
    /// and switches to the gift panel.
    /// </summary>
    public void InviteInfoCallback()
    {
        UpdateGiftUI();
		NGUITools.SetActiveSelf(_goFriend.gameObject, false);
        NGUITools.SetActiveSelf(_goInvite.gameObject, false);
        NGUITools.SetActiveSelf(_goGift, true);
    }
    
    void UpdateGiftUI()
    {
        _dataGift = DBFManager.invietLib.GetList();
        // The minimum of 6 logical rows (maxIndex 5) applies even with fewer gifts.
        _wrapGift.maxIndex = Mathf.Max(5, _dataGift.Length - 1);

        List<Transform> childList = _dataGridGift.GetChildList();
        Transform childTs = null;
        GiftSlot giftSlot = null;
        for(int i = 0; i < childList.Count; i++)
        {
            childTs = childList[i];
            if(i < _dataGift.Length)
            {
                giftSlot = childTs.GetComponent<GiftSlot>();
                giftSlot.SetData(_dataGift[i] as Model.DBF.InvietLib);
                // The slot is renamed to the gift's GUID.
                giftSlot.name = (_dataGift[i] as Model.DBF.InvietLib).GUID.ToString();
            }
            else
                NGUITools.SetActiveSelf(childTs.gameObject, false);
        }

        // Shows the player's invite total and, when config row 1 exists, "/" followed by the
        // maximum invite count.
        _goGift.transform.FindChild("lbGiftInfo/lbGiftInfo 1").GetComponent<UILabel>().text = Character.ins.inviteTotal.ToString();
        ConfigLib cfgLib = DBFManager.configLib.Data(1) as ConfigLib;
        if(cfgLib != null)
            _goGift.transform.FindChild("lbGiftInfo/lbGiftInfo 2").GetComponent<UILabel>().text = "/" + cfgLib.MaxInviteCount;
    }

    /// <summary>
    /// This handler checks only that the list is non-empty. realIndex is expected to stay below
    /// _dataGift.Length.
    /// </summary>
    void ItemChangeGift(GameObject go, int wrapIndex, int realIndex)
    {
        if(_dataGift.Length <= 0)
            return;
        
        if(go.activeInHierarchy)
        {
            GiftSlot slot = go.GetComponent<GiftSlot>();
            slot.SetData(_dataGift[realIndex] as Model.DBF.InvietLib);
            slot.name = (_dataGift[realIndex] as Model.DBF.InvietLib).GUID.ToString();
        }
    }

    /// <summary>
    /// The first claim of a gift gives its FirstReward item and value, and every later claim gives
    /// the regular ItemID and Value. Both flags are set afterwards, so the next claim of the same
    /// gift takes the regular branch.
    /// </summary>
    public void RewardSuccess()
    {
        InvietLib gift = DBFManager.invietLib.Data(GiftId) as InvietLib;

        int rewardID = (Character.ins.firstReward[GiftId - 1] == false ? gift.FirstReward.ItemID : gift.ItemID);
        int rewardValue = (Character.ins.firstReward[GiftId - 1] == false ? gift.FirstReward.Value : gift.Value);
        Character.GiveItem(rewardID, rewardValue);


        Character.ins.inviteReward[GiftId - 1] = true;
        Character.ins.firstReward[GiftId - 1] = true;
        
        UpdateGiftUI();
    }
    #endregion

    #region InviteUI
    [SerializeField]
    UIGrid _dataGridInvite;
    UIMyWrapContent _wrapInvite;

    [SerializeField]
    UIScrollView _scrollViewInvite;
	
    [SerializeField]
    UIInput _input;
    
    /// <summary>
    /// Invitable friends left after removing names already invited. _dataInvite is this list or a
    /// search-filtered subset of it.
    /// </summary>
    List<FBManager.InviteData> _completeDataInvite = new List<FBManager.InviteData>();
    List<FBManager.InviteData> _dataInvite = new List<FBManager.InviteData>();
    /// <summary>
    /// Ids and names of the selected friends, kept in the same order so index k in both lists is
    /// the same person. SendInvite and InviteCallback rely on this.
    /// </summary>
    [HideInInspector]
    public List<string> inviteIDList = new List<string>();
    [HideInInspector]
    public List<string> nameList = new List<string>();

    void InviteAwake()
    {
        _wrapInvite = _dataGridInvite.GetComponent<UIMyWrapContent>();
        _wrapInvite.onInitializeItem += ItemChangeInvite;
    }

    void InviteOnDestroy()
    {
        _wrapInvite.onInitializeItem -= ItemChangeInvite;
    }

    /// <summary>
    /// The loading indicator is switched off at the end of UpdateInviteUI. The cached list is
    /// reused when present, and otherwise FBManager is asked and answers through onGetInviteList.
    /// </summary>
    void OpenInvite()
    {
        LoadingManager.instance.SetLoading(true);
        inviteIDList.Clear();
        nameList.Clear();
        NGUITools.SetActiveSelf(_scrollViewInvite.gameObject, false);
        NGUITools.SetActiveSelf(_goFriend, false);
        NGUITools.SetActiveSelf(_goGift, false);
        NGUITools.SetActiveSelf(_goInvite, true);

        if(_completeDataInvite.Count > 0)
            UpdateInviteUI();
        else
            FBManager.instance.CallGetInviteList();
    }

    /// <summary>
    /// Any active search filter is reset here: after filtering, the full list is shown.
    /// </summary>
    void OnGetInviteList()
    {
        FilterAndSetDate();
		_dataInvite = _completeDataInvite;
        
        UpdateInviteUI();
    }

    /// <summary>
    /// Each grid row holds two friends, in child slots "1" and "2". For example, 5 friends give 3
    /// rows, and row 2 shows data index 4 in slot "1" while slot "2" is hidden.
    /// </summary>
    void UpdateInviteUI(bool tweenAlpha = true)
    {
        int inviteListRow = Mathf.CeilToInt((float)_dataInvite.Count / 2f);

        _wrapInvite.maxIndex = Mathf.Max(5, inviteListRow - 1);

        List<Transform> childList = _dataGridInvite.GetChildList();
        InviteSlot slot = null;
        for(int i = 0; i < childList.Count; i++)
        {
			Transform child = childList[i];
			if(i < inviteListRow)
			{
				child.name = i.ToString();
				int dataIdx = (i * 2);
				
				slot = child.FindChild("1").GetComponent<InviteSlot>();
				slot.SetData( _dataInvite[ dataIdx ] );
                UITexture slotTexture = slot.transform.FindChild("t").GetComponent<UITexture>();
                // tweenAlpha is false when a search rebuilds the list. Pictures then appear at
                // once instead of fading in from alpha 0.
                if(tweenAlpha)
                    slotTexture.alpha = 0f;

                StartCoroutine(DownInvitePic(slot.transform, dataIdx, tweenAlpha));
				
                dataIdx = (i * 2) + 1;
				slot = child.FindChild("2").GetComponent<InviteSlot>();
			    if(dataIdx < _dataInvite.Count){
					slot.SetData( _dataInvite[ dataIdx ] );
                    slotTexture = slot.transform.FindChild("t").GetComponent<UITexture>();
                    if(tweenAlpha)
                        slotTexture.alpha = 0f;
	
					NGUITools.SetActiveSelf(slot.gameObject, true);

					StartCoroutine(DownInvitePic(slot.transform, dataIdx, tweenAlpha));
				}
                else
                    NGUITools.SetActiveSelf(slot.gameObject, false);
				
				NGUITools.SetActiveSelf(child.gameObject, true);
			}
			else
			{
				NGUITools.SetActiveSelf(child.gameObject, false);
			}
        }

        LoadingManager.instance.SetLoading(false);

        NGUITools.SetActiveSelf(_scrollViewInvite.gameObject, true);
        _dataGridInvite.Reposition();
        _scrollViewInvite.ResetPosition();
    }

    /// <summary>
    /// Same two-per-row mapping as UpdateInviteUI, applied to one recycled row. This path always
    /// fades pictures in.
    /// </summary>
    void ItemChangeInvite(GameObject go, int wrapIndex, int realIndex)
    {
        int inviteListRow = Mathf.CeilToInt((float)_dataInvite.Count / 2f);
        
        if (realIndex < 0 || realIndex >= inviteListRow) return;

        if(go.activeInHierarchy)
        {
			go.name = realIndex.ToString();
            
			Transform goParent = go.transform;
			InviteSlot slot;
            UITexture slotTexture;
            int dataIdx = (realIndex * 2);
            
			slot = goParent.FindChild("1").GetComponent<InviteSlot>();
            slot.SetData( _dataInvite[ dataIdx ] );
            slotTexture = slot.transform.FindChild("t").GetComponent<UITexture>();
            slotTexture.alpha = 0f;

            StartCoroutine(DownInvitePic(slot.transform, dataIdx));
			
            dataIdx = (realIndex * 2) + 1;
			slot = goParent.FindChild("2").GetComponent<InviteSlot>();
		    if(dataIdx < _dataInvite.Count){
				slot.SetData( _dataInvite[ dataIdx ] );
                slotTexture = slot.transform.FindChild("t").GetComponent<UITexture>();
                slotTexture.alpha = 0f;

				NGUITools.SetActiveSelf(slot.gameObject, true);

				StartCoroutine(DownInvitePic(slot.transform, dataIdx));
			}
            else
                NGUITools.SetActiveSelf(slot.gameObject, false);
        }
    }

    /// <summary>
    /// The downloaded texture is cached on the InviteData entry, so it is downloaded once per
    /// entry. On an error the message is logged and the slot keeps its current texture.
    /// </summary>
    IEnumerator DownInvitePic(Transform parent, int idx, bool tweenAlpha = true)
	{
        if(idx < _dataInvite.Count)
        {
            if (_dataInvite[idx].texture == null)
            {
                WWW www = new WWW(_dataInvite[idx].pictureUrl);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log (www.error);
                    yield break;
                }
                _dataInvite[idx].texture = www.texture;
            }

            Transform child = parent.FindChild("t");
            UITexture t = child.GetComponent<UITexture>();
            t.mainTexture = _dataInvite[idx].texture;
            // The fade starts 0.3 seconds after the texture is assigned.
            yield return new WaitForSeconds(0.3f);
            if(tweenAlpha)
                TweenAlpha.Begin(child.gameObject, 0.5f, 1f);
        }
    }
    
    /// <summary>
    /// Sends requests in chunks of 50 ids. For example, 120 ids give three calls: 0–49 and 50–99
    /// through the else branch, then 100–119 (120 % 50 = 20) when i equals 120 / 50 = 2. With
    /// exactly 100 ids, i never reaches 2 and both calls take 50.
    /// </summary>
    public void SendInvite()
    {
        if(inviteIDList.Count == 0)
            return;

        for(int i = 0; i * 50 < inviteIDList.Count; ++i)
        {
            if(i == inviteIDList.Count / 50)
            {
                string data = Character.ins.uid;

                FB.AppRequest( 
                StrUtil.instance.Get (200001),
                 inviteIDList.GetRange(i * 50, inviteIDList.Count % 50).ToArray(), null, null, null, data,"", InviteCallback);    
            }
            else
            {
                string data = Character.ins.uid;

                FB.AppRequest( 
                StrUtil.instance.Get (200001),
                 inviteIDList.GetRange(i * 50, 50).ToArray(), null, null, null, data,"", InviteCallback);    
            }

        }
        
    }

    /// <summary>
    /// A reply without a "request" key counts as cancelled. Each callback removes the first 50
    /// selected entries, or all of them if 50 or fewer remain. Only sent batches save their names
    /// as invited and refilter the list.
    /// </summary>
    void InviteCallback(FBResult result)
    {
        Debug.Log(result.Text);

        JsonData jd = JsonMapper.ToObject(result.Text);
        bool inviteCancel = !jd.Keys.Contains("request");

        Debug.Log(inviteCancel);
        Debug.Log(nameList.Count);

        if(inviteIDList.Count > 50)
        {
            if(!inviteCancel)
            {
                PlayerPrefManager.instance.AddInviteFriendName(nameList.GetRange(0, 50).ToArray());
                FilterAndSetDate();
            }
            inviteIDList.RemoveRange(0, 50);
            nameList.RemoveRange(0, 50);
        }
        else
        {
            if(!inviteCancel)
            {
                PlayerPrefManager.instance.AddInviteFriendName(nameList.ToArray());
                FilterAndSetDate();
            }
            inviteIDList.Clear();
            nameList.Clear();
        }
        UpdateInviteUI();
    }

    /// <summary>
    /// Select-all appends every entry of _dataInvite, the possibly filtered list, without checking
    /// what is already selected. Clearing removes the whole selection. Every slot is then notified
    /// through OnAllChange.
    /// </summary>
    public void OnToggleValueChange()
    {
        UIToggle toggle = UIToggle.current;  //Toggle物件

        if (toggle.value)
        {
            for (int i = 0; i < _dataInvite.Count; i++)
            {
                inviteIDList.Add(_dataInvite[i].ID);
                nameList.Add(_dataInvite[i].name);
            }
        }
        else
        {
            inviteIDList.Clear();
            nameList.Clear();
        }

        List<Transform> childList = _dataGridInvite.GetChildList();
		
		Transform childTS;
		InviteSlot slot = null;
		
        for(int i = 0; i < childList.Count; i++)
        {
			childTS = childList[i];
			slot = childTS.FindChild("1").GetComponent<InviteSlot>();
			slot.OnAllChange();
			slot = childTS.FindChild("2").GetComponent<InviteSlot>();
			slot.OnAllChange();
        }
    }
	
	public void OnInputChange()
	{
		if(null == UIInput.current)
			return;
		
		// Stops all running coroutines on this component, including picture downloads for rows
		// that are about to be reassigned.
		StopAllCoroutines();
		
		if(!string.IsNullOrEmpty(_input.value))
			_dataInvite = _completeDataInvite.FindAll(x=> (x.name.IndexOf(_input.value, StringComparison.OrdinalIgnoreCase) != -1));
		else
			_dataInvite = _completeDataInvite;
		
		UpdateInviteUI(false);
	}

    /// <summary>
    /// _completeDataInvite is assigned FBManager's inviteList reference, so the RemoveAt calls
    /// below also remove entries from that list. For each stored name, only the first entry with
    /// that name is removed.
    /// </summary>
    void FilterAndSetDate()
    {
        _completeDataInvite = FBManager.instance.inviteList;
        var jd = PlayerPrefManager.instance.GetInviteFriendName();
        for(int i = 0; i < jd.Count; ++i)
        {
            Debug.Log(jd[i]["name"].ToString());
            int index = _completeDataInvite.FindIndex(x => x.name == jd[i]["name"].ToString());
            Debug.Log(index);
            if(index != -1)
                _completeDataInvite.RemoveAt(index);
        }
        // The current search text is applied again so the filtered view stays consistent after
        // entries are removed.
        if(!string.IsNullOrEmpty(_input.value))
            _dataInvite = _completeDataInvite.FindAll(x => (x.name.IndexOf(_input.value, StringComparison.OrdinalIgnoreCase) != -1));
        else
            _dataInvite = _completeDataInvite;
    }

    #endregion


}
