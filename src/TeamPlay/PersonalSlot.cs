/*
 * Drives one team-member slot in a Room screen: SetData stores an expedition player record and
 * UpdateUI either shows the empty state (only the add button) or fills in that member's name,
 * level, attack, skill text, skill level and head sprite from the data tables. Button clicks use
 * the slot's GameObject name as the slot index. Add and change store that index on the parent Room
 * and switch the expedition UI to NPC selection. Remove takes the member out of the team, resets
 * the slot and asks the Room to refresh.
 */
using UnityEngine;
using System;
using ToolLib = NLToolLib.ToolLib;

namespace TeamPlay
{
    public class PersonalSlot : MonoBehaviour
    {
        Character.ExpeditionPlayer _data;

        [SerializeField]
        UIButton _btnAdd;

        [SerializeField]
        UIButton _btnChange;

        [SerializeField]
        UIButton _btnRemove;

        [SerializeField]
        GameObject _goNpcInfo;

        [SerializeField]
        UILabel _lbName;

        [SerializeField]
        UILabel _lbLv;

        [SerializeField]
        UILabel _lbSkillLv;

        [SerializeField]
        UILabel _lbSkill;

        [SerializeField]
        UISprite _uiNpc;

        [SerializeField]
        UILabel _lbPower;

        Room _main;

        void Awake()
        {
            // Takes the first Room found walking up from this object, so the slot must sit under a
            // Room.
            _main = gameObject.GetComponentsInParent<Room>()[0];
            // Clicks are only wired when all three buttons exist; OnBtnClick relies on this
            // because it reads every button without a null check.
            if (_btnAdd == null || _btnChange == null || _btnRemove == null)
                return;

            UIEventListener.Get(_btnAdd.gameObject).onClick = OnBtnClick;
            UIEventListener.Get(_btnChange.gameObject).onClick = OnBtnClick;
            UIEventListener.Get(_btnRemove.gameObject).onClick = OnBtnClick;
        }

        void OnDestroy()
        {
            if (_btnAdd == null || _btnChange == null || _btnRemove == null)
                return;

            UIEventListener.Get(_btnAdd.gameObject).onClick = null;
            UIEventListener.Get(_btnChange.gameObject).onClick = null;
            UIEventListener.Get(_btnRemove.gameObject).onClick = null;

        }

        void Init()
        {
            if (_btnAdd == null || _btnChange == null || _btnRemove == null)
                return;

            NGUITools.SetActiveSelf(_btnAdd.gameObject, true);
            NGUITools.SetActiveSelf(_btnRemove.gameObject, false);
            NGUITools.SetActiveSelf(_btnChange.gameObject, false);

            NGUITools.SetActiveSelf(_goNpcInfo, false);
        }

        public void SetData(Character.ExpeditionPlayer data)
        {
            _data = data;
            UpdateUI();
        }

        void UpdateUI()
        {
            // A null record means an empty slot, so the add-only state is shown.
            if (_data == null)
            {
                Init();
                return;
            }

            if (_btnAdd != null)
                NGUITools.SetActiveSelf(_btnAdd.gameObject, false);
            if (_btnRemove != null)
                NGUITools.SetActiveSelf(_btnRemove.gameObject, true);
            if (_btnChange != null)
                NGUITools.SetActiveSelf(_btnChange.gameObject, true);

            NGUITools.SetActiveSelf(_goNpcInfo, true);

            Model.DBF.SnatchStageLib dbf = DBFManager.snatchStageLib.Data(_data.charID) as Model.DBF.SnatchStageLib;
            if (dbf == null)
                return;
            _lbName.text = dbf.NAME;
            _lbLv.text = "Lv" + _data.charLv;
            _lbPower.text = "+" + _data.ATK;

            // The skill record is looked up by the stage record's GUID, not by the player's
            // charID.
            Model.DBF.SkillLib dbfSkill = DBFManager.skillLib.Data(dbf.GUID) as Model.DBF.SkillLib;
            if (dbfSkill != null)
            {
                int skillPower = Character.GetSkillPower(dbf.GUID);
                _lbSkill.text = string.Format(ToolLib.ChangeDesc(dbfSkill.Desc, 191, 255, 215), skillPower);
            }
            Character.NpcInfo npc = Character.GetNpc(_data.charID);
            // Skill level is the number of upgrades recorded for the NPC, or "0" when the player
            // has no NPC record.
            _lbSkillLv.text = (npc == null) ? "0" : npc.skillUpgradeList.Count.ToString();

            _uiNpc.spriteName = dbf.GetNpcHeadAct(_data.charLv);
            _uiNpc.MakePixelPerfect();
            _uiNpc.transform.localScale = new Vector2(0.92f, 0.92f);
        }

        void OnBtnClick(GameObject go)
        {
            // The GameObject name must be an integer string, because Int32.Parse throws on
            // anything else.
            int slot = Int32.Parse(name);
            if (go == _btnAdd.gameObject || go == _btnChange.gameObject)
            {
                // The Room keeps the chosen slot so the NPC picked in select mode can be placed
                // into it.
                _main.nowPos = slot;
                UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.NpcSelect);
            }
            else if (go == _btnRemove.gameObject)
            {
                Character.ins.LeaveTeam(slot);
                // The slot is reset right away instead of waiting for new data, then the Room
                // redraws the team summary.
                Init();
                _main.UpdateTeamInfo();
            }
        }


    }
}
