/*
 * Drives one stage entry on the expedition stage map. SetData derives the stage number from the
 * record's GUID, and UpdateUI compares it with the player's current stage to choose the boss,
 * passed or locked state, while a two-wide field in the treasure flags sets the treasure button.
 * Clicking the slot or its boss button runs the entry checks (join, stamina, coin) and shows a
 * payment confirmation, or enters the stage directly when active team-mode activities waive both
 * costs. OnConfirmKeepPlay finishes entry through Stage. OnGetReward opens a stage's reward box,
 * either locally during the tutorial or through a network request.
 */
using UnityEngine;
using System;

namespace TeamPlay
{
    public class StageSlot : MonoBehaviour
    {
        Model.DBF.AnabasisStageLib _data;

        [SerializeField]
        UIWidget _container;

        [SerializeField]
        UISprite _uiNpc;

        [SerializeField]
        UILabel _lbStageNo;

        [SerializeField]
        UILabel _lbNpcName;

        [SerializeField]
        UIButton _btnTreasure;

        [SerializeField]
        GameObject _goDesc1;

        [SerializeField]
        GameObject _goDesc2;

        [SerializeField]
        UIButton _btnBoss;

        [SerializeField]
        GameObject _goPass;

        [SerializeField]
        GameObject _goLock;

        [SerializeField]
        UILabel _lbCost;

        [SerializeField]
        Stage _main;



        /// <summary>
        /// Stage number within its group, equal to GUID % 10000.
        /// </summary>
        int _stage;


        void Awake()
        {
            UIEventListener.Get(gameObject).onClick = OnBtnClick;
            // The treasure button shares this handler, but OnBtnClick only acts on the slot itself
            // and the boss button, so treasure clicks do nothing there.
            UIEventListener.Get(_btnTreasure.gameObject).onClick = OnBtnClick;
            UIEventListener.Get(_btnBoss.gameObject).onClick = OnBtnClick;
        }

        void OnDestroy()
        {
            UIEventListener.Get(gameObject).onClick = null;
            UIEventListener.Get(_btnTreasure.gameObject).onClick = null;
            UIEventListener.Get(_btnBoss.gameObject).onClick = null;
        }

        public void SetData(object data)
        {
            // Throws if data is not an AnabasisStageLib, because _data is dereferenced on the next
            // line.
            _data = data as Model.DBF.AnabasisStageLib;
            // For example, GUID 30003 gives stage 3.
            _stage = _data.GUID % 10000;
            UpdateUI();

        }

        public void UpdateUI()
        {
            _lbStageNo.text = _data.NAME;
            _lbNpcName.text = _data.Boss.NPCName;

            Character.ExpeditionInfo info = Character.ins.expeditionInfo;
            Flag treasure = info.treasure;

            bool free_coin = false;

            // Only team expeditions check activities; any current activity with Preferential[0]
            // set makes the coin cost free.
            if (info.type == Character.ExpeditionType.Team)
            {
                System.Collections.Generic.List<ActivityTimeManager.Activity> actList = ActivityTimeManager.instance.GetNowActivity();
                for (int i = 0; i < actList.Count; i++)
                    free_coin |= actList[i].Preferential[0];
            }

            _lbCost.text = free_coin ? "免費" : _data.RequireCoin.ToString();

   
            int nowStage = info.nowStage;

            // Each stage owns a field of width 2 starting at (_stage - 1) * 2, so stage 3 reads
            // from offset 4. Values 0 and 2 disable the button with different sprites, value 1
            // enables it, and any other value leaves the button and descriptions as they were.
            switch (treasure.GetFlagValue((_stage - 1) * 2, 2))
            {
                case 0:
                    NGUITools.SetActiveSelf(_goDesc1, false);
                    NGUITools.SetActiveSelf(_goDesc2, false);
                    _btnTreasure.isEnabled = true;
                    _btnTreasure.disabledSprite = "Adv_013";   
                    _btnTreasure.isEnabled = false;
                    break;
                case 1:
                    NGUITools.SetActiveSelf(_goDesc1, true);
                    NGUITools.SetActiveSelf(_goDesc2, false);
                    _btnTreasure.isEnabled = true;
                    break;
                case 2:
                    NGUITools.SetActiveSelf(_goDesc1, false);
                    NGUITools.SetActiveSelf(_goDesc2, true);
                    _btnTreasure.isEnabled = true;
                    _btnTreasure.disabledSprite = "Adv_013_1";
                    _btnTreasure.isEnabled = false;
                    break;
            }

            // With nowStage 4, stage 5 shows the boss button, stages 1–4 show passed and stages 6
            // and up show locked.
            NGUITools.SetActiveSelf(_btnBoss.gameObject, _stage == nowStage + 1);
            NGUITools.SetActiveSelf(_goPass, _stage < nowStage + 1);
            NGUITools.SetActiveSelf(_goLock, _stage > nowStage + 1);

            // The slot's own button works only for stages already reached, but the next stage
            // keeps full alpha and can be entered through its boss button.
            GetComponent<UIButton>().isEnabled = _stage <= nowStage;
            _container.alpha = (_stage <= nowStage + 1) ? 1 : 0.5f;

            _uiNpc.spriteName = _data.Boss.Head;
            _uiNpc.MakePixelPerfect();
            _uiNpc.transform.localScale = new Vector3(0.95f, 0.95f);

        }

        public void OnBtnClick(GameObject go)
        {
            // During the tutorial the join, stamina and coin checks and the activity waivers are
            // skipped, and the full costs are shown.
            if(TutorialManager.instance.isActive)
            {
                if (go == gameObject || go == _btnBoss.gameObject)
                {
                    TutorialManager.instance.NextFrame();
                    string desc = StrUtil.instance.Get(1732);
                    string notice = StrUtil.instance.Get(1733);
                    // The callback is passed by its method name, so OnConfirmKeepPlay must keep
                    // that exact name and stay public.
                    UIPayItemDialogController.instance.OpenTween(desc, notice, _data.RequireCoin, 0, _data.RequireHp, 0, "OnConfirmKeepPlay", this);
                    return;
                }
            }

            if (go == gameObject || go == _btnBoss.gameObject)
            {
                bool free_hp = false;
                bool free_coin = false;

                if (Character.ins.expeditionInfo.type == Character.ExpeditionType.Team)
                {
                    System.Collections.Generic.List<ActivityTimeManager.Activity> actList = ActivityTimeManager.instance.GetNowActivity();
                    for (int i = 0; i < actList.Count; i++)
                    {
                        // Preferential[1] waives stamina and Preferential[0] waives coin. A waiver
                        // set by any current activity is enough.
                        free_hp |= actList[i].Preferential[1];
                        free_coin |= actList[i].Preferential[0];
                    }
                }

                if (!Character.ins.CheckJoinStage(_data.GUID))
                    return;


                // Lack of stamina opens an OK/Cancel dialog, and OK leads to the stamina shop
                // through OnConfirmToShop.
                if (!free_hp && !Character.CheckIntoStage_Stamina(_data.GUID))
                {
                    string msg = StrUtil.instance.Get(668);

                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OKCancel, msg, "OnConfirmToShop", this);
                    return;
                }


                if (!free_coin && !Character.CheckIntoStage_Cost(_data.GUID))
                {
                    Model.DBF.AnabasisStageLib dbf = DBFManager.teamPlayStageLib.Data(_data.GUID) as Model.DBF.AnabasisStageLib;
                    Model.DBF.ItemBaseData itemdbf = DBFManager.itemObjLib.Data(GameBase.ITEM_COIN) as Model.DBF.ItemBaseData;
                    UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), itemdbf.Name), dbf.RequireCoin, 0);
                    return;
                }

                string title = StrUtil.instance.Get(1732);
                string notice = free_hp ? StrUtil.instance.Get(100007) : StrUtil.instance.Get(1733);

                // When at least one cost remains, the dialog shows waived costs as 0. Only when
                // both are waived is the stage entered with no confirmation.
                if (!free_hp || !free_coin)
                    UIPayItemDialogController.instance.OpenTween(title, notice, free_coin ? 0 : _data.RequireCoin, 0, free_hp ? 0 : _data.RequireHp, 0, "OnConfirmKeepPlay", this);
                else
                {
                    _main.selectStageID = _data.GUID;
                    _main.OnSelectStage();
                }
            }
        }

        public void OnConfirmToShop(DialogOption.OptionType option)
        {
            if (option != DialogOption.OptionType.OK)
                return;

            UIShopController.instance.OpenTween(UIShopController.Type.Hp);
        }

        public void OnConfirmKeepPlay(DialogOption.OptionType option)
        {
            if (option != DialogOption.OptionType.OK)
                return;

            _main.selectStageID = _data.GUID;
            _main.OnSelectStage();

        }

        /// <summary>
        /// name is the stage GUID as a string, read with Convert.ToInt32.
        /// </summary>
        public void OnGetReward(string name)
        {
            if (TutorialManager.instance.isActive)
            {
                TutorialManager.instance.NextFrame();
                // The tutorial always grants the box of stage record 30001 on the client, with no
                // capacity check and no server request.
                Model.DBF.AnabasisStageLib dbf_reward = DBFManager.teamPlayStageLib.Data(30001) as Model.DBF.AnabasisStageLib;
                // Filled as alternating item ID and amount, for example [id1, v1, id2, v2], for
                // the reward dialog.
                System.Collections.Generic.List<object> reward = new System.Collections.Generic.List<object>();
                for (int i = 0; i < dbf_reward.Box.Length; i++)
                {
                    if (dbf_reward.Box[i].ItemID != 0)
                    {
                        Character.GiveItem(dbf_reward.Box[i].ItemID, dbf_reward.Box[i].Value);
                        reward.Add(dbf_reward.Box[i].ItemID);
                        reward.Add(dbf_reward.Box[i].Value);
                    }
                }
                UIRewardDialogController.instance.OpenTween(reward.ToArray());
                // Slots are refreshed so the treasure state shows the granted box.
                UIExpeditionController.instance.stage.UpdateSlotUI();
                return;
            }

            // rewardID is stored before the request, so later code can tell which box was opened.
            Character.ins.expeditionInfo.rewardID = Convert.ToInt32(name);

            Model.DBF.AnabasisStageLib dbf = DBFManager.teamPlayStageLib.Data(Character.ins.expeditionInfo.rewardID) as Model.DBF.AnabasisStageLib;
            for (int i = 0; i < dbf.Box.Length; i++)
            {
                // Every non-empty box item except experience must fit in the inventory, and the
                // first one that doesn't fit stops the whole request with a message.
                if (dbf.Box[i].ItemID != GameBase.ITEM_EXP && dbf.Box[i].ItemID != 0 && !Character.CheckAddItem(dbf.Box[i].ItemID, dbf.Box[i].Value))
                {
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(100006));
                    return;
                }
            }

            BelsaLix.NetworkLib.instance.SendOpenAnabasisBox(Character.ins.uid, Character.ins.expeditionInfo.rewardID);
        }
    }
}
