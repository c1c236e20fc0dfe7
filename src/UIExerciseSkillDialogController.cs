/*
 * Runs the skill-upgrade dialog for one companion. UpdateUI looks up its skill and the upgrade row
 * for the next level, then shows the current and expected power along with the normal cost and the
 * optional extra cost. Confirming checks that the player holds the needed items and sends the
 * request with the toggle's state; nothing is paid at that point. SkillLvUp applies the granted
 * power index: it deducts the costs, appends the power and plays a level-up panel, whose closing
 * closes the dialog and refreshes the companion screen's slots. SkillLvUp relies on the _npc,
 * _skillObj, _skillUpgradeObj and _oldSkillPower values set by UpdateUI.
 */
using UnityEngine;
using UIFrameWork;
using Model.DBF;
using ToolLib = NLToolLib.ToolLib;

public class UIExerciseSkillDialogController : UIController
{
    [SerializeField]
    UILabel _lbOldSkillLv;

    [SerializeField]
    UILabel _lbOldSkillName;

    [SerializeField]
    UILabel _lbOldSkill;

    [SerializeField]
    UILabel _lbNewSkillLv;

    [SerializeField]
    UILabel _lbNewSkillName;

    [SerializeField]
    UILabel _lbNewSkill;

    [SerializeField]
    UILabel _lbItemVal;

    [SerializeField]
    UISprite _uiItem;

    [SerializeField]
    UILabel _lbSaveItemVal;

    [SerializeField]
    UISprite _uiSaveItem;

    [SerializeField]
    UITable _tabSkill;

    [SerializeField]
    UITable _tabCost;

    [SerializeField]
    UITable _tabEnsure;

    [SerializeField]
    UIToggle _togEnsure;

    SkillLib _skillObj;
    SkillUpgradeLib _skillUpgradeObj;
    Character.NpcInfo _npc;

    [SerializeField]
    GameObject _goSkillLevelUp;

    [SerializeField]
    UILabel _lbSLvUpSkillLvOld;

    [SerializeField]
    UILabel _lbSLvUpSkillLvNew;

    [SerializeField]
    UILabel _lbSLvUpSkillName;

    [SerializeField]
    UILabel _lbSLvUpSkillDesc1;

    [SerializeField]
    UILabel _lbSLvUpSkillDescPowerOld;

    [SerializeField]
    UILabel _lbSLvUpSkillDescPowerNew;

    [SerializeField]
    UILabel _lbSLvUpSkillDesc2;

    [SerializeField]
    UITable _tabSLvUpSkill;

    [SerializeField]
    UITable _tabSLvUpSkillDesc;

    int _oldSkillPower;

    private static UIExerciseSkillDialogController _instance = null;
    public static UIExerciseSkillDialogController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIExerciseSkillDialogController>();
            }
            return _instance;
        }
    }

    public override void Open(params object[] values)
    {
        base.Open();
        if(values.Length < 1)
        {
            return;
        }
        UpdateUI((int)values[0]);
    }

    public override void Close()
    {
        // Skips the base close when the dialog is already hidden, so repeated closes do nothing.
        if(!visible)
        {
            return;
        }
        base.Close();
    }
    string _randPower = string.Empty;
    string _MaxPower = string.Empty;
    void UpdateUI(int npcID)
    {
        _npc = Character.GetNpc(npcID);
        if(_npc == null) 
        {
            return;
        }
        _skillObj = DBFManager.skillLib.Data(_npc.roleID) as SkillLib;
        // The level is the number of stored upgrades, and the row key is roleID × 1000 plus the
        // next level, so role 12 at level 3 reads row 12004.
        _skillUpgradeObj = DBFManager.skillUpgradeLib.Data(_npc.roleID * 1000 + _npc.skillUpgradeList.Count + 1) as SkillUpgradeLib;
        if(_skillObj == null || _skillUpgradeObj == null)
        {
            return;
        }
        // The lower bound uses only the first RandUpgrade entry's power; the upper bound uses the
        // EnsureUpgrade power.
        var powerIdxRand = DBFManager.skillUpgradeIdxLib.Data(_skillUpgradeObj.RandUpgrade[0].Idx) as SkillUpgradeIdxLib;
        var powerIdxMax = DBFManager.skillUpgradeIdxLib.Data(_skillUpgradeObj.EnsureUpgrade) as SkillUpgradeIdxLib;
        if (powerIdxRand == null || powerIdxMax == null) 
        {
            return;
        }

        _lbOldSkillLv.text = string.Format("Lv.{0}", _npc.skillUpgradeList.Count);
        _lbOldSkillName.text = _skillObj.Link[0].Name;

        _oldSkillPower = Character.GetSkillPower(_npc.roleID);
        _lbOldSkill.text = string.Format(ToolLib.ChangeDesc(_skillObj.Desc, 191, 255, 215, true), _oldSkillPower);

        _lbNewSkillLv.text = string.Format("Lv.{0}", _npc.skillUpgradeList.Count + 1);
        _lbNewSkillName.text = _skillObj.Link[0].Name;

        // For example, old power 20 with bonuses 5 and 15 gives "25% ~ 35" for the random case and
        // "35" when the extra cost is paid.
        _randPower = string.Format("{0}% ~ {1}", _oldSkillPower + powerIdxRand.PowerVal, _oldSkillPower + powerIdxMax.PowerVal);
        _MaxPower = string.Format("{0}", _oldSkillPower + powerIdxMax.PowerVal);
        _lbNewSkill.text = string.Format(ToolLib.ChangeDesc(_skillObj.Desc, 191, 255, 215, true), _randPower);

        var itemObj = DBFManager.itemObjLib.Data(_skillUpgradeObj.Pay.ItemID) as ItemBaseData;
        _uiItem.spriteName = itemObj.Act;
        _lbItemVal.text = _skillUpgradeObj.Pay.Value.ToString();

        var ensureItemObj = DBFManager.itemObjLib.Data(_skillUpgradeObj.EnsuerPay.ItemID) as ItemBaseData;
        _uiSaveItem.spriteName = ensureItemObj.Act;
        _lbSaveItemVal.text = _skillUpgradeObj.EnsuerPay.Value.ToString();

        _tabSkill.Reposition();
        _tabCost.Reposition();
        _tabEnsure.Reposition();

        // Each opening starts with the extra-cost option off and the level-up panel hidden.
        _togEnsure.value = false;
        NGUITools.SetActiveSelf(_goSkillLevelUp, false);
    }

    public void OnTogValueChange()
    {
        // Swaps the preview between the range and the maximum as the option is toggled; UpdateUI
        // must have filled both strings first.
        _lbNewSkill.text = string.Format(ToolLib.ChangeDesc(_skillObj.Desc, 191, 255, 215, true), _togEnsure.value ? _MaxPower : _randPower);
    }

    public void OnBtnClick()
    {
		switch(UIButton.current.name)
		{
			case "btnOK":
				SoundManager.instance.PlayEventSound(EventSource.button_sound_check, true);
			break;
			case "btnCancel":
				SoundManager.instance.PlayEventSound(EventSource.button_sound_back, true);
			break;
		}
        // Every button plays its animation, and OnAniEnd acts once it finishes.
        UIButton.current.GetComponent<UIPlayAnimation>().Play(true, false);
    }

    public void OnAniEnd()
    {
        switch(UIPlayAnimation.current.name)
        {
		    case "btnOK":
                // The normal cost is always checked and the extra cost only when the option is on;
                // a shortfall shows a message and nothing is sent.
                if (!Character.CheckDelItem(_skillUpgradeObj.Pay.ItemID, _skillUpgradeObj.Pay.Value))
                {
                    var item = DBFManager.itemObjLib.Data(_skillUpgradeObj.Pay.ItemID) as ItemBaseData;
                    if(item == null)
                    {
                        return ;
                    }
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, string.Format(StrUtil.instance.Get(100001), item.Name));
                    return ;
                }

                if (_togEnsure.value && !Character.CheckDelItem(_skillUpgradeObj.EnsuerPay.ItemID, _skillUpgradeObj.EnsuerPay.Value))
                {
                    var item = DBFManager.itemObjLib.Data(_skillUpgradeObj.EnsuerPay.ItemID) as ItemBaseData;
                    if (item == null)
                    {
                        return;
                    }
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, string.Format(StrUtil.instance.Get(100001), item.Name));
                    return;
                }
                // Items are not deducted here; SkillLvUp takes them.
                BelsaLix.NetworkLib.instance.SendRoleSkillUpgrade(Character.ins.uid, _npc.roleID, _togEnsure.value);
                break;
        }
    }

    public void SkillLvUp(int powerIdx)
    {
        var  powerObj = DBFManager.skillUpgradeIdxLib.Data(powerIdx) as SkillUpgradeIdxLib;
        Character.DelItem(_skillUpgradeObj.Pay.ItemID, _skillUpgradeObj.Pay.Value);

        if (_togEnsure.value)
        {
            Character.DelItem(_skillUpgradeObj.EnsuerPay.ItemID, _skillUpgradeObj.EnsuerPay.Value);
        }

        // Appending the granted power raises the level by one, which is why the old level is shown
        // as Count - 1.
        _npc.skillUpgradeList.Add(powerObj.PowerVal);

        NGUITools.SetActiveSelf(_goSkillLevelUp, true);
        _lbSLvUpSkillLvOld.text = string.Format("Lv.{0}", _npc.skillUpgradeList.Count - 1);
        _lbSLvUpSkillLvNew.text = string.Format("Lv.{0}", _npc.skillUpgradeList.Count);
        _lbSLvUpSkillName.text = _skillObj.Link[0].Name;

        // The placeholder is filled with "/" so the text can be split around the power value.
        // "Attack +{0}% for 3s" becomes "Attack +/% for 3s", then the first '%' is removed and
        // moved onto both power labels, and the split gives "Attack +" and " for 3s".
        string desc = string.Format(_skillObj.Desc, "/");
        int percentIdx = desc.IndexOf('%');
        if(percentIdx < 0)
        {
            _lbSLvUpSkillDescPowerOld.text = _oldSkillPower.ToString();
            // The new power is read from Character after the upgrade has been appended; UpdateUI
            // saved the old one.
            _lbSLvUpSkillDescPowerNew.text = Character.GetSkillPower(_npc.roleID).ToString();
        }
        else
        {
            desc = desc.Remove(percentIdx, 1);
            _lbSLvUpSkillDescPowerOld.text = _oldSkillPower + "%";
            _lbSLvUpSkillDescPowerNew.text = Character.GetSkillPower(_npc.roleID) + "%";
        }
        var descStrArray = desc.Split(new char[] { '/' });
        _lbSLvUpSkillDesc1.text = descStrArray[0];
        // A description without a placeholder yields no second part, so the second label is
        // emptied.
        _lbSLvUpSkillDesc2.text = descStrArray.Length > 1 ? descStrArray[1] : string.Empty;
        _tabSLvUpSkill.Reposition();
        _tabSLvUpSkillDesc.Reposition();
        _goSkillLevelUp.GetComponent<UIPlayAnimation>().Play(true, false);
    }

    public void OnSkillLevelUpCloseEnd()
    {
        NGUITools.SetActiveSelf(_goSkillLevelUp, false);
        CloseTween();
        // The companion screen's slots are refreshed only when that screen is active, so their
        // shown level matches the new upgrade count.
        if (UIChangeNpcController.instance.isActiveAndEnabled)
        {
            UIChangeNpcController.instance.UpdateSlot();
        }
    }
}
