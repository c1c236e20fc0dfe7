/*
 * Shows the player's FB friends as a scrolling list sorted by level, for choosing a team-play
 * friend. When the open tween ends, a logged-in player starts a friend-list fetch, and FBManager
 * answers through onGetFriendList. The first answer copies up to 200 friends into _fbList and asks
 * the server once for their game data, and later answers reuse what is held. The server reply
 * arrives as Character.OnGetFriendData; the list is then pruned, sorted and written into the grid
 * slots. The wrap content refills recycled slots while scrolling, and each slot's GameObject name
 * records which FB id it shows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

namespace TeamPlay
{
    public class FriendSelect : MonoBehaviour
    {
        public class FriendFBData
        {
            public string name = string.Empty;
            public string id = string.Empty;
        }

        [SerializeField] private UIPlayAnimation _openPA = null;
        [SerializeField] private UIPlayAnimation _closePA = null;
        [SerializeField] private UIGrid _dataGridFriend = null;
        /// <summary>
        /// Fetched from the grid in Awake rather than serialized, so the grid object must carry a
        /// UIMyWrapContent.
        /// </summary>
        private UIMyWrapContent _wrapFriend = null;
        [SerializeField] private UIScrollView _scrollViewFriend = null;

        /// <summary>
        /// Caps how many friends are copied and requested at once; with 350 friends only the first
        /// 200 are kept.
        /// </summary>
        private const int maxCommCount = 200;

        /// <summary>
        /// Working list indexed by slot position and wrap realIndex; filled only while empty, then
        /// pruned and reordered in place by UpdateFriendInfo.
        /// </summary>
        private List<FBManager.FriendFBData> _fbList = new List<FBManager.FriendFBData>();
		
        /// <summary>
        /// The wrap callback is bound for the component's whole lifetime, not only while enabled,
        /// and OnDestroy removes the same handler.
        /// </summary>
        void Awake()
		{
			_wrapFriend = _dataGridFriend.GetComponent<UIMyWrapContent > ();
            _wrapFriend.onInitializeItem += ItemChangeFriend;
		}

        void OnDestroy()
        {
			_wrapFriend.onInitializeItem -= ItemChangeFriend;
        }

        public void OnOpenTweenEnd()
        {
			if (FB.IsLoggedIn)
            {
				FBManager.instance.CallGetFBList();
            }
        }
		
        /// <summary>
        /// Hooks exist only while the panel is enabled; FBManager may be absent, so that
        /// subscription is guarded.
        /// </summary>
        void OnEnable()
        {
			Character.ins.OnGetFriendData += FriendInfoCallBack;
			if(null != FBManager.instance)
			{
				FBManager.instance.onGetFriendList += OnGetFriendList;
			}
        }

        void OnDisable()
        {
            Character.ins.OnGetFriendData -= FriendInfoCallBack;
			if(null != FBManager.instance)
			{
				FBManager.instance.onGetFriendList -= OnGetFriendList;
			}
        }

        public void Open()
        {
            _openPA.Play(true, false);
			// The scroll view stays hidden until UpdateFriendInfo has filled the slots.
			NGUITools.SetActiveSelf(_scrollViewFriend.gameObject, false);
        }

        public void Close()
        {
            _closePA.Play(true, false);
			// Renaming slots to their index clears the cached FB id, so the next fill sees a name
			// mismatch and reloads each label and picture.
			var list = _dataGridFriend.GetChildList();
			for(var i=0;i<list.Count;i++)
			{
				list[i].name = i.ToString();
			}
        }

        private void OnGetFriendList()
        {
            GetFriendInfo();
        }

        private void GetFriendInfo()
        {
            // Ids are gathered only while filling an empty _fbList, e.g. 45 friends give count 45
            // and a 45-element array.
            string[] fbids = { };

            if (_fbList.Count == 0)
            {
                int count = Mathf.Min(maxCommCount, FBManager.instance.friendList.Count);
                var range = FBManager.instance.friendList.GetRange(0, count);
                _fbList.AddRange(range);

                fbids = new string[range.Count];
                for (int j = 0; j < range.Count; j++)
                {
                    fbids[j] = range[j].id;
                }
            }
            
            // Once the request flag is set, later calls redraw straight from the friend data
            // already held instead of asking the server again.
            if (Character.ins.requestFriendData)
            {
                UpdateFriendInfo();
            }
            else
            {
                BelsaLix.NetworkLib.instance.SendFriendInfo(fbids);
                // Set right after sending; the server's reply comes back through
                // FriendInfoCallBack.
                Character.ins.requestFriendData = true;
			}
        }

        public void FriendInfoCallBack()
        {
            // Replies that arrive while the panel is hidden are ignored.
            if (false == isActiveAndEnabled)
            {
                return;
            }
			
            UpdateFriendInfo();
        }

        private void UpdateFriendInfo()
        {
            //FB上沒有的好友清除
            int fbListCount = _fbList.Count;
            // The index only advances when an entry is kept and the count shrinks on removal,
            // because entries are removed while iterating; the player's own entry is always kept
            // and gets the player's level.
            int i = 0;
            while (i < fbListCount)
            {
                //如果是自己
                if (_fbList[i].id == FB.UserId)
                {
                    _fbList[i].lv = Character.ins.lv;
                    i++;
                    continue;
                }

                string fbId = _fbList[i].id;
                if (Character.ins.friendList.ContainsKey(fbId))
                {
                    _fbList[i].lv = Character.ins.friendList[fbId].lv;
                    i++;
                }
                else
                {
                    _fbList.RemoveAt(i);
                    fbListCount--;
                }
            }

			// Negated CompareTo sorts by level descending, e.g. 3, 12, 7 becomes 12, 7, 3.
			_fbList.Sort( (x, y) => -(x.lv.CompareTo(y.lv)) );
			
			// maxIndex never drops below 4; with 2 friends it is still 4, and ItemChangeFriend's
			// range check skips the indices past the list.
			_wrapFriend.maxIndex = Mathf.Max(4,_fbList.Count-1);
			
			var list = _dataGridFriend.GetChildList();
			
			Transform t = null;
			for(var j=0;j<list.Count;j++)
			{
				t = list[j];
				var slot = t.GetComponent<FriendSelectSlot>();
				// Slots past the end of _fbList, or lacking a FriendSelectSlot, are hidden.
				if(j < _fbList.Count && null != slot)
				{
					slot.SetData(_fbList[j].id, _fbList[j].name);
					UpdateFriends(t,j);
				}else{
					NGUITools.SetActiveSelf(t.gameObject, false);
				}
			}
            
			NGUITools.SetActiveSelf(_scrollViewFriend.gameObject, true);
            // Layout and scroll offset are rebuilt after the view is shown, so they match the new
            // set of active slots.
            _dataGridFriend.Reposition();
            _scrollViewFriend.ResetPosition();
        }

        private void UpdateFriends(Transform t, int i)
        {
			if(i >= _fbList.Count)
			{return;}
			
			var fbID = _fbList[i].id;
			// The label is rewritten and the picture re-downloaded only when the slot switches to
			// a different friend.
			if(t.gameObject.name != fbID)
			{
				t.gameObject.name = fbID;
				t.FindChild("lbName").GetComponent<UILabel>().text = StringManager.instance.NameChange(_fbList[i].name);
				
				StartCoroutine(DownPic(t, fbID));
			}
        }
		
		private void ItemChangeFriend(GameObject go, int wrapIndex, int realIndex)
		{
			// realIndex is the list position the recycled slot now represents; out-of-range
			// positions and inactive slots are left alone.
			if(realIndex < 0 || realIndex >= _fbList.Count)
			{return;}
			
			UITexture uit = null;
			
			if ( go.activeInHierarchy )
			{
				var slot = go.GetComponent < FriendSelectSlot > ( );
				uit = go.transform.FindChild("lbName/t").GetComponent<UITexture>();
				// Hides the previous picture at once when the slot changes friend, until DownPic
				// fades in the new one.
				if(go.name != _fbList[realIndex].id) uit.alpha = 0;
				
				slot.SetData(_fbList[realIndex].id, _fbList[realIndex].name);
				UpdateFriends(go.transform,realIndex);
			}
		}

        /// <summary>
        /// Blanks the picture, waits for the download, then reads the texture from the iterator's
        /// last yielded value. The slot's fbID is checked again afterwards because scrolling may
        /// have reassigned the slot meanwhile; only a match sets the texture and plays the fade
        /// tween.
        /// </summary>
        private IEnumerator DownPic(Transform parent, string fbID)
        {
            var slot = parent.GetComponent<FriendSelectSlot>();
			
			Transform child = parent.FindChild("lbName/t");
			Texture2D newTexture = null;
			UITexture t = null;
			
            if(null != child)
            {
                t = child.GetComponent<UITexture>();
                t.alpha = 0;
                t.mainTexture = null;
            }
            
			System.Collections.IEnumerator itor = null;
			yield return StartCoroutine(itor = FBManager.instance.DownFBPic(fbID, 128, 128));
			
			if(null == itor)
			{yield break;}
			
			newTexture = itor.Current as Texture2D;
			
            if (null != child && slot.fbID == fbID)
            {
                t.mainTexture = newTexture;
                child.GetComponent < UIPlayTween > ( ).Play ( true );
            }
        }
		

        private void appRequestCallback(FBResult result)
        {
            LoadingManager.instance.SetLoading(false);
        }

        public void OnBtnClick()
        {
            // Dispatches on the clicked button's name; Back is ignored while the expedition
            // controller is tweening.
            switch (UIButton.current.name)
            {
                case "btnBack":
					if ( UIExpeditionController.instance.tweening )
                    {
                        return;
                    }
                    SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK, true);
                    UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
                    break;
            }
        }
    }
}
