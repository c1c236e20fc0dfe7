/*
 * Runs the team-play menu screen. Open disconnects any team room, resets the expedition type and
 * sets the push toggle from stored preferences. While the menu is enabled, FB friend-list results
 * are forwarded to UIExpeditionController. Each frame, once the tutorial is stopped, the activity
 * marker shows only while an activity is current.
 */
using UnityEngine;
using LitJson;

namespace TeamPlay
{
    public class Menu : MonoBehaviour
    {
        [SerializeField]private UIPlayAnimation _openPA = null;
        [SerializeField]private UIPlayAnimation _closePA = null;
        [SerializeField]private UIToggle _togPush = null;
        [SerializeField]private GameObject _activity = null;

        void OnEnable()
        {
            // Selection mode is reset each time the menu is enabled.
            UIExpeditionController.instance.selectMode = UIExpeditionController.SelectMode.None;
			
			if(null != FBManager.instance)
			{
				FBManager.instance.onGetFriendList += UIExpeditionController.instance.OnGetFriendList;
			}
        }

        void OnDisable()
		{
			if(null != FBManager.instance)
			{
				FBManager.instance.onGetFriendList -= UIExpeditionController.instance.OnGetFriendList;
			}
        }

        public void Open()
        {
			BelsaLix.Socket.Team.TeamRoomManager.instance.Disconnect();
		
            _openPA.Play(true, false);
            Character.ins.expeditionInfo.type = Character.ExpeditionType.None;

            JsonData pushInfo = PlayerPrefManager.instance.GetPushInfo();
            // The stored flag is compared as the text "True", so only that exact value turns the
            // toggle on.
            _togPush.value = pushInfo["activity"].ToString() == "True";
        }

        public void Close()
        {
            _closePA.Play(true, false);
        }

        void Update()
        {
            UpdateActivity();
        }
        void UpdateActivity()
        {
            if (!TutorialManager.instance.tutorialStop)
            {
                return;
            }
            var activity = ActivityTimeManager.instance.GetNowActivity();
            // SetActiveSelf is called only when the wanted state differs, not every frame.
            if (_activity.activeSelf != (activity.Count > 0))
            {
                NGUITools.SetActiveSelf(_activity, activity.Count > 0);
            }
        }

        public void OnToggleValueChange()
        {
            JsonData pushInfo = PlayerPrefManager.instance.GetPushInfo();
            // Assigning the toggle in Open may fire this callback; the comparison makes it a no-op
            // when the stored value already matches, so only a real change is saved and
            // re-registered.
            if ((pushInfo["activity"].ToString() == "True") != UIToggle.current.value)
            {
                UnityEngine.Debug.Log(pushInfo["activity"].ToString());
                PlayerPrefManager.instance.SetPushInfo(UIToggle.current.value);
                GameMain_Main.instance.ParseInstall();
            }
        }
    }
}
