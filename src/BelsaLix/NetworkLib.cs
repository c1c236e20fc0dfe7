/*
 * Handles the client's request and reply exchanges with the server, grouped into one region per
 * feature. In each region, Send methods build a LitJson object (or a dictionary) of named fields
 * and pass it to NetworkManager.Send under a PackageEnum code. Init registers a private Recv
 * handler for that same code. A handler receives the reply as an object, casts it to JsonData, and
 * acts mostly when its "res" field is the string "1". It then copies values into the shared
 * Character.ins, NLServerTime.ins or PlayerPrefManager state and calls into UI controllers. Some
 * handlers chain further requests: account creation or lookup leads to SendLogin, and a successful
 * login sends the last-leaderboard and stranger requests.
 */
using Model.DBF;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelsaLix
{
    public class NetworkLib
    {
        /// <summary>
        /// Raised only while the instance getter runs, so the public constructor can tell a call
        /// made by the getter from any other new NetworkLib(), which it rejects.
        /// </summary>
        private static bool _allowInstance;
        public static NetworkLib instance
        {
            get
            {
                // The flag is set before the null check and cleared after it, so it is true only
                // while the getter might construct the single object.
                _allowInstance = true;
                if (_instance == null)
                {
                    _instance = new NetworkLib();
                }
                _allowInstance = false;
                return NetworkLib._instance;
            }
        }
        public NetworkLib()
        {
            // Any construction outside the instance getter fails here with the "not allow
            // instance." exception.
            if (!_allowInstance)
            {
                throw (new Exception("not allow instance."));
            }
        }
        /// <summary>
        /// Holds the one instance once the getter has created it; read directly, it is still null
        /// until instance has been accessed at least once.
        /// </summary>
        public static NetworkLib _instance = null;

        /// <summary>
        /// Wires each reply type to its handler through NetworkManager, one feature region at a
        /// time. None of the Register methods sends a request, so Init has to run before any reply
        /// is expected.
        /// </summary>
        public void Init()
        {
            RegisterCharacter();
            RegisterItem();
            RegisterStage();
            RegisterBuff();
            RegisterShop();
            RegisterLeaderBoard();
            RegisterLottery();
            RegisterFriend();
            RegisterAnnouncement();
            RegisterAdvertisement();
            RegisterExpedition();
            RegisterSync();
            RegisterNpc();
        }

        #region Advertisement
        private void RegisterAdvertisement()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.adReward, RecvAdRewardRs);
        }
        public void SendAdReward(string uid)
        {
            // Each request is a LitJson object whose keys are the field names the server reads;
            // here only the user id is sent.
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.adReward, package);
        }
        private void RecvAdRewardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            // Only the "1" code is acted on; any other reply leaves the ad dialog untouched.
            if (package["res"].ToString() == "1")
            {
                // Reward fields are read under data.reward and converted through their text form,
                // so 5 or "5" both yield 5; non-numeric text throws FormatException.
                int itemID = Convert.ToInt32(package["data"]["reward"]["ItemID"].ToString());
                int value = Convert.ToInt32(package["data"]["reward"]["Value"].ToString());
                UIShowAdDialogController.instance.GetReward(itemID, value);
            }
        }
        #endregion

        #region Announcement
        private void RegisterAnnouncement()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.announcementReward, RecvAnnouncementRewardRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.announcementBoard, RecvAnnouncementBoardRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.loginReward, RecvLoginRewardRs);
        }

        /// <summary>
        /// Unlike most requests, the reward id is sent as its string form, so 12 goes out as "12".
        /// </summary>
        public void SendAnnouncementReward(string uid, int rewardId)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["reward"] = rewardId.ToString();

            NetworkManager.instance.Send(PackageEnum.announcementReward, package);
        }

        private void RecvAnnouncementRewardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            // On success only the news UI is told; no Character field changes in this handler.
            if (package["res"].ToString() == "1")
            {
                UINewsController.instance.GetReward();
            }
        }

        public void SendAnnouncementBoard(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.announcementBoard, package);
        }
        private void RecvAnnouncementBoardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            // The data object is parsed again from its JSON text, so the lookups below work on a
            // standalone JsonData rooted at data.
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());

                int dayCnt = Convert.ToInt32(package["loginDay"].ToString());
                // loginReward becomes true only for the exact string "1"; "0" or any other value
                // gives false.
                bool loginReward = package["loginReward"].ToString() == "1";
                List<int> rewardList = new List<int>();
                // Each annRewardLog entry adds its rewardID in order, so
                // [{rewardID:5},{rewardID:7}] yields [5,7]; an empty array yields an empty list.
                for (int cnt = 0; cnt < package["annRewardLog"].Count; cnt++)
                {
                    rewardList.Add(Convert.ToInt32(package["annRewardLog"][cnt]["rewardID"].ToString()));
                }
                
                // The three parsed values are stored on Character before the news UI receives the
                // same values, so code reading Character.ins sees them as well.
                Character.ins.loginDay = dayCnt;
                Character.ins.loginReward = loginReward;
                Character.ins.rewardIDList = rewardList;

                UINewsController.instance.SetAnnouncementData(dayCnt, loginReward, rewardList);
            }
        }

        public void SendLoginReward(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.loginReward, package);
        }

        private void RecvLoginRewardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // Only the UI is notified; this handler changes no Character field.
                UINewsController.instance.GetDailyReward();
            }
        }

        #endregion

        #region buff
        private void RegisterBuff()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.buffUpgrade, RecvBuffLvUpRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.buffUpgradeFinish, RecvBuffLvUpFinishRs);
        }

        /// <summary>
        /// buff_type is sent as a number, not as text.
        /// </summary>
        public void SendBuffLvUp(string uid, int buffType)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["buff_type"] = buffType;

            NetworkManager.instance.Send(PackageEnum.buffUpgrade, package);
        }
        private void RecvBuffLvUpRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            switch (package["res"].ToString())
            {
                case "1":
                    break;
            }
        }
        /// <summary>
        /// The pay choice goes out as pay_flag 1 for true and 0 for false.
        /// </summary>
        public void SendBuffLvUpFinish(string uid, bool pay)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["pay_flag"] = (pay ? 1 : 0);
            NetworkManager.instance.Send(PackageEnum.buffUpgradeFinish, package);
        }
        private void RecvBuffLvUpFinishRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            switch (package["res"].ToString())
            {
                case "1":
                    break;
            }
        }

        #endregion

        #region Character
        /// <summary>
        /// Registers the account, login and character-progress handlers; note that roleStoneFull
        /// replies are routed to RecvNpcLvUpRs.
        /// </summary>
        private void RegisterCharacter()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.createAccount, RecvCreateCharacterRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.searchAccount, RecvInheritCharacterRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.accountBinding, RecvBindingRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.login, RecvLoginRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.roleStoneFull, RecvNpcLvUpRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.lvup, RecvLvUpRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.dialogUPdate, RecvSentenceRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.changeSchool, RecvChangeSchoolRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.updateTeach, RecvUpdateTeachRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.setStoreRole, RecvSetStoreRoleRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.buyExtraStoreCell, RecvBuyExtraStoreCellRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.resetStageRecord, RecvResetStageRecordRs);
        }

        /// <summary>
        /// All four values are sent as strings; RecvInheritCharacterRs calls this with school "1"
        /// and invite "0" when no account is found.
        /// </summary>
        public void SendCreateCharacter(string connectID, string source, string schoolID, string invitedUid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["connectId"] = connectID;
            package["source"] = source;
            package["school_id"] = schoolID;
            package["inviteUid"] = invitedUid;

            NetworkManager.instance.Send(PackageEnum.createAccount, package);
        }
        private void RecvCreateCharacterRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;

            // On success, the new account's uid and pwd from data are used at once for SendLogin
            // and then saved locally.
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());
                string uid = package["uid"].ToString();
                string pwd = package["pwd"].ToString();

                NetworkLib.instance.SendLogin(uid, pwd);

                // The saved connect id is the FB user id only while FB reports a login; otherwise
                // the literal "0" is stored.
                string connectID = FB.IsLoggedIn ? FB.UserId : "0";
                PlayerPrefManager.instance.SetLoginInfo(uid, pwd, connectID);
            }
        }

        /// <summary>
        /// Looks up an existing account by external connect id; the reply decides whether to log in
        /// to that account or to create a new one.
        /// </summary>
        public void SendInheritCharacter(string connectID, int source)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["connectId"] = connectID;
            package["source"] = source;

            NetworkManager.instance.Send(PackageEnum.searchAccount, package);
        }
        private void RecvInheritCharacterRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;

            // A "1" reply means an account was found. It is handled the same way as a newly
            // created one: log in first, then store the credentials.
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());
                string uid = package["uid"].ToString();
                string pwd = package["pwd"].ToString();

                NetworkLib.instance.SendLogin(uid, pwd);

                string connectID = FB.IsLoggedIn ? FB.UserId : "0";
                PlayerPrefManager.instance.SetLoginInfo(uid, pwd, connectID);
            }
            else
            {
                // Any other res means no account was found: the FB connect UI closes and the flow
                // branches on pending invites.
                UIFBConnectController.instance.Close();
                // With at least one pending invite, the invite UI opens instead of an account
                // being created here, and the mouse lock is released so the player can use it.
                if (UIInviteController.instance.InviteList.Count > 0)
                {
                    MouseLocker.instance.SetMouseLock(false);
                    UIInviteController.instance.OpenTween();
                }
                else
                {
                    string connectID = FB.IsLoggedIn ? FB.UserId : "0";
                    // Without invites, a new account is requested directly. Source is "1" when an
                    // FB id is present and "0" otherwise, school is "1" and invite is "0"; for
                    // example, connect id "0" gives source "0".
                    NetworkLib.instance.SendCreateCharacter(connectID, connectID != "0" ? "1" : "0", "1", "0");
                    MouseLocker.instance.SetMouseLock(false);
                }
            }
        }
        public void SendBinding(string uid, int type, string connectID, int source)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["bindingType"] = type;
            package["connectId"] = connectID;
            package["source"] = source;

            NetworkManager.instance.Send(PackageEnum.accountBinding, package);
        }
        private void RecvBindingRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());

                // State "1" reports success to the settings UI. State "2" opens an OK/Cancel
                // dialog with text 706 and the "BindingLose" callback name aimed at the settings
                // controller. Other states, and any res other than "1", show nothing.
                if (package["state"].ToString() == "1")
                {
                    UISettingController.instance.BindingSuccess();
                }
                else if (package["state"].ToString() == "2")
                {
                    string content = StrUtil.instance.Get(706);
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, content, "BindingLose", UISettingController.instance);
                }
            }
        }

        public void SendLogin(string uid, string pwd)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["pwd"] = pwd;

            Debug.Log(uid);

            NetworkManager.instance.Send(PackageEnum.login, package);
        }
        private void RecvLoginRs(System.Object result)
        {
            // The mouse lock is released first, whatever the result, so a failed login does not
            // leave input blocked.
            MouseLocker.instance.SetMouseLock(false);

            LitJson.JsonData package = (LitJson.JsonData)result;

            switch (package["res"].ToString())
            {
                case "1":
                    // Character state is synced from data before the UI switches and before
                    // Character.ins.uid is read for the leaderboard request below.
                    Character.ins.SyncFromServer(package["data"]);
                    UISchoolController.instance.Close();
                    UIFBConnectController.instance.Close();
                    UIMainController.instance.Open();
                    // GameBase.login is set after the main UI opens and before the follow-up
                    // requests go out.
                    GameBase.login = true;
                    // Each successful login requests the last leaderboard and the stranger list;
                    // their replies arrive at RecvGetLastLeaderBoardRs and RecvStrangerInfoRs.
                    NetworkLib.instance.SendGetLastLeaderBoard(Character.ins.uid);
                    NetworkLib.instance.SendStrangerInfo();
                    GameMain_Main.instance.ParseInstall();
                    break;
            }
        }

        /// <summary>
        /// The npc id is sent as role_id under the roleStoneFull package type.
        /// </summary>
        public void SendNpcLvUp(string uid, int npcID)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["role_id"] = npcID;

            NetworkManager.instance.Send(PackageEnum.roleStoneFull, package);
        }
        private void RecvNpcLvUpRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            switch (package["res"].ToString())
            {
                case "1":
                    UnityEngine.Debug.Log("npcLvUp");
                    break;
            }
        }

        public void SendLvUp(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.lvup, package);
        }
        private void RecvLvUpRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            switch (package["res"].ToString())
            {
                case "1":
                    UnityEngine.Debug.Log("LvUp");
                    break;
            }
        }

        public void SendSentence(string uid, string[] sentences)
        {
            SentenceInfo info = new SentenceInfo();

            info.uid = uid;
            info.sentences = sentences;
            UnityEngine.Debug.Log(LitJson.JsonMapper.ToJson(info));
            // The helper object is serialized and parsed back, so the string array becomes a JSON
            // array under "sentences" next to "uid"; an empty array is sent as [].
            LitJson.JsonData package = LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(info));

            NetworkManager.instance.Send(PackageEnum.dialogUPdate, package);
        }
        private void RecvSentenceRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            switch (package["res"].ToString())
            {
                case "1":
                    UnityEngine.Debug.Log("dialogUPdate");
                    break;
            }
        }

        public void SendChangeSchool(string uid, string schoolID)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["school_id"] = schoolID;

            NetworkManager.instance.Send(PackageEnum.changeSchool, package);
        }
        private void RecvChangeSchoolRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            switch (package["res"].ToString())
            {
                case "1":
                    // The new school id is taken from the school UI's MySchoolID, not from the
                    // reply, so that value must still hold the chosen id when this reply arrives.
                    Character.ins.schoolID = Convert.ToInt32(UISchoolController.instance.MySchoolID);
                    break;
            }
            // The player info UI reopens for any result code, success or not.
            UIPlayerInfoController.instance.OpenTween();
        }

        public void SendUpdateTeach(string uid, int tutorialID)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["teach"] = tutorialID;

            NetworkManager.instance.Send(PackageEnum.updateTeach, package);
        }
        private void RecvUpdateTeachRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {

            }
        }

        public void SendSetStoreRole(string uid, int[] npcId)
        {
            storeRoleInfo info = new storeRoleInfo();

            info.uid = uid;
            info.storeRoles = npcId;

            // Same serialize-then-parse step as SendSentence, giving a package of the form
            // {"uid":...,"storeRoles":[...]}.
            LitJson.JsonData package = LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(info));
            UnityEngine.Debug.Log(package.ToJson());
            NetworkManager.instance.Send(PackageEnum.setStoreRole, package);
        }
        private void RecvSetStoreRoleRs(System.Object result)
        {
            // Loading is turned off before the result check, so it also clears on failure.
            LoadingManager.instance.SetLoading(false);
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
            }
        }
        public void SendBuyExtraStoreCell(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.buyExtraStoreCell, package);
        }
        private void RecvBuyExtraStoreCellRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                UINpcWorkingController.instance.BuyExtraStoreSuccess();
            }
        }
        public void SendResetStageRecord(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.resetStageRecord, package);
        }
        private void RecvResetStageRecordRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            // The win rate is reset only when the reply succeeded and the player info UI is
            // currently active and enabled; otherwise nothing on screen changes.
            if (package["res"].ToString() == "1"
                && UIPlayerInfoController.instance.isActiveAndEnabled)
            {
                UIPlayerInfoController.instance.ResetWinRate();
            }
        }
        /// <summary>
        /// Plain field container for JsonMapper; the defaults mean an unset instance serializes
        /// with an empty uid and an empty array rather than null.
        /// </summary>
        private class SentenceInfo
        {
            public string uid = "";
            public string[] sentences = new string[0];
        }
        /// <summary>
        /// Serialized by SendSetStoreRole; its field names become the JSON keys.
        /// </summary>
        private class storeRoleInfo
        {
            public string uid = "";
            public int[] storeRoles = new int[0];
        }
        #endregion

        #region Expedition
        /// <summary>
        /// The Anabasis package types are routed to the expedition handlers below.
        /// </summary>
        private void RegisterExpedition()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.buyAnabasisItem, RecvBuyAnabasisItemRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.openAnabasisBox, RecvOpenAnabasisBoxRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.enterAnabasis, RecvEnterExpeditionStageRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.passAnabasis, RecvPassExpeditionStageRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.keepAnabasis, RecvKeepExpeditionStageRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.resetAnabasis, RecvResetAnabasisRs);
        }
        /// <summary>
        /// syncVal is Math.Pow(2, 3), which is the double 8, and it is included with each purchase
        /// request.
        /// </summary>
        public void SendBuyAnabasisItem(string uid, int shopId)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["shop_id"] = shopId;
            package["syncVal"] = Math.Pow(2, 3);

            NetworkManager.instance.Send(PackageEnum.buyAnabasisItem, package);
        }
        private void RecvBuyAnabasisItemRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // role_stone under data.syncData is read as a raw object array and passed
                // unchanged to the shop UI.
                object[] npc_id = LitJson.JsonMapper.ToObject<object[]>(package["data"]["syncData"]["role_stone"].ToJson());
                UIExpeditionController.instance.shop.BuyItemSuccess(npc_id);
            }
        }
        public void SendOpenAnabasisBox(string uid, int stageId)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["stage_id"] = stageId;

            NetworkManager.instance.Send(PackageEnum.openAnabasisBox, package);
        }
        private void RecvOpenAnabasisBoxRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // The stage record is looked up in teamPlayStageLib by expeditionInfo.rewardID.
                // That id must still hold the box's stage id here, because it is cleared only at
                // the end of this handler.
                AnabasisStageLib DBData = DBFManager.teamPlayStageLib.Data(Character.ins.expeditionInfo.rewardID) as AnabasisStageLib;

                List<object> getItemList = new List<object>();
                // Box slots with ItemID 0 are skipped. Every other slot is given to the player and
                // appended to one flat list as an ItemID, Value pair, so slots
                // (101,5),(0,0),(102,1) give [101,5,102,1].
                for (int cnt = 0; cnt < DBData.Box.Length; cnt++)
                {
                    if (DBData.Box[cnt].ItemID != 0)
                    {
                        Character.GiveItem(DBData.Box[cnt].ItemID, DBData.Box[cnt].Value);
                        getItemList.Add(DBData.Box[cnt].ItemID);
                        getItemList.Add(DBData.Box[cnt].Value);
                    }
                }

                // rewardID holds a group in its ten-thousands and a gate number below that: 10003
                // gives gate index (3-1)*2 = 4 in group 1, and 20001 gives index 0 in group 2.
                int gateIdx = (Character.ins.expeditionInfo.rewardID % 10000 - 1) * 2;
                // Group 1 sets the personal treasure flag and group 2 the team one; any other
                // group sets no flag but still shows the reward.
                if(Character.ins.expeditionInfo.rewardID / 10000 == 1)
                {
                    Character.ins.expeditionInfo.personalTreasure.SetFlagValue(2, gateIdx, 2);
                }
                else if (Character.ins.expeditionInfo.rewardID / 10000 == 2)
                {
                    Character.ins.expeditionInfo.teamTreasure.SetFlagValue(2, gateIdx, 2);
                }

                // The reward dialog receives the flat pair array built above.
                UIRewardDialogController.instance.OpenTween(getItemList.ToArray());

                UIExpeditionController.instance.stage.UpdateSlotUI();
                // rewardID is zeroed last because every step above reads it.
                Character.ins.expeditionInfo.rewardID = 0;
            }
        }

        /// <summary>
        /// Builds a Dictionary rather than JsonData; npcArr goes in as an int array and roomID as a
        /// string.
        /// </summary>
        public void SendEnterExpeditionStage(string uid, int stageID, int[] npcArr, string roomID)
        {
            Dictionary<string, System.Object> package = new Dictionary<string, System.Object>();

            package["uid"] = uid;
            package["stage_id"] = stageID;
            package["npcArr"] = npcArr;
            package["roomID"] = roomID;

            NetworkManager.instance.Send(PackageEnum.enterAnabasis, package);
        }
        private void RecvEnterExpeditionStageRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;

            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());

                // maintain is compared with "True", the text form of a boolean true. In that case
                // a maintenance OK dialog (string 100005) is shown and the stage is not entered.
                if (package["maintain"].ToString() == "True")
                {
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(100005));
                    return;
                }

                // active_type is parsed with int.Parse and stored first, so it is already in place
                // when EnterStageCallBack runs.
                Character.ins.expeditionInfo.activeID = int.Parse(package["active_type"].ToString());

                UIExpeditionController.instance.EnterStageCallBack();
            }
        }

        public void SendPassExpeditionStage(string uid, int state)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["state"] = state;

            NetworkManager.instance.Send(PackageEnum.passAnabasis, package);
        }
        private void RecvPassExpeditionStageRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            // ProcGameEnd is called only if the expedition battle UI exists; a reply that arrives
            // after it is gone changes nothing.
            if (package["res"].ToString() == "1" 
                && UIExpeditionBattleController.instance != null)
            {
                UIExpeditionBattleController.instance.ProcGameEnd();
            }
        }

        public void SendKeepExpeditionStage(string uid)
        {
            Dictionary<string, System.Object> package = new Dictionary<string, System.Object>();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.keepAnabasis, package);
        }
        private void RecvKeepExpeditionStageRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                UIExpeditionBattleController.instance.mode.KeepStageServerOK();
            }
        }

        /// <summary>
        /// mode carries the caller's type value unchanged.
        /// </summary>
        public void SendResetAnabasis(string uid, int type)
        {
            Dictionary<string, System.Object> package = new Dictionary<string, System.Object>();

            package["uid"] = uid;
            package["mode"] = type;

            NetworkManager.instance.Send(PackageEnum.resetAnabasis, package);
        }
        private void RecvResetAnabasisRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                UIExpeditionController.instance.stage.ResetAnabasisSuccess();
            }
        }

        #endregion

        #region Friend
        private void RegisterFriend()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.friendsInfo, RecvFriendRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.inviteInfo, RecvInviteInfoRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.inviteReward, RecvInviteRewardRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.cleanInvite, RecvCleanInviteRs);
        }
        /// <summary>
        /// Serialized by SendFriendInfo into {"friends":[...]}.
        /// </summary>
        private class FriendInfo
        {
            public string[] friends = new string[0];
        }

        public void SendFriendInfo(string[] friendList)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            FriendInfo info = new FriendInfo();
            info.friends = friendList;

            package = LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(info));

            NetworkManager.instance.Send(PackageEnum.friendsInfo, package);
        }
        private void RecvFriendRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;

            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"]["friendList"].ToJson());

                // Each element of data.friendList becomes one FriendData. Numeric fields are read
                // through their text form with Convert, and score uses Int64.
                for (int cnt = 0; cnt < package.Count; cnt++)
                {
                    Character.FriendData friendData = new Character.FriendData();
                    friendData.uid = package[cnt]["uid"].ToString();
                    friendData.fbID = package[cnt]["connect_id"].ToString();

                    friendData.schoolID = Convert.ToInt32(package[cnt]["school_id"].ToString());
                    friendData.charID = Convert.ToInt32(package[cnt]["now_role"].ToString());
                    friendData.charLv = Convert.ToInt32(package[cnt]["role_lv"].ToString());
                    friendData.lv = Convert.ToInt32(package[cnt]["lv"].ToString());

                    friendData.totalRound = Convert.ToInt32(package[cnt]["stage_total"].ToString());
                    friendData.winRound = Convert.ToInt32(package[cnt]["stage_win"].ToString());
                    friendData.schoolLv = Convert.ToInt32(package[cnt]["stage_count"].ToString());
                    friendData.score = Convert.ToInt64(package[cnt]["score"].ToString());


                    // Entries are added to Character.ins.friendList keyed by connect_id; nothing
                    // in this handler clears friendList before adding.
                    Character.ins.friendList.Add(friendData.fbID, friendData);
                }
                // The friend-data event and the UI callback fire once, after the loop, even when
                // the reply's list was empty.
                Character.ins.OnGetFriendData.Invoke();

                UIFriendController.instance.FriendInfoCallBack();
            }
        }
        public void SendInviteInfo(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            NetworkManager.instance.Send(PackageEnum.inviteInfo, package);

        }
        private void RecvInviteInfoRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());
                Character.ins.inviteTotal = Convert.ToInt32(package["total"].ToString());
                Character.ins.inviteLogin = Convert.ToInt32(package["dailyLogin"].ToString());

                List<string> rewardList = new List<string>();
                for (int cnt = 0; cnt < package["reward"].Count; cnt++)
                {
                    rewardList.Add(package["reward"][cnt].ToString());
                }
                // A fresh array sized by invietLib.Count replaces the old one, so every flag
                // starts false and only ids named in the reply are set.
                Character.ins.inviteReward = new bool[DBFManager.invietLib.Count];
                // Reward ids are 1-based: with invietLib.Count 5 and reward ["1","3"], the flags
                // become true,false,true,false,false. An id of 0 or above the count throws
                // IndexOutOfRangeException.
                for (int cnt = 0; cnt < rewardList.Count; cnt++)
                {
                    Character.ins.inviteReward[Convert.ToInt32(rewardList[cnt]) - 1] = true;
                }


                List<string> firstList = new List<string>();
                for (int cnt = 0; cnt < package["firstReward"].Count; cnt++)
                {
                    firstList.Add(package["firstReward"][cnt].ToString());
                }
                // firstReward is rebuilt the same way from the firstReward ids.
                Character.ins.firstReward = new bool[DBFManager.invietLib.Count];
                for (int cnt = 0; cnt < firstList.Count; cnt++)
                {
                    Character.ins.firstReward[Convert.ToInt32(firstList[cnt]) - 1] = true;
                }

                // haveGiftData is set only after both flag arrays are complete.
                Character.ins.haveGiftData = true;

                UIFriendController.instance.InviteInfoCallback();
            }
        }
        public void SendInviteReward(string uid, int rewardID)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["reward"] = rewardID;

            NetworkManager.instance.Send(PackageEnum.inviteReward, package);
        }
        private void RecvInviteRewardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                UIFriendController.instance.RewardSuccess();

            }
        }
        public void SendCleanInvite(string uid, int total)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["total"] = total;

            NetworkManager.instance.Send(PackageEnum.cleanInvite, package);
        }
        private void RecvCleanInviteRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // inviteTotal takes the total from the reply, not the total this client sent.
                Character.ins.inviteTotal = Convert.ToInt32(package["data"]["total"].ToString());

            }
        }
        #endregion

        #region Item
        private void RegisterItem()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.bankReward, RecvGetPayRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.goldToCoin, RecvGold2CoinRs);
        }
        public void SendGetPay(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.bankReward, package);
        }
        private void RecvGetPayRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // coin is parsed as UInt32, so a negative or too-large value throws
                // OverflowException; score is parsed as Int64.
                Character.ins.coin = Convert.ToUInt32(package["data"]["coin"].ToString());
                Character.ins.schoolScore = Convert.ToInt64(package["data"]["score"].ToString());
                // Server time is updated before the bank tick is stored.
                NLServerTime.ins.SetServerTime(Convert.ToInt32(package["data"]["system_time"].ToString()));
                Character.ins.SetLastGetPayTick(Convert.ToInt64(package["data"]["bank_update"].ToString()), true);
            }
        }

        public void SendGold2Coin(string uid, int count)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["num"] = count;

            NetworkManager.instance.Send(PackageEnum.goldToCoin, package);
        }
        private void RecvGold2CoinRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
            }
        }
        #endregion

        #region LeaderBoard
        private void RegisterLeaderBoard()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.rankingBoard, RecvGetLeaderBoardRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.lastRankingBoard, RecvGetLastLeaderBoardRs);
        }
        /// <summary>
        /// Sends an empty package; no uid is included.
        /// </summary>
        public void SendGetLeaderBoard()
        {
            LitJson.JsonData package = new LitJson.JsonData();

            NetworkManager.instance.Send(PackageEnum.rankingBoard, package);
        }
        private void RecvGetLeaderBoardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // The data block is passed on as JSON text; the leaderboard opens first and only
                // then is the mode UI closed.
                Character.SyncSchoolPointFromServer(package["data"].ToJson());
                UILeaderBoardController.instance.OpenTween();
                UIModeController.instance.Close();
            }
        }

        public void SendGetLastLeaderBoard(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.lastRankingBoard, package);
        }
        private void RecvGetLastLeaderBoardRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // The last board is stored on every successful reply, before the reward check.
                Character.SyncLastSchoolLeaderBoardFromServer(package["data"].ToJson());

                // When reward_id is anything but "-1", the world rank message is shown and
                // OnWeekChange runs on Character and, by broadcast, on the expedition UI.
                if (package["data"]["reward_id"].ToString() != "-1")
                {
                    MessageManager.instance.OpenWorldRank(package["data"]["school_id"].ToString(), package["data"]["score"].ToString());

                    Character.ins.OnWeekChange();
                    // DontRequireReceiver keeps Unity from logging an error when no component
                    // under the expedition UI has an OnWeekChange method.
                    UIExpeditionController.instance.BroadcastMessage("OnWeekChange", UnityEngine.SendMessageOptions.DontRequireReceiver);
                }

                // The last-update tick is set on each successful reply, whether or not a reward
                // was reported.
                MessageManager.instance.lastUpdateLeaderBoardTick = NLServerTime.ins.ServerTimeToTick(Convert.ToInt32(package["data"]["system_time"].ToString()));
            }
        }
        #endregion

        #region lottery
        private void RegisterLottery()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.lotteryRole, RecvLotteryRs);
        }

        /// <summary>
        /// rolePay is sent as the caller's number.
        /// </summary>
        public void SendLottery(string uid, int rolePay)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["rolePay"] = rolePay;
            NetworkManager.instance.Send(PackageEnum.lotteryRole, package);
        }

        private void RecvLotteryRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            // Loading is cleared before the result check, so it also clears on failure; state is
            // handed to the UI as raw text.
            LoadingManager.instance.SetLoading(false);
            if (package["res"].ToString() == "1")
            {
                int npcID = Convert.ToInt32(package["data"]["npcID"].ToString());
                int itemId = Convert.ToInt32(package["data"]["item"].ToString());
                int num = Convert.ToInt32(package["data"]["num"].ToString());
                UILotteryController.instance.OnGet(package["data"]["state"].ToString(), npcID, itemId, num);
            }
        }
        #endregion

        #region Npc
        private void RegisterNpc()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.changeRole, RecvChangeNpcRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.roleSkillUpgrade, RecvRoleSkillUpgradeRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.roleSkillReset, RecvRoleSkillResetRs);
        }
        public void SendChangeNpc(string uid, int npcID)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["role_id"] = npcID;
            NetworkManager.instance.Send(PackageEnum.changeRole, package);
        }
        private void RecvChangeNpcRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                
            }
        }

        /// <summary>
        /// ensureFlag is sent as 1 when ensure is true and 0 otherwise.
        /// </summary>
        public void SendRoleSkillUpgrade(string uid, int npcId, bool ensure)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["role_id"] = npcId;
            package["ensureFlag"] = (ensure == true ? 1 : 0);
            NetworkManager.instance.Send(PackageEnum.roleSkillUpgrade, package);
        }
        private void RecvRoleSkillUpgradeRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // Only upgradeID is read from data; the skill dialog applies the level-up.
                int skillID = Convert.ToInt32(package["data"]["upgradeID"].ToString());
            
                UIExerciseSkillDialogController.instance.SkillLvUp(skillID);
            }
        }
        /// <summary>
        /// zeroFlag carries type unchanged.
        /// </summary>
        public void SendRoleSkillReset(string uid, int npcId, int type)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["role_id"] = npcId;
            package["zeroFlag"] = type;
            NetworkManager.instance.Send(PackageEnum.roleSkillReset, package);
        }
        private void RecvRoleSkillResetRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                UIChangeNpcController.instance.ResetSkillSucces();
            }
        }
        #endregion

        #region shop
        private void RegisterShop()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.purchaseVerify, RecvSendShopBuyRs);
        }
        /// <summary>
        /// itemID goes out as shop_id and NpcID as role_id, alongside the verify code and verify
        /// type given by the caller.
        /// </summary>
        public void SendShopBuy(string uid, int itemID, string verifyCode, string verifyType, int NpcID)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            package["shop_id"] = itemID;
            package["verify_code"] = verifyCode;
            package["verify_type"] = verifyType;
            package["role_id"] = NpcID;
            NetworkManager.instance.Send(PackageEnum.purchaseVerify, package);
        }
        private void RecvSendShopBuyRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
            }
        }
        #endregion

        #region stage
        private void RegisterStage()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.enterStage, RecvEnterStageRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.cleanStage, RecvCleanStageRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.strangerInfo, RecvStrangerInfoRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.protectRoleStone, RecvProtectRoleStoneRs);
        }
        public void SendEnterStage(string uid, int stageID, int npcID, int mode, int roomOwner)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["stage_id"] = stageID;
            package["npc_id"] = npcID;
            package["mode"] = mode;
            package["roomOwner"] = roomOwner;

            NetworkManager.instance.Send(PackageEnum.enterStage, package);
        }
        private void RecvEnterStageRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"].ToJson());
                // A maintain value of "True" switches the find-target UI to its maintenance state
                // and returns before loseStone is touched.
                if (package["maintain"].ToString() == "True")
                {
                    UIFindTargetController.instance.Maintaining();
                    return;
                }
                
                // bet_stone is stored as loseStone before the battle starts.
                Character.ins.loseStone = int.Parse(package["bet_stone"].ToString());
                UIFindTargetController.instance.Battle();
            }
        }
        public void SendCleanStage(string uid, int state, int coin, int stone)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["state"] = state;
            package["coin_rwd"] = coin;
            package["stone_rwd"] = stone;

            NetworkManager.instance.Send(PackageEnum.cleanStage, package);
        }
        private void RecvCleanStageRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // Server time is updated on success even if no battle UI remains to receive
                // ProcGameEnd.
                NLServerTime.ins.SetServerTime(Convert.ToInt32(package["data"]["system_time"].ToString()));
                if (UIBattleController.instance != null)
                {
                    UIBattleController.instance.ProcGameEnd();
                }

            }
        }
        /// <summary>
        /// Sends an empty package with no uid; RecvStrangerInfoRs handles the reply.
        /// </summary>
        public void SendStrangerInfo()
        {
            NetworkManager.instance.Send(PackageEnum.strangerInfo, new LitJson.JsonData());
        }
        private void RecvStrangerInfoRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;

            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"]["strager"].ToJson());
                // The list is read from data under the key "strager" as spelled. Each entry
                // becomes one StrangerInfo appended to strangerList, which is not cleared first.
                for (int cnt = 0; cnt < package.Count; cnt++)
                {
                    Character.StrangerInfo strangerData = new Character.StrangerInfo();
                    strangerData.FBID = package[cnt]["connect_id"].ToString();
                    strangerData.UID = package[cnt]["uid"].ToString();
                    strangerData.SchoolID = Convert.ToInt32(package[cnt]["school_id"].ToString());
                    // sentences are copied only when present. Values are written by index into
                    // strangerData.Sentences, so that array must already exist and be at least as
                    // long as the reply's list.
                    if (package[cnt]["sentences"] != null)
                    {
                        for (int i = 0; i < package[cnt]["sentences"].Count; i++)
                        {
                            strangerData.Sentences[i] = package[cnt]["sentences"][i].ToString();
                        }
                    }
                    Character.ins.strangerList.Add(strangerData);
                }
                // FilteringData runs once, after every stranger in the reply has been added.
                Character.ins.FilteringData();
            }
        }
        public void SendProtectRoleStone(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;

            NetworkManager.instance.Send(PackageEnum.protectRoleStone, package);
        }
        private void RecvProtectRoleStoneRs(System.Object result)
        {
            // Loading is cleared whatever the result.
            LoadingManager.instance.SetLoading(false);

            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                UIBattleInfoController.instance.ProtectRoleStoneSuccess();
            }
        }

        #endregion

        #region Sync
        private void RegisterSync()
        {
            NetworkManager.instance.RegisterCallBack(PackageEnum.syncTime, RecvSyncTimeRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.dailyRefresh, RecvDailyRefreshRs);
            NetworkManager.instance.RegisterCallBack(PackageEnum.syncData, RecvSyncDataRs);
        }
        public void SendDailyRefresh(string uid)
        {
            LitJson.JsonData package = new LitJson.JsonData();
            package["uid"] = uid;
            NetworkManager.instance.Send(PackageEnum.dailyRefresh, package);
        }
        private void RecvDailyRefreshRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                // Both times are built from tick counts: the stored last-update tick, and the
                // server's system_time converted by NLServerTime.
                System.DateTime lastUpdateData = new System.DateTime(Character.ins.GetLastUpdateDataTick());
                System.DateTime curTime = new System.DateTime(NLServerTime.ins.ServerTimeToTick(Convert.ToInt32(package["data"]["system_time"].ToString())));

                UnityEngine.Debug.Log("Recv DailyRefresh");
                // A new day is detected when the day of year or the year differs. Day 40 against
                // day 41 of one year refreshes, and so does the same day of year in another year;
                // the same day and year does nothing.
                if (curTime.DayOfYear != lastUpdateData.DayOfYear || curTime.Year != lastUpdateData.Year)
                {
                    // The new tick is stored first, so it is already in place when DailyRefresh
                    // runs.
                    Character.ins.SetLastUpdateDataTick(curTime.Ticks, false);
                    Character.ins.DailyRefresh();
                    UnityEngine.Debug.Log(curTime.Day + " != " + lastUpdateData.Day);
                }
                else
                {
                    UnityEngine.Debug.Log(curTime.Day + " = " + lastUpdateData.Day);

                }
                // Loading is cleared only on a successful reply; other codes leave it as it was.
                LoadingManager.instance.SetLoading(false);
            }
        }
        public void SendSyncTime()
        {
            LitJson.JsonData package = new LitJson.JsonData();
            NetworkManager.instance.Send(PackageEnum.syncTime, package);
        }
        private void RecvSyncTimeRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                NLServerTime.ins.SetServerTime(Convert.ToInt32(package["data"]["system_time"].ToString()));
                // As with the daily refresh, only a successful reply clears loading.
                LoadingManager.instance.SetLoading(false);
            }
        }
        /// <summary>
        /// syncVal is passed through unchanged.
        /// </summary>
        public void SendSyncData(string uid, int syncVal)
        {
            LitJson.JsonData package = new LitJson.JsonData();

            package["uid"] = uid;
            package["syncVal"] = syncVal;

            NetworkManager.instance.Send(PackageEnum.syncData, package);
        }
        private void RecvSyncDataRs(System.Object result)
        {
            LitJson.JsonData package = (LitJson.JsonData)result;
            if (package["res"].ToString() == "1")
            {
                package = LitJson.JsonMapper.ToObject(package["data"]["syncData"].ToJson());

                // Each syncData key is optional and handled on its own; an absent key leaves the
                // matching Character field as it was.
                if (package.Keys.Contains("userRoles"))
                {
                    Character.ins.SyncStamina(package["userRoles"]);
                }
                if (package.Keys.Contains("coin"))
                {
                    // coin and gold are parsed as UInt32, so a negative value throws
                    // OverflowException.
                    Character.ins.coin = Convert.ToUInt32(package["coin"].ToString());
                }
                if (package.Keys.Contains("gold"))
                {
                    Character.ins.gold = Convert.ToUInt32(package["gold"].ToString());
                }
                if (package.Keys.Contains("role_stone"))
                {
                    object[] npc_id = LitJson.JsonMapper.ToObject<object[]>(package["role_stone"].ToJson());
                    // Each listed id gets one CheckDelItem(id, 1) call, and only when that returns
                    // false is one unit given with GiveItem; an empty list does nothing.
                    for (int cnt = 0; cnt < npc_id.Length; cnt++)
                    {
                        int npcID = int.Parse(npc_id[cnt].ToString());
                        if (!Character.CheckDelItem(npcID, 1))
                        {
                            Character.GiveItem(npcID, 1);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
