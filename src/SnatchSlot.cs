/// <summary>
/// @FileName:   SnatchSlot.cs
/// @CreateTime: 2013-10-23 17:21
/// </summary>
using UnityEngine;
using System;

/// <summary>
/// Shows one fighter card, joining a static stage record with the player's NpcInfo for the same
/// GUID. An NpcInfo exists only when the player owns that fighter. SetData stores the record and
/// calls UpdateUI, which builds the skill text and power, picks the portrait by level and marks the
/// active fighter. It enables controls only for owned fighters and then refreshes the
/// required-stone icons. Once UpdateUI has set _npcInfo, Update redraws stamina and its refill
/// countdown every frame. OnBtnClick and OnAniEnd route events by the sender's object name to the
/// shop, the skill training dialog or the reset panel, and both read _npcInfo.
/// </summary>
public class SnatchSlot : MonoBehaviour
{
    private Model.DBF.SnatchStageLib _data;
    private Character.NpcInfo _npcInfo = null;

    [SerializeField]
    private UILabel _lbNpcName;
    [SerializeField]
    private UILabel _lbNpcPowerVal;
    [SerializeField]
    private UILabel _lbNpcLv;
    [SerializeField]
    private UILabel _lbNpcLvMax;
    [SerializeField]
    private UISprite _uiNpc;
    [SerializeField]
    private UILabel _lbNpcSkill;
    [SerializeField]
    private UILabel _lbNpcSkillLv;

    [SerializeField]
    private UISprite _uiBG;
    [SerializeField]
    private UISprite _uiInf;

    [SerializeField]
    private GameObject _goSelect;

    [SerializeField]
    private UIButton _btnMain;
    [SerializeField]
    private UIPlayAnimation _btnExerciseSkill;
    [SerializeField]
    private UIPlayAnimation _btnReset;

    [SerializeField]
    private UILabel _lbStamina;
    [SerializeField]
    private UILabel _lbStaminaTime;
    [SerializeField]
    private GameObject _goStamina;

    [SerializeField]
    private UIGrid _stone;

    /// <summary>
    /// _npcInfo is assigned only in UpdateUI, so the per-frame stamina refresh starts after the
    /// first SetData with an owned fighter.
    /// </summary>
    void Update()
    {
        if (null == Character.ins || null == _npcInfo)
        {
            return;
        }

        UpdateStamina();
    }

    public void SetData(Model.DBF.SnatchStageLib data)
    {
        _data = data;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (null == _data)
        {
            return;
        }

        var skillLib = DBFManager.skillLib.Data(_data.GUID) as Model.DBF.SkillLib;

        _lbNpcName.text = _data.NAME;
        // Power is BaseATK plus GrowingATK times the owned level. For example, BaseATK 100,
        // GrowingATK 12 and level 5 give 160. An unowned fighter shows BaseATK only.
        int power = _data.BaseATK;
        int powerRate = Character.GetSkillPower(_data.GUID);
        string skillDesc = null == skillLib ? string.Empty : skillLib.Desc;

        _npcInfo = Character.GetNpc(_data.GUID);
        power += (null == _npcInfo ? 0 : _data.GrowingATK * _npcInfo.lv);

        // Wraps the skill rate percentage in NGUI bold and colour markup.
        string rateText = string.Format("[b][bfffd7]{0}%[-][/b]", powerRate);

        // The first '%' is removed and the description is then used as a format string, with the
        // marked-up rate as {0}. For example, "Attack +{0}%" with rate 20 becomes "Attack
        // +[b][bfffd7]20%[-][/b]".
        int findIndex = skillDesc.IndexOf("%");
        _lbNpcSkill.text = string.Format((findIndex == -1 ? skillDesc : skillDesc.Remove(findIndex, 1)), rateText);
        // The skill level shown is the number of upgrades in skillUpgradeList.
        _lbNpcSkillLv.text = (null == _npcInfo ? "0" : _npcInfo.skillUpgradeList.Count.ToString());
        _lbNpcPowerVal.text = string.Format(StrUtil.instance.Get(352), power.ToString());
        _lbNpcLv.text = (null == _npcInfo ? StrUtil.instance.Get(356) : string.Format(StrUtil.instance.Get(357), _npcInfo.lv));
        // An unowned fighter's background is drawn at half alpha.
        _uiBG.alpha = null == _npcInfo ? 0.5f : 1f;

        // The config record with key 1 gives RoleMaxLv here and DefaultHP in UpdateStamina.
        var conLib = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
        _lbNpcLvMax.text = string.Format("/{0}", conLib.RoleMaxLv);

        // The portrait depends on level, and an unowned fighter uses level 0.
        _uiNpc.spriteName = null == _npcInfo ? _data.GetNpcHeadAct(0) : _data.GetNpcHeadAct(_npcInfo.lv);
        _uiNpc.MakePixelPerfect();

        // The fighter whose GUID equals charID gets its own background sprite and a different tint
        // on the info sprite.
        if (_data.GUID == Character.ins.charID)
        {
            _uiBG.spriteName = "Infor056";
            _uiInf.color = new Color((float)110 / 255, (float)135 / 255, (float)20 / 255, 1f);
        }
        else
        {
            _uiBG.spriteName = "Infor016";
            _uiInf.color = new Color((float)71 / 255, (float)69 / 255, (float)61 / 255, 1f);
        }

        //出战状态
        NGUITools.SetActiveSelf(_goSelect, (_data.GUID == Character.ins.charID));
        NGUITools.SetActiveSelf(_goStamina, (null != _npcInfo));

        // The main button and the training and reset triggers are enabled only for owned fighters,
        // because the handlers below read _npcInfo.
        _btnMain.isEnabled = (null != _npcInfo);
        _btnExerciseSkill.enabled = (null != _npcInfo);
        _btnReset.enabled = (null != _npcInfo);

        UpdateStoneUI();
    }

    /// <summary>
    /// Grid child i matches _data.Require[i]. A value of -1 hides that slot. Otherwise the child
    /// "uiPic" shows the item's sprite only when the item exists and the player holds at least one.
    /// </summary>
    private void UpdateStoneUI()
    {
        var children = _stone.GetChildList();
        Transform tr = null;
        UISprite uiPic = null;
        Model.DBF.ItemBaseData item = null;
        long count = 0;

        for (int i = 0; i < children.Count; ++i)
        {
            tr = children[i];
            NGUITools.SetActiveSelf(tr.gameObject, (_data.Require[i] != -1));

            if (null != _data && -1 != _data.Require[i])
            {
                uiPic = tr.FindChild("uiPic").GetComponent<UISprite>();
                item = DBFManager.itemObjLib.Data(_data.Require[i]) as Model.DBF.ItemBaseData;
                count = Character.GetItemCount(_data.Require[i]);
                NGUITools.SetActiveSelf(uiPic.gameObject, (null != item && count > 0));

                if (null != item)
                {
                    // Uses the same '/' split as elsewhere: the second part of Act is the sprite
                    // name.
                    uiPic.spriteName = item.Act.Split(new char[] { '/' })[1];
                }
            }
        }
    }

    private void UpdateStamina()
    {
        if (null == _npcInfo)
        {
            return;
        }

        _lbStamina.text = _npcInfo.stamina.ToString();
        var conLib = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;

        // At or above DefaultHP, a fixed string takes the place of the countdown and the count is
        // tinted.
        if (_npcInfo.stamina >= conLib.DefaultHP)
        {
            _lbStaminaTime.text = StrUtil.instance.Get(1051);
            _lbStamina.color = new Color(1f, 1f, 132f / 255f);
        }
        else
        {
            // nextStaminaTick is read as TimeSpan ticks of 100 ns. For example, 900000000 ticks is
            // 90 seconds and shows "01 : 30". Only the minutes and seconds parts are printed.
            var ts = new TimeSpan(_npcInfo.nextStaminaTick);
            _lbStaminaTime.text = string.Format("{0:00} : {1:00}", ts.Minutes, ts.Seconds);
            _lbStamina.color = Color.white;
        }
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);

        // Routes by the GameObject name of the clicked button.
        switch (UIButton.current.name)
        {
            case "btnBuyHp":
                UIShopController.instance.OpenTween(UIShopController.Type.Hp, _npcInfo.roleID);
                break;
            default:
                break;
        }
    }

    public void OnAniEnd()
    {
        switch (UIPlayAnimation.current.name)
        {
            case "btnExerciseSkill":
                // The upgrade record key is roleID * 1000 plus the next upgrade number. For
                // example, role 12 with two upgrades looks up 12003. If the fighter's level is
                // below its RequireLV, a dialog shows the required level and the method stops; with
                // no next record every upgrade is trained and nothing opens.
                var skillUpgradeLib = DBFManager.skillUpgradeLib.Data(_npcInfo.roleID * 1000 + _npcInfo.skillUpgradeList.Count + 1) as Model.DBF.SkillUpgradeLib;
                if (skillUpgradeLib == null)
                {
                    return;
                }

                if (_npcInfo.lv < skillUpgradeLib.RequireLV)
                {
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, string.Format(StrUtil.instance.Get(362), skillUpgradeLib.RequireLV));
                    return;
                }

                UIExerciseSkillDialogController.instance.OpenTween(_data.GUID);
                break;
            case "btnReset":
                // Reset is refused with a message when no upgrades have been trained.
                if (_npcInfo.skillUpgradeList.Count == 0)
                {
                    UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(363));
                    return;
                }

                UIChangeNpcController.instance.SetResetUI(true, _data.GUID);
                break;
            default:
                break;
        }
    }
}
